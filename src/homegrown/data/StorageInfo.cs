/*
 * Holds a schema description: a name, tables and views as TableInfo lists, and a memoized table
 * lookup. When Clean is false, tables are keyed by hash-derived names. A document listing readable
 * table and column names, shaped as CreateDump writes it, then fills ObjectNames from lowercased
 * readable names to stored names, and GetTable resolves names through that map. The same document
 * pass also links each table to its history table.
 */
using System;
using System.Collections;
using homegrown.xml;
using homegrown.text;

namespace homegrown.data
{
	/// <summary>
	/// Summary description for StorageInfo.
	/// </summary>
	public class StorageInfo : Object
   {
      string name = "";

      SortedList objectNames = new SortedList();

      Hashtable replaceNames = new Hashtable();

      ObjectList tables = new ObjectList(Type.GetType("homegrown.data.TableInfo"));

      ObjectList views = new ObjectList(typeof(TableInfo));

      bool clean = true;

      /// <summary>
      /// Entries are never removed, so each key keeps the first result cached for it, null
      /// included.
      /// </summary>
      Hashtable tableCache = new Hashtable();

      public bool Clean
      {
         set
         {
            clean = value;
         }
         get
         {
            return clean;
         }
      }

      public string Name
      {
         get
         {
            return name;
         }
         set
         {
            name = value;
         }
      }

      public ObjectList Tables
      {
         get
         {
            return tables;
         }
      }

      public ObjectList Views
      {
         get
         {
            return views;
         }
      }

      /// <summary>
      /// Writes one element per table, named after it, with one child per column. This is the shape
      /// the mapping method below reads back.
      /// </summary>
      public Document CreateDump()
      {
         Document doc = new Document("storage");
         foreach (TableInfo ti in tables)
         {
            Element t = doc.Root.CreateChild(ti.Name);
            foreach (ColumnInfo ci in ti.Columns)
            {
               t.CreateChild(ci.Name);
            }
         }
         return doc;
      }

      public SortedList ObjectNames
      {
         get
         {
            return objectNames;
         }
      }

      /// <summary>
      /// Turns a hash code into a key fragment without a minus sign. For example, -42 gives "x42"
      /// and 42 gives "42".
      /// </summary>
      private string GetHash(string v)
      {
         int i = v.GetHashCode();
         if (i < 0)
         {
            return "x" + (i*-1);
         }
         return i.ToString();
      }

      public TableInfo GetTable(string name)
      {
         // When Clean, the lowercased name is the key. Otherwise the name is first mapped through
         // ObjectNames, and an unmapped name gives null.
         object hashName = Clean ? name.ToLower() : objectNames[name.ToLower()];
         if (hashName == null)
         {
            return null;
         }
         TableInfo ti = null;
         if (tableCache.ContainsKey(hashName))
         {
            return (TableInfo) tableCache[hashName];
         }
         ti = (TableInfo) tables[hashName];
         tableCache[hashName] = ti;
         return ti;
      }

      public void SetObfuscatorInfo(Document doc)
      {
         // With a document and Clean false, each listed table is found under "t" plus the hash of
         // its name, and each column under "c" plus the hash of its name. Unmatched names are
         // skipped, and for duplicate lowercased names the first mapping wins.
         if (doc != null && !Clean)
         {
            objectNames.Clear();
            ElementList tl = doc.Root.SelectElements("*");
            foreach (Element t in tl)
            {
               TableInfo ti = (TableInfo) tables["t" + GetHash(t.Name)];
               if (ti != null)
               {
                  if (!objectNames.Contains(t.Name.ToLower()))
                  {
                     objectNames.Add(t.Name.ToLower(), ti.Name);
                  }
                  ElementList cols = t.SelectElements("*");
                  foreach (Element c in cols)
                  {
                     ColumnInfo ci = (ColumnInfo) ti.Columns["c" + GetHash(c.Name)];
                     if (ci != null && !objectNames.Contains(c.Name.ToLower()))
                     {
                        objectNames.Add(c.Name.ToLower(), ci.Name);
                     }
                  }
               }
            }
            // A second pass links history tables by hash. For example, a listed Order looks up the
            // hash of "OrderHistory".
            foreach (Element t in tl)
            {
               TableInfo ti = (TableInfo) tables["t" + GetHash(t.Name)];
               if (ti != null)
               {
                  ti.HistoryTable = (TableInfo) tables["t" + GetHash(t.Name + "History")];
               }
            }
         }
         else
         {
            // Without a document, or when Clean, history tables pair by plain name: table Order
            // gets the table keyed "orderhistory".
            foreach (TableInfo ti in tables)
            {
               ti.HistoryTable = (TableInfo) tables[ti.Name.ToLower() + "history"];
            }
         }
      }
   }
}
