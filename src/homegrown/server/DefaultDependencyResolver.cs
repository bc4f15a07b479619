/*
 * Maps a requested type to one of three providers: a public parameterless constructor, a fixed
 * instance, or a factory delegate. Each entry is a three-slot array with exactly one slot filled.
 * A later registration for the same type replaces the earlier one, whatever kind either is.
 */
using System;
using System.Collections;
using System.Reflection;

namespace homegrown.server
{
	public class DefaultDependencyResolver : IDependencyResolver
	{
		private readonly Hashtable typeMap;
		
		public DefaultDependencyResolver()
		{
			typeMap = new Hashtable();
		}
		
		public void RegisterSingleton(Type type, object obj)
		{
			if(type == null)
				throw new ArgumentNullException("type");
			
			if(obj == null)
				throw new ArgumentNullException("obj");
			
			typeMap[type] = new object[]{null, obj, null}; 
		}
		
		public void RegisterType(Type type, Type implementiation)
		{
			if(type == null)
				throw new ArgumentNullException("type");
			
			if(implementiation == null)
				throw new ArgumentNullException("implementiation");
			
			// Checked at registration, so a type without a public parameterless constructor fails
			// here rather than at lookup.
			ConstructorInfo ci = implementiation.GetConstructor(Type.EmptyTypes);
			if(ci == null)
				throw new ArgumentException("Type has no public parameterless constructor");
			
			typeMap[type] = new object[]{ci, null, null}; 
		}
		
		public void RegisterFactory(Type type, FactoryDelegate factory)
		{
			if(type == null)
				throw new ArgumentNullException("type");
			
			if(factory == null)
				throw new ArgumentNullException("factory");
			
			typeMap[type] = new object[]{null, null, factory}; 
		}
		
		/// <summary>
		/// An unregistered type yields null. A constructor entry builds a new instance on every
		/// call, a singleton entry returns the same object each time, and a factory's result is
		/// returned as given. A null type throws from Hashtable.ContainsKey.
		/// </summary>
		public object GetDependency(Type type)
		{
			if(!typeMap.ContainsKey(type))
				return null;
			
			object[] services = (object[])typeMap[type];
			
			if(services[0] != null)
			{
				ConstructorInfo ci = (ConstructorInfo)services[0];
				return ci.Invoke(new object[0]);
			}
			
			if(services[1] != null)
			{
				return services[1];
			}
			
			if(services[2] != null)
			{
				FactoryDelegate factory = (FactoryDelegate)services[2];
				return factory();
			}
			
			// Generally, should not happen, but you may want to handle this differently
			throw new InvalidOperationException("Singleton, Implementation Type and Factory is null, shouldn't happen");
		}
		
		public delegate object FactoryDelegate();
	}
}
