/*
 * Exercises the SQL storage, query building, object-list search and schema diffing of the data
 * library without a database. RecordingStorage records every command text it would execute and
 * answers every query from one in-memory table, so tests can assert the exact SQL produced by
 * saving an object. Two data classes give the factory a type with a list property, which query
 * building turns into a sub-query for the item class. Two helpers build the table structures that
 * the diff test compares, and they must be called table first, then indexes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using homegrown.data;
using homegrown.reflection;
using Xunit;

namespace BM5Launcher.Tests
{
	// Data classes of the storage tests; the factory takes top-level public classes only.
	public class StorageTestOrder : homegrown.data.Object
	{
		public string CreatedBy { get; set; }
		public DateTime Due { get; set; }
		/// <summary>
		/// The list is typed to StorageTestLine, which is what makes query building add one
		/// sub-query whose object name is that class.
		/// </summary>
		public ObjectList Lines { get; } = new ObjectList(typeof(StorageTestLine));
	}

	public class StorageTestLine : homegrown.data.Object
	{
		public string Text { get; set; }
	}

	public class StorageTests
	{
		/// <summary>A SQL Server storage that records its commands and answers from one stored row.</summary>
		class RecordingStorage : homegrown.data.sql.Storage
		{
			public readonly List<string> Commands = new List<string>();
			/// <summary>
			/// Rows added here answer every query except the identity lookup; the test adds the
			/// stored row between its two saves.
			/// </summary>
			public DataTable Table = new DataTable();

			public RecordingStorage()
			{
				// The factory must load this test assembly so the storage can map StorageTestOrder
				// to its table.
				Factory = new Factory();
				Factory.LoadAssembly(typeof(StorageTests).Assembly);
				TableInfo ti = new TableInfo();
				ti.Name = "tStorageTestOrder";
				Info = new StorageInfo();
				ti.Info = Info;
				Table.Columns.Add("ID", typeof(int));
				Table.Columns.Add("CreatedBy", typeof(string));
				Table.Columns.Add("Due", typeof(DateTime));
				// Each DataTable column gets a matching ColumnInfo, so the table structure has
				// exactly ID, CreatedBy and Due, the same as the rows returned.
				foreach (DataColumn c in Table.Columns)
				{
					ColumnInfo col = new ColumnInfo(ti);
					col.Name = c.ColumnName;
					ti.Columns.Add(col);
				}
				Info.Tables.Add(ti);
			}

			public override int ExecuteCommand(string cmd)
			{
				Commands.Add(cmd);
				// Reports one affected row for every command.
				return 1;
			}

			public override DataSet CreateDataSet(string name, string sql)
			{
				// "select @@identity" after an insert gives 7
				DataTable t = Table.Copy();
				// A copy is returned so callers never change the stored rows; only the data set
				// named id gets the fixed identity table instead.
				if (name == "id")
				{
					t = new DataTable();
					t.Columns.Add("ID", typeof(int));
					t.Rows.Add(7);
				}
				t.TableName = name;
				DataSet set = new DataSet();
				set.Tables.Add(t);
				return set;
			}
		}

		[Fact]
		public void SavedDatesAndTheCreatorAppearInTheSqlTextAndAListPropertyIsQueriedByItsItems()
		{
			RecordingStorage storage = new RecordingStorage();
			StorageTestOrder order = new StorageTestOrder { Due = new DateTime(2024, 3, 5, 14, 30, 0) };

			// no stored row: insert; then the stored row with the old date: update
			storage.SaveObject(order, false, false);
			// The row mirrors what the insert stored, keyed by the identity 7 read back after it,
			// so the second save finds it and issues an update.
			storage.Table.Rows.Add(7, null, new DateTime(2024, 3, 5, 14, 30, 0));
			order.Due = new DateTime(2024, 3, 6, 9, 0, 0);
			storage.SaveObject(order, false, false);
			Query query = new Query(typeof(StorageTestOrder));
			storage.FullFillQuery(query);

			// The update lists only Due, the one column whose value differs from the stored row;
			// dates are written as day.month.year with milliseconds.
			Assert.Equal(new[] {
				"insert into tStorageTestOrder (CreatedBy,Due) values (null,'05.03.2024 14:30:00.000')",
				"update tStorageTestOrder set Due='06.03.2024 09:00:00.000' where id=7" }, storage.Commands);
			Assert.Equal(typeof(StorageTestLine).FullName, Assert.IsType<Query>(Assert.Single(query.SubQueries)).ObjectName);
		}

		[Fact]
		public void AFullQueryHasItsListPropertysQueryAndACloneKeepsCapAndLanguage()
		{
			Factory factory = new Factory();
			// Classes of the loaded assembly are keyed by the type's full name.
			Query full = Query.CreateFullQuery(factory.LoadAssembly(typeof(StorageTests).Assembly).Classes[typeof(StorageTestOrder).FullName]);
			full.MaxRecords = 50;
			full.LanguageSupport = true;

			Query copy = full.Clone();

			Assert.Equal(50, copy.MaxRecords);
			Assert.True(copy.LanguageSupport);
			Assert.Equal(typeof(StorageTestLine).FullName, Assert.IsType<Query>(Assert.Single(copy.SubQueries)).ObjectName);
		}

		[Fact]
		public void FindNextFindsTheNextItemFindFirstWouldMatch()
		{
			ObjectList list = new ObjectList();
			homegrown.data.Object second = new homegrown.data.Object { ID = 1 };
			// The first object has the string ID "1", the third the integer 1; FindFirst(1)
			// returning the string one shows IDs match across types, and FindNext continues after
			// that match, skipping ID 2.
			list.Add(new homegrown.data.Object { ID = "1" });
			list.Add(new homegrown.data.Object { ID = 2 });
			list.Add(second);

			Assert.Equal("1", list.FindFirst(1).ID);
			Assert.Same(second, list.FindNext());
		}

		static TableInfo DiffTable(StorageInfo info, int nameLength)
		{
			TableInfo t = new TableInfo();
			t.Name = "tOrder";
			foreach (string name in new[] { "ID", "Name" })
			{
				ColumnInfo col = new ColumnInfo(t);
				col.Name = name;
				col.Type = typeof(string);
				// Only Name gets a length, so two tables built with different lengths differ in
				// that one column.
				col.Length = name == "Name" ? nameLength : 0;
				t.Columns.Add(col);
			}
			info.Tables.Add(t);
			return t;
		}

		static void DiffIndex(TableInfo t, string name, bool clustered, params string[] columns)
		{
			IndexInfo index = new IndexInfo(t);
			index.Name = name;
			index.IsClustered = clustered;
			foreach (string c in columns)
				index.Columns.Add(t.Columns[c.ToLower()]);
			t.Indexes.Add(index);
		}

		[Fact]
		public void AStorageDiffListsEachDifferenceOnceAndIndexesOfOneSideOnly()
		{
			StorageInfo source = new StorageInfo();
			StorageInfo target = new StorageInfo();
			// Source: Name length 10, non-clustered IX_Name, IX_ID; target: Name length 20,
			// clustered IX_Name, IX_Both. Expected: IX_Name Differing, IX_ID (source only)
			// Obsolete, IX_Both (target only) Missing, in that order.
			TableInfo s = DiffTable(source, 10);
			DiffIndex(s, "IX_Name", false, "Name");
			DiffIndex(s, "IX_ID", false, "ID");
			TableInfo t = DiffTable(target, 20);
			DiffIndex(t, "IX_Name", true, "Name");
			DiffIndex(t, "IX_Both", false, "ID", "Name");

			StorageDiff diff = StorageDiff.CreateDiff(source, target);

			DiffTableInfo table = Assert.IsType<DiffTableInfo>(Assert.Single(diff.Tables));
			Assert.Equal("Name", Assert.IsType<DiffColumnInfo>(Assert.Single(table.Columns)).Name);
			Assert.Equal(new[] { DiffType.Differing, DiffType.Obsolete, DiffType.Missing },
				table.Indexes.Cast<DiffIndexInfo>().Select(i => i.DiffType).ToArray());
		}

		[Fact]
		public void AnUnknownTableOfAStructureWithStoredNamesIsNotFound()
		{
			StorageInfo info = new StorageInfo();
			// Even with Clean false, looking up a name that was never added returns null instead
			// of failing.
			info.Clean = false;

			Assert.Null(info.GetTable("tUnknown"));
		}
	}
}
