using System;
using homegrown.text;

namespace homegrown.data
{
	/// <summary>
	/// Describes a database table with its columns, indexes and references.
	/// </summary>
	public class TableInfo: Object
	{
		#region FIELDS
		private string id;
		private StorageInfo info;
		private string fields;
		private string fullFields;
		private string dataFields;
		private string fullDataFields;
		private string name;
		private string schema;
		private DateTime created;
		private DateTime modified;
		private TableInfo historyTable;
		private bool hasExtendedLanguageSupport;
		private ColumnInfo primaryKey;
		private bool isReplicated;
		/// <summary>
		/// Each list is restricted to one element type; Add silently ignores anything else.
		/// </summary>
		private ObjectList columns = new ObjectList(Type.GetType("homegrown.data.ColumnInfo"));
		private ObjectList referencedBy = new ObjectList(Type.GetType("homegrown.data.TableInfo"));
		private ObjectList languageKeys = new ObjectList(typeof(ColumnInfo));
		private ObjectList indexes = new ObjectList(Type.GetType("homegrown.data.IndexInfo"));
		private StringList columnNamesToInsertInHistoryTable = new StringList(true);
		/// <summary>
		/// Defaults to a single key field "ID" and ignores duplicates.
		/// </summary>
		private StringList keyFields = new StringList(true,new string[]{"ID"});
		private StringList columnNamesToTranslate = new StringList();
		#endregion

		#region PROPERTIES
		/// <summary>
		/// Gets or sets the names of the columns to insert in the history table.
		/// </summary>
		public StringList ColumnNamesToInsertInHistoryTable
		{
			get { return columnNamesToInsertInHistoryTable; }
			set { columnNamesToInsertInHistoryTable = value; }
		}

		/// <summary>
		/// Gets or sets the names of the columns to translate.
		/// </summary>
		public StringList ColumnNamesToTranslate
		{
			get { return columnNamesToTranslate; }
			set { columnNamesToTranslate = value; }
		}

		/// <summary>
		/// Gets the key fields.
		/// </summary>
		public StringList KeyFields
		{
			get { return keyFields; }
		}

