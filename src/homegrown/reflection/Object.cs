/*
 * Wraps a data object and reads or writes its properties by name through reflection on the wrapped
 * object's runtime type.
 */
using System;
using System.Reflection;
using homegrown.data;

namespace homegrown.reflection
{
	public class Object : homegrown.data.Object
	{
		private homegrown.data.Object reflectedObject;
		private ObjectList properties = new ObjectList();

		public homegrown.data.ObjectList Properties
		{
			get { return properties;}
		}

		public homegrown.data.Object ReflectedObject
		{
			get { return reflectedObject; }
			// Replacing the wrapped object clears Properties, so it never carries entries from the
			// previous object.
			set 
			{ 
				reflectedObject = value; 
				properties.Clear();
			}
		}

		/// <summary>
		/// Returns null when the property is missing or not readable, and also when its value is
		/// null.
		/// </summary>
		public object GetPropertyValue(string name)
		{
			System.Reflection.PropertyInfo pi = reflectedObject.GetType().GetProperty(name);
			if (pi != null && pi.CanRead)
			{
				return pi.GetValue(reflectedObject, null);
			}
			return null;
		}

		/// <summary>
		/// Missing or read-only properties are ignored without error.
		/// </summary>
		public void SetPropertyValue(string name, object value)
		{
			System.Reflection.PropertyInfo pi = reflectedObject.GetType().GetProperty(name);
			if (pi != null && pi.CanWrite)
			{
				pi.SetValue(reflectedObject, value, null);
			}
		}
		
		public Object(homegrown.data.Object o)
		{
			reflectedObject = o;
		}
	}
}
