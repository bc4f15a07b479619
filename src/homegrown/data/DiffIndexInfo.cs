using System;

namespace homegrown.data
{
	/// <summary>
	/// Implements a difference index.
	/// </summary>
	public class DiffIndexInfo: IndexInfo
	{
		/// <summary>
		/// Compares an index in the source with its counterpart in the target; the same Missing and
		/// Obsolete meanings apply as for columns.
		/// </summary>
		private DiffType diffType;
		private DiffIndexFlags flags = DiffIndexFlags.None;
		private IndexInfo sourceIndex;
		private IndexInfo targetIndex;
		
		/// <summary>
		/// Gets or sets the source index.
		/// </summary>
		/// <value>The source index.</value>
		public IndexInfo SourceIndex
		{
			get { return sourceIndex; }
			set { sourceIndex = value; }
		}
		/// <summary>
		/// Gets or sets the target index.
		/// </summary>
		/// <value>The target index.</value>
		public IndexInfo TargetIndex
		{
			get { return targetIndex; }
			set { targetIndex = value; }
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
		/// <summary>
		/// Gets or sets the flags.
		/// </summary>
		/// <value>The flags.</value>
		public DiffIndexFlags Flags
		{
			get { return flags; }
			set { flags = value; }
		}
		
		#region METHODS
		private void AddFlag(DiffIndexFlags flag)
		{
			flags |= flag;
			diffType = DiffType.Differing;
		}
		/// <summary>
		/// The inherited name, columns and fill factor of this object are never set here; only the
		/// diff type and flags are filled.
		/// </summary>
		public void Init()
		{
			diffType = DiffType.Matching;
			flags = DiffIndexFlags.None;
			if(sourceIndex==null)
			{
				diffType = DiffType.Missing;
				return;
			}
			if(targetIndex==null)
			{
				diffType = DiffType.Obsolete;
				return;
			}
			// Names are compared without regard to case, because indexes are paired by their
			// columns rather than by name.
			if(!sourceIndex.Name.ToLower().Equals(targetIndex.Name.ToLower()))
				AddFlag(DiffIndexFlags.DifferingName);
			// Fill factors are doubles compared exactly, so a value of 90 against 90.0001 counts
			// as a difference.
			if(sourceIndex.FillFactor!=targetIndex.FillFactor)
				AddFlag(DiffIndexFlags.DifferingFillFactor);
			if(sourceIndex.IsClustered!= targetIndex.IsClustered)
				AddFlag(sourceIndex.IsClustered? 
					DiffIndexFlags.ObsoleteCluster: DiffIndexFlags.MissingCluster);
		}
		#endregion
		
		#region CONSTRUCTOR
		public DiffIndexInfo()
		{
		}
		public DiffIndexInfo(IndexInfo sourceIndex,IndexInfo targetIndex)
		{
			this.sourceIndex = sourceIndex;
			this.targetIndex = targetIndex;
			Init();
		}
		#endregion
	}
}