		/// <summary>
		/// Gets or sets the language keys.
		/// </summary>
		public ObjectList LanguageKeys
		{
			get { return languageKeys; }
			set { languageKeys = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this table has extended language support.
		/// </summary>
		public bool HasExtendedLanguageSupport
		{
			get { return hasExtendedLanguageSupport; }
			set { hasExtendedLanguageSupport = value; }
		}

		/// <summary>
		/// Gets a value indicating whether this table has language keys.
		/// </summary>
		public bool HasLanguageSupport
		{
			get { return LanguageKeys.Count>0; }
		}

		/// <summary>
		/// Gets or sets the history table.
		/// </summary>
		public TableInfo HistoryTable
		{
			get { return historyTable; }
			set { historyTable = value; }
		}

		/// <summary>
		/// Gets or sets the storage info.
		/// </summary>
		[meta.DoNotSerialize(true)]
		public StorageInfo Info
		{
			get { return info; }
			set { info = value; }
		}

		[meta.DoNotSerialize(true)]
		public string FullFields
		{
			get { return fullFields; }
			set { fullFields = value; }
		}

		[meta.DoNotSerialize(true)]
		public string DataFields
		{
			get { return dataFields; }
			set { dataFields = value; }
		}

		[meta.DoNotSerialize(true)]
		public string FullDataFields
		{
			get { return fullDataFields; }
			set { fullDataFields = value; }
		}

		[meta.DoNotSerialize(true)]
		public string Fields
		{
			get { return fields; }
			set { fields = value; }
		}

		/// <summary>
		/// Gets the ID.
		/// </summary>
		public override object ID
		{
			get { return id; }
		}

		/// <summary>
		/// Gets the tables referencing this table.
		/// </summary>
		[meta.DoNotSerialize(true)]
		public ObjectList ReferencedBy
		{
			get { return referencedBy; }
		}

		/// <summary>
		/// Gets or sets the name; the ID is the lower case name.
		/// </summary>
		public string Name
		{
			get { return name; }
			set
			{
				name = value;
				// The lower-case name in a fixed culture becomes the ID, so lookups in table lists
				// are independent of case and locale. A null name throws here.
				id = name.ToLower(globalization.Translator.LatinCulture);
			}
		}

		/// <summary>
		/// Gets the name without its first character.
		/// </summary>
		[meta.DoNotSerialize(true)]
		public string RealName
		{
			// Throws on an empty name.
			get { return name.Substring(1); }
		}

		public string Schema
		{
			get { return schema; }
			set { schema = value; }
		}

		public DateTime Created
		{
			get { return created; }
			set { created = value; }
		}

		public DateTime Modified
		{
			get { return modified; }
			set { modified = value; }
		}

		public bool IsReplicated
		{
			get { return isReplicated; }
			set { isReplicated = value; }
		}

		/// <summary>
		/// Gets the columns.
		/// </summary>
		public ObjectList Columns
		{
			get { return columns; }
		}

		/// <summary>
		/// Gets the indexes.
		/// </summary>
		public ObjectList Indexes
		{
			get { return indexes; }
		}
		#endregion

		#region METHODS
		/// <summary>
		/// Gets the primary key column.
		/// </summary>
		public ColumnInfo GetPrimaryKey()
		{
			// The result is cached after the first search, so columns added later are not seen.
			// When several columns are primary keys, the last one wins.
			if(primaryKey==null)
			{
				foreach(ColumnInfo column in Columns)
					if(column.IsPrimaryKey) primaryKey = column;
			}
			return primaryKey;
		}

		/// <summary>
		/// Finds the first column referencing the table with the given name.
		/// </summary>
		public ColumnInfo FindSingletonColumnOf(string name)
		{
			return FindSingletonColumnOf(0,name);
		}

		/// <summary>
		/// Finds the first column from the given position on referencing the table with the given name.
		/// </summary>
		public ColumnInfo FindSingletonColumnOf(int pos,string name)
		{
			for(int i=pos;i<columns.Count;i++)
			{
				ColumnInfo column = (ColumnInfo)columns[i];
				// Here the name comparison is case sensitive, unlike most lookups in this library.
				if(column.ForeignTable!=null && column.ForeignTable.Name.Equals(name))
					return column;
			}
			return null;
		}

		/// <summary>
		/// The search goes through a direct reference first, then through a referencing table, then
		/// through a link table.
		/// </summary>
		public ColumnInfo FindColumnOf(string name)
		{
			ColumnInfo column = FindSingletonColumnOf(name);
			if(column==null) column = FindListColumnOf(name);
			if(column==null) column = FindMNListColumnOf(name);
			return column;
		}

		/// <summary>
		/// Returns the column in a referencing table that points back to this table.
		/// </summary>
		public ColumnInfo FindListColumnOf(string name)
		{
			for(int i=0;i<referencedBy.Count;i++)
			{
				TableInfo table = (TableInfo)referencedBy[i];
				if(table.Name.Equals(name))
					return table.FindSingletonColumnOf(this.name);
			}
			return null;
		}

		public ColumnInfo FindMNListColumnOf(string name,homegrown.reflection.Factory f)
		{
			// Both names lose their first character; link tables are expected to be named "t" plus
			// both stems in either order. Throws on empty names.
			string ownName = Name.Substring(1).ToLower();
			string otherName = name.Substring(1).ToLower();
			foreach(TableInfo table in referencedBy)
			{
				string tableName = table.Name.ToLower();
				if(tableName=="t"+ownName+otherName || tableName=="t"+otherName+ownName)
				{
					ColumnInfo linkColumn = table.FindSingletonColumnOf(name);
					if(linkColumn!=null) return linkColumn;
				}
			}
			for(int i=0;i<referencedBy.Count;i++)
			{
				TableInfo table = (TableInfo)referencedBy[i];
				ColumnInfo column = table.FindSingletonColumnOf(name);
				if(column!=null)
				{
					// For a self-reference, the search continues from the first hit's position to
					// find the second link column.
					if(name.Equals(Name))
						column = table.FindSingletonColumnOf(column.OrdinalPostition,name);
					// A referencing table that the factory knows as a class is not a pure link
					// table, so its column is skipped.
					if(column!=null && f!=null && f.GetClass(column.Table.Name.Substring(1))!=null)
						column = null;
					if(column!=null) return column;
				}
			}
			return null;
		}

		public ColumnInfo FindMNListColumnOf(string name)
		{
			return FindMNListColumnOf(name,null);
		}

		/// <summary>
		/// Gets the column with the given name.
		/// </summary>
		public ColumnInfo GetColumn(string name)
		{
			// In a clean storage, column IDs are the lower-case names; otherwise the name goes
			// through the ObjectNames mapping, and unknown names give null.
			if(Info.Clean)
				return (ColumnInfo)Columns[name.ToLower()];
			if(Info.ObjectNames.Contains(name.ToLower()))
				return (ColumnInfo)Columns[Info.ObjectNames[name.ToLower()].ToString()];
			return null;
		}
		#endregion

		#region CONSTRUCTOR
		public TableInfo()
		{
		}
		#endregion
	}
}
