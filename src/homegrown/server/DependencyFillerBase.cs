using System;
using System.Reflection;
using homegrown.meta;

namespace homegrown.server
{
	/// <summary>
	/// Base class to use if you don't have an IoC container to hand.
	/// Fills every public property marked with the Dependency attribute.
	/// </summary>
	public abstract class DependencyFillerBase : IDependencyFiller
	{
		protected abstract object GetDependency(Type type);
		
		public void FillDependencies(object obj)
		{
			// Only public properties with DependencyAttribute are set. A null from GetDependency
			// overwrites the existing value.
			PropertyInfo[] properties = obj.GetType().GetProperties();
			
			foreach(PropertyInfo pi in properties)
			{
				if(Attribute.IsDefined(pi, typeof(DependencyAttribute)))
					pi.SetValue(obj, GetDependency(pi.PropertyType), null);
			}
		}
	}
}
