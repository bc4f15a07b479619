/*
 * Describes a type as a data object whose ID is the type's full name. The constructor records the
 * owning AssemblyInfo and splits the full name. It also sets flags for derivation from the two
 * command bases and the data object base, and wraps every public property, without filtering, in a
 * homegrown.reflection.PropertyInfo. Property access by name goes through that list, and instance
 * creation goes through the assembly.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using homegrown.globalization;
using homegrown.text;
using homegrown.data;

namespace homegrown.reflection
{
	public class ClassInfo : homegrown.data.Object
	{
		public AssemblyInfo Assembly
		{
			get{ return assembly; }
		}

		public homegrown.data.ObjectList Properties
		{
			get{ return properties; }
		}

		/// <summary>
		/// Setting the ID stores it as the full name and requires a string; other values fail the
		/// cast.
		/// </summary>
		public override object ID
		{
			get{ return this.FullName; }
            set{FullName = (string)value;}
        }

        private bool isDataObject = false;
        private bool isCommand = false;
        private bool isDataCommand = false;
        private string name = "";

        public string Namespace
        {
            get{return this.namespc;}
            set{this.namespc = value;}
		}

        public string Name
        {
            get{return this.name;}
            set{this.name = value;}
		}

		public bool IsDataObject
		{
			get{ return isDataObject; }
			set{ this.isDataObject = value; }
		}
		public bool IsCommand
		{
			get{ return isCommand; }
			set{ this.isCommand = value; }
		}

		public bool IsDataCommand
		{
			get{ return isDataCommand; }
			set{ this.isDataCommand = value; }
		}

		private string namespc = "";

		public string FullName
		{
			get
			{
				if(!namespc.Equals(""))
					return namespc + (name.Equals("")?"":".") + name;
				return name;
			}
			// Splits at the last dot: "a.b.Order" gives namespace "a.b" and name "Order".
			set
			{
				if(value.IndexOf(".") > -1)
				{
					namespc = value.Substring(0, value.LastIndexOf("."));
				}
				else
					namespc = "";

				if(!namespc.Equals(""))
				{
					name = value.Substring(value.LastIndexOf(".")+1);
				}
				else
					name = "";
			}
		}
		public PropertyInfo GetPropertyInfo(string name)
		{
			return (PropertyInfo)properties[name];
		}

		public object GetPropertyValue(object o, string name)
		{
			PropertyInfo p = GetPropertyInfo(name);
			if(p != null)
				return p.GetValue(o);
			return null;
		}

		public void SetPropertyValue(object o, string name, object v)
		{
			PropertyInfo p = GetPropertyInfo(name);
			if(p != null)
				p.SetValue(o, v);
		}

		/// <summary>
		/// Unlike Class.NewObject, this sets neither Class nor User on the instance, and it returns
		/// null if the assembly has no type of that name.
		/// </summary>
		public object NewObject()
		{
			return assembly.Assembly.CreateInstance(FullName);
		}

		/// <summary>
		/// PropertyInfo here is this namespace's wrapper type, not System.Reflection.PropertyInfo,
		/// since System.Reflection is not imported.
		/// </summary>
		private homegrown.data.ObjectList properties = new homegrown.data.ObjectList(System.Type.GetType("homegrown.reflection.PropertyInfo"));
		private AssemblyInfo assembly;
		public ClassInfo(System.Type t, AssemblyInfo a)
		{
			this.assembly = a;
			FullName = t.FullName;
			isCommand = t.IsSubclassOf(System.Type.GetType("homegrown.command.Command"));
			isDataCommand = t.IsSubclassOf(System.Type.GetType("homegrown.data.Command"));
			isDataObject = t.IsSubclassOf(System.Type.GetType("homegrown.data.Object"));
			System.Reflection.PropertyInfo[] pis = t.GetProperties();
			for(int i=0;i<pis.GetLength(0);i++)
			{	
				properties.Add(new PropertyInfo(pis[i]));
			}
		}
}
}
