/*
 * Compares one source column with one target column and records the result on itself: Missing when
 * there is no source, Obsolete when there is no target, otherwise Matching or Differing with a
 * flag per differing aspect. Aspects that agree are copied onto the inherited ColumnInfo
 * properties. The two-argument constructor runs Init at once; otherwise set both columns, then
 * call Init.
 */
using System;

namespace homegrown.data
{
	public class DiffColumnInfo: ColumnInfo
	{
		private DiffType diffType;
		private DiffColumnFlags flags=DiffColumnFlags.None;
		private ColumnInfo sourceColumn;
		private ColumnInfo targetColumn;

		/// <summary>
		/// Gets or sets the diff type.
		/// </summary>
		/// <value>The diff type.</value>
		public DiffType DiffType
		{
			get { return diffType; }
			set { diffType = value; }
		}
		/// <summary>
		/// Gets or sets the source column.
		/// </summary>
		/// <value>The source column.</value>
		public ColumnInfo SourceColumn
		{
			get { return sourceColumn; }
			set { sourceColumn = value; }
		}
		/// <summary>
		/// Gets or sets the target column.
		/// </summary>
		/// <value>The target column.</value>
		public ColumnInfo TargetColumn
		{
			get { return targetColumn; }
			set { targetColumn = value; }
		}
		/// <summary>
		/// Returns the type of difference between the two column infos.
		/// </summary>
		public DiffColumnFlags Flags
		{
			get { return flags; }
			set { flags = value; }
		}

		/// <summary>
		/// One flag is enough to make the whole column Differing; flags are OR-ed together, so
		/// several can be set.
		/// </summary>
		private void AddFlag(DiffColumnFlags flag)
		{
			diffType=DiffType.Differing;
			flags|= flag;
		}
		
		public void Init()
		{
			Name = sourceColumn!=null? sourceColumn.Name: targetColumn.Name;
			diffType = DiffType.Matching;
			// Resetting here lets Init run again after the columns change without keeping earlier
			// flags.
			flags = DiffColumnFlags.None;
			if(sourceColumn==null)
			{
				diffType = DiffType.Missing;
				return;
			}
			if(targetColumn==null)
			{
				diffType = DiffType.Obsolete;
				return;
			}
			
			// Types are compared by their string form, not as objects.
			if(!sourceColumn.Type.ToString().Equals(targetColumn.Type.ToString()))
				AddFlag(DiffColumnFlags.Type);
			else Type = sourceColumn.Type;

			if(sourceColumn.Length!=targetColumn.Length)
				AddFlag(DiffColumnFlags.Length);
			else Length = sourceColumn.Length;

			// A key on the source only gives ObsoletePrimaryKey; a key on the target only gives
			// MissingPrimaryKey.
			if(sourceColumn.IsPrimaryKey!= targetColumn.IsPrimaryKey)
				AddFlag(sourceColumn.IsPrimaryKey? 
					DiffColumnFlags.ObsoletePrimaryKey: 
					DiffColumnFlags.MissingPrimaryKey);
			else
				IsPrimaryKey = sourceColumn.IsPrimaryKey;
			
			if(sourceColumn.ForeignTable!=null)
			{
				// Foreign tables match by name ignoring case, so "tOrder" equals "TORDER".
				if(targetColumn.ForeignTable==null)
					AddFlag(DiffColumnFlags.ObsoleteForeignKey);
				else if(!sourceColumn.ForeignTable.Name.ToLower().Equals(
					targetColumn.ForeignTable.Name.ToLower())) 
					AddFlag(DiffColumnFlags.DifferingForeinKey);
				else ForeignTable = sourceColumn.ForeignTable;
			}
			else
			{
				if(targetColumn.ForeignTable!=null)
					AddFlag(DiffColumnFlags.MissingForeignKey);
			}
		}
		
		public DiffColumnInfo()
		{
		}
		
		public DiffColumnInfo(ColumnInfo sourceColumn,ColumnInfo targetColumn)
		{
			this.sourceColumn = sourceColumn;
			this.targetColumn = targetColumn;
			Init();
		}			
	}
}
