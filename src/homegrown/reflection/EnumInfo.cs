/*
 * Two data objects describe an enum and its named values, each identified by its name. EnumInfo
 * stores only the enum type's full name when constructed and starts with an empty Values list,
 * which this code does not fill.
 */
using System;

using homegrown.text;
using homegrown.util;
using homegrown.data;

namespace homegrown.reflection
{
	public class EnumValueInfo : homegrown.data.Object
	{
		private string name = "";
		/// <summary>
		/// -1 until a value is assigned.
		/// </summary>
		private Int32 val = -1;

		public override object ID
		{
			get{ return name; }
            set{name = (string)value;}
        }

        public string Name
        {
            get{return this.name;}
            set{this.name = value;}
		}

        public Int32 Value
        {
            get{return this.val;}
            set{this.val = value;}
		}
	}

	public class EnumInfo : homegrown.data.Object
	{
		public homegrown.data.ObjectList Values
		{
			get{ return values; }
		}

		private homegrown.data.ObjectList values = new homegrown.data.ObjectList();

		public override object ID
		{
			get{ return name; }
            set{name = (string)value;}
        }

		private string name = "";
        public string Name
        {
            get{return this.name;}
            set{this.name = value;}
		}

		public EnumInfo(Type t)
		{
			name = t.FullName;
		}
}
}
