/*
 * Describes one reflected property as a data object whose ID is the property's lower-cased name.
 * It sorts the type into object, object-list, enum and value kinds, and reads or writes values
 * directly through reflection, with no proxies and no attribute metadata.
 */
using System;
using System.Data;
using System.Reflection;
using homegrown.data;
using homegrown.data.core;

namespace homegrown.reflection
{
	public class PropertyInfo : homegrown.data.Object
	{
		#region member variables
		private string name = "";
		private System.Reflection.PropertyInfo propertyInfo = null;
		private Type type = null;
		private bool isObject = false;
		private bool isObjectList = false;
		private ClassInfo classInfo = null;
		private bool isEnum = false;
		private bool isValue = false;
		private bool canRead = false;
		private bool canWrite = false;
		private Type objectListType = null;
		#endregion

		#region properties

		public ClassInfo ClassInfo
		{
			get{return classInfo;}
			set{classInfo = value;}
		}

		public Type ObjectListType
		{
			get{return objectListType;}
			set{objectListType = value;}
		}

		#region primary key properties

		/// <summary>
		/// The getter lowers with the current culture while the setter stores the name as given, so
		/// setting "Name" gives ID "name" while Name keeps its case.
		/// </summary>
		public override object ID
		{
			get{return name.ToLower();}
			set{name = (string)value;}
		}

		#endregion

		public string Name
		{
			get{return name;}
		}

		public Type Type
		{
			get{return type;}
		}

		public bool IsObject
		{
			get{return isObject;}
		}

		public bool IsEnum
		{
			get{return isEnum;}
		}

		public bool IsObjectList
		{
			get{return isObjectList;}
		}

		public bool IsValue
		{
			get{return isValue;}
		}

		public bool CanRead
		{
			get{return canRead;}
		}

		public bool CanWrite
		{
			get{return canWrite;}
		}
		#endregion

		#region get/set value methods

		public object GetValue(object o)
		{
			return propertyInfo.GetValue(o,null);
		}

		public string GetStringValue(object o)
		{
			return propertyInfo.GetValue(o,null).ToString();
		}

		public void SetValue(object o, object v)
		{
			propertyInfo.SetValue(o,v,null);
		}

		/// <summary>
		/// Only the listed types are parsed, with current-culture rules; bad text throws, and other
		/// types such as bool or enums are ignored.
		/// </summary>
		public void SetStringValue(object o, string v)
		{
			switch(Type.FullName)
			{
				case "System.Int16":
					SetValue(o,Int16.Parse(v));
					break;
				case "System.Int32":
					SetValue(o,Int32.Parse(v));
					break;
				case "System.Int64":
					SetValue(o,Int64.Parse(v));
					break;
				case "System.Single":
					SetValue(o,Single.Parse(v));
					break;
				case "System.Double":
					SetValue(o,Double.Parse(v));
					break;
				case "System.DateTime":
					SetValue(o,DateTime.Parse(v));
					break;
				case "System.String":
					SetValue(o,v);
					break;
			}
		}
		#endregion

		public PropertyInfo(System.Reflection.PropertyInfo p)
		{
			propertyInfo = p;
			type = p.PropertyType;
			name = p.Name;
			if(type.IsSubclassOf(System.Type.GetType("homegrown.data.Object")))
			{
				isObject = true;
			}
			if(type.IsSubclassOf(System.Type.GetType("homegrown.data.ObjectList")) || type.ToString().Equals("homegrown.data.ObjectList"))
			{
				isObjectList = true;
			}
			// Narrower than Property's rule: object and the string-list types do not count as
			// values here.
			isValue = type.IsValueType || type.ToString().Equals("System.String") || type.ToString().Equals("System.DateTime");
			isEnum = type.IsEnum;
			canRead = p.CanRead;
			canWrite = p.CanWrite;
		}
	}
}
