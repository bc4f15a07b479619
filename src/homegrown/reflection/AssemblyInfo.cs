using homegrown.data;

namespace homegrown.reflection
{
	/// <summary>
	/// Descriptive data-object record for an assembly and the ClassInfo records of its types.
	/// </summary>
	public class AssemblyInfo : homegrown.data.Object
	{
		public System.Reflection.Assembly Assembly { get; set; }

		public ObjectList ClassInfos { get; } = new ObjectList(typeof(ClassInfo));
	}
}
