/*
 * Describes one database column: its type, nullability, length, index and key flags, and its
 * owning and referenced tables. Its ID is the lowercased name, so that identifier ignores case.
 * TypeName gives a string form of Type that can be set back.
 */
using System;
using System.Text;

using homegrown.meta;

namespace homegrown.data
{
	public class ColumnInfo : Object
	{
		string name = "";
		bool isNullable;
		Type type;
		int ordinalPosition;
		TableInfo foreignTable;
		bool isDirectKey;
		TableInfo table;
		long length;
		bool hasIndex;
		bool isPrimaryKey;

		public bool HasIndex {
			get{ return hasIndex; }
			set{hasIndex = value;}
		}

		public long Length
		{
			get { return length; }
			set { length = value; }
		}

		public string FullName
		{
			get 
			{ 
				// Returns the bare name when there is no table, otherwise "table.column", e.g.
				// "Orders" and "Id" give "Orders.Id".
				if(table == null) return name;

				StringBuilder sb = new StringBuilder();

				sb.Append(table.Name);
				sb.Append(".");
				sb.Append(name);

				return sb.ToString(); 
			}
		}
	
		[DoNotSerialize(true)]
		public TableInfo Table
		{
			get { return table; }
			set { table = value;	}
		}

		public TableInfo ForeignTable
		{
			get { return foreignTable; }
			set { foreignTable	= value; }
		}

		public int OrdinalPostition
		{
			get { return ordinalPosition; }
			set { ordinalPosition = value; }
		}

		public bool IsPrimaryKey
		{
			get { return isPrimaryKey; }
			set { isPrimaryKey = value; }
		}

		public bool IsNullable
		{
			get{ return isNullable; }
			set{ isNullable = value; }
		}

		public Type Type
		{
			get { return type; }
			set { type = value; }
		}

		public string TypeName
		{
			// An empty string when no type is set, otherwise the full type name, which the setter
			// turns back into a Type.
			get { return type == null ? "" : Type.FullName;}

			// Type.GetType returns null for a name it cannot resolve, so type is cleared in that
			// case.
			set { type = Type.GetType(value);}
		}


		public bool IsDirectKey
		{
			get { return isDirectKey; }
			set { isDirectKey = value;}
		}

		public override object ID
		{
			// Lowercased name, so "OrderId" gives "orderid".
			get{return this.name.ToLower();}
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public ColumnInfo(){}
		public ColumnInfo(TableInfo t){table = t;}

	}
}
