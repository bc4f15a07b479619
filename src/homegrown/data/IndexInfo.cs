using System;

namespace homegrown.data
{
	/// <summary>
	/// Describes one database index; its ID is the lower-case name.
	/// </summary>
	public class IndexInfo: Object
	{
		private string name="";
		private TableInfo table;
		private bool isClustered;
		/// <summary>
		/// New indexes default to a fill factor of 90, which also takes part in the diff
		/// comparison.
		/// </summary>
		private double fillFactor = 90.0;
		/// <summary>
		/// Accepts only ColumnInfo instances and their subclasses; other objects are silently
		/// rejected by Add.
		/// </summary>
		private ObjectList columns = new ObjectList(Type.GetType("homegrown.data.ColumnInfo"));
		
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Gets the ID.
		/// </summary>
		/// <value>The ID.</value>
		public override object ID
		{
			// Throws if Name has been set to null.
			get { return name.ToLower(); }
		}
		
		/// <summary>
		/// Gets or sets the table.
		/// </summary>
		/// <value>The table.</value>
		[meta.DoNotSerialize(true)]
		public TableInfo Table
		{
			get { return table; }
			set { table = value; }
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether this instance is clustered.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is clustered; otherwise, <c>false</c>.
		/// </value>
		public bool IsClustered
		{
			get { return isClustered; }
			set { isClustered = value; }
		}
		
		/// <summary>
		/// Gets or sets the fill factor.
		/// </summary>
		/// <value>The fill factor.</value>
		public double FillFactor
		{
			get { return fillFactor; }
			set { fillFactor = value; }
		}
		
		/// <summary>
		/// Gets the columns.
		/// </summary>
		/// <value>The columns.</value>
		public ObjectList Columns
		{
			get { return columns; }
		}
		
		public IndexInfo()
		{
		}
		
		public IndexInfo(TableInfo t)
		{
			table = t;
		}
	}
}
