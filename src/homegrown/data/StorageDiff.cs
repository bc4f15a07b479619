/*
 * Compares two schema descriptions table by table. Only the tables whose DiffTableInfo is not
 * Matching are kept in the inherited Tables list. The two-argument constructors store both sides
 * and run Init at once, and DiffType stays Matching only when no table was kept.
 */
using System;

namespace homegrown.data
{
	/// <summary>
	/// Summary description for StorageDiff.
	/// </summary>
	public class StorageDiff : StorageInfo
   {
      DiffType diffType;

      StorageInfo sourceInfo;

      StorageInfo targetInfo;

      public static StorageDiff CreateDiff(StorageInfo sourceInfo, StorageInfo targetInfo)
      {
         return new StorageDiff(sourceInfo, targetInfo);
      }

      public static StorageDiff CreateDiff(Storage source, Storage target)
      {
         return CreateDiff(source.Info, target.Info);
      }

      public DiffType DiffType
      {
         set
         {
            diffType = value;
         }
         get
         {
            return diffType;
         }
      }

      public void Init()
      {
         // Starting from Matching with an emptied list lets a repeated Init rebuild the result
         // instead of appending to it.
         diffType = DiffType.Matching;
         Tables.Clear();
         Name = string.Format("{0} -> {1}", sourceInfo.Name, targetInfo.Name);
         foreach (TableInfo t in sourceInfo.Tables)
         {
            // Pairs each source table with the target table of the same lowercased name. That
            // target is null when the target side lacks the table.
            DiffTableInfo dts = new DiffTableInfo(t, (TableInfo) targetInfo.Tables[t.Name.ToLower()]);
            if (dts.DiffType != DiffType.Matching)
            {
               diffType = DiffType.Differing;
               Tables.Add(dts);
            }
         }
         foreach (TableInfo t in targetInfo.Tables)
         {
            // Tables present on both sides were already handled by the first pass.
            if (sourceInfo.Tables[t.Name.ToLower()] != null)
               continue;
            // Target-only tables are compared against a null source.
            DiffTableInfo dtt = new DiffTableInfo(null, t);
            if (dtt.DiffType != DiffType.Matching)
            {
               diffType = DiffType.Differing;
               Tables.Add(dtt);
            }
         }
      }

      /// <summary>
      /// Leaves both sides null and does not run Init. Init needs both sides set first.
      /// </summary>
      public StorageDiff()
      {
      }

      public StorageDiff(StorageInfo source, StorageInfo target)
      {
         sourceInfo = source;
         targetInfo = target;
         Init();
      }

      public StorageDiff(Storage source, Storage target) : this(source.Info, target.Info)
      {
      }
   }
}
