using System;

namespace homegrown.data
{
	/// <summary>
	/// A table with information about where the table has to be changed in order to correspond to another table.
	/// </summary>
	public class DiffTableInfo: TableInfo
	{
		private DiffType diffType;
		private TableInfo sourceTable;
		private TableInfo targetTable;

		/// <summary>
		/// Gets or sets the target table.
		/// </summary>
		/// <value>The target table.</value>
		public TableInfo TargetTable
		{
			get { return targetTable; }
			set { targetTable = value; }
		}
		/// <summary>
		/// Gets or sets the source table.
		/// </summary>
		/// <value>The source table.</value>
		public TableInfo SourceTable
		{
			get { return sourceTable; }
			set { sourceTable = value; }
		}
		/// <summary>
		/// Gets or sets the diff type.
		/// </summary>
		/// <value>The diff type.</value>
		public DiffType DiffType
		{
			get { return diffType; }
			set { diffType = value; }
		}

		#region METHODS
		/// <summary>
		/// Columns and Indexes are cleared first so that Init can be rerun after the source or
		/// target is reassigned without piling up results.
		/// </summary>
		public void Init()
		{
			Columns.Clear();
			Indexes.Clear();
			// Either source or target must be non-null.
			Name = sourceTable!=null? sourceTable.Name: targetTable.Name;
			diffType = DiffType.Matching;
			
			if(sourceTable==null)
			{
				diffType = DiffType.Missing;
				return;
			}
			if(targetTable==null)
			{
				diffType = DiffType.Obsolete;
				return;
			}
			
			foreach(ColumnInfo sColumn in sourceTable.Columns)
			{
				DiffColumnInfo info= new DiffColumnInfo(sColumn,
					targetTable.Columns[sColumn.Name.ToLower()] as ColumnInfo);
				if(info.DiffType!=DiffType.Matching)
				{
					Columns.Add(info);
					diffType = DiffType.Differing;
				}
			}
			
			// The second pass catches columns that exist only in the target. Columns that differ
			// on both sides were already added by the first pass.
			foreach(ColumnInfo tColumn in targetTable.Columns)
			{
				DiffColumnInfo info= new DiffColumnInfo(
					sourceTable.Columns[tColumn.Name.ToLower()] as ColumnInfo,
					tColumn);
				if(info.DiffType!=DiffType.Matching && info.DiffType!=DiffType.Differing) 
				{
					Columns.Add(info);
					diffType = DiffType.Differing;
				}
			}
			
			foreach(IndexInfo sIndex in sourceTable.Indexes)
			{
				DiffIndexInfo info = new DiffIndexInfo(sIndex,
					FindIndex(sIndex,targetTable));
				// As with columns, every index that is not Matching is kept.
				if (info.DiffType!=DiffType.Matching)
				{
					diffType = DiffType.Differing;
					Indexes.Add(info);
				}
			}
			
			foreach(IndexInfo tIndex in targetTable.Indexes)
			{
				DiffIndexInfo info = new DiffIndexInfo(
					FindIndex(tIndex,sourceTable),
					tIndex);
				if (info.DiffType!=DiffType.Matching && info.DiffType!=DiffType.Differing)
				{
					diffType = DiffType.Differing;
					Indexes.Add(info);
				}
			}
		}
		
		/// <summary>
		/// Returns the first index in the table with the same set of column names, ignoring case
		/// and order; for example (A,B) matches (b,a). Returns null if none is found.
		/// </summary>
		private IndexInfo FindIndex(IndexInfo index,TableInfo table)
		{
			int cSize = index.Columns.Count;
			// A unique list collapses duplicate names, and the count check guards against lists of
			// different sizes.
			homegrown.text.StringList names = new homegrown.text.StringList(true);
			foreach(ColumnInfo column in index.Columns)
				names.Add(column.Name.ToLower());
			foreach(IndexInfo otherIndex in table.Indexes)
			{
				if(otherIndex.Columns.Count==cSize)
				{
					bool equals = true;
					for(int i=0;i<otherIndex.Columns.Count && equals!=false;i++)
					{
						if(!names.Contains((otherIndex.Columns[i] as ColumnInfo).Name.ToLower()))
							equals = false;
					}
					if(equals) return otherIndex;
				}
			}
			return null;
		}					
		#endregion
		
		#region CONSTRUCTOR
		public DiffTableInfo():base()
		{
		}
		public DiffTableInfo(TableInfo sourceTable,TableInfo targetTable)
		{
			this.sourceTable = sourceTable;
			this.targetTable = targetTable;
			Init();
		}
		#endregion
	}
}
