using homegrown.xml;
using homegrown.text;

namespace homegrown.data
{
   /// <summary>
   /// This factory class returns an instance of a certain storage. 
   /// </summary>
   public class StorageFactory
	{
		/// <summary>
		/// Has no factory methods yet.
		/// </summary>
		public StorageFactory()
		{
		}
	}
}
