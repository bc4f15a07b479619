/*
 * Exercises helper library pieces one at a time: schema diffs between two storage descriptions,
 * the XML trace listener and its size rollover, XSLT output and extension functions, schema
 * validation, the text template parser, and schedule due checks. Each test builds its input in
 * memory or under a unique temp path and removes any file in finally. Table and Index build the
 * table descriptions the diff test compares.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using homegrown.data;
using homegrown.diagnostics;
using homegrown.text.template;
using homegrown.util;
using homegrown.xml;
using homegrown.xml.schemas;
using homegrown.xml.xsl;
using Xunit;

namespace BM5Launcher.Tests
{
	public class LibraryTests
	{
		static TableInfo Table(string name, params string[] columns)
		{
			TableInfo t = new TableInfo();
			t.Name = name;
			foreach (string c in columns)
			{
				ColumnInfo col = new ColumnInfo(t);
				col.Name = c;
				// Columns named ID are typed int, all others string.
				col.Type = c == "ID" ? typeof(int) : typeof(string);
				t.Columns.Add(col);
			}
			return t;
		}

		static void Index(TableInfo t, string name, bool clustered, string column)
		{
			IndexInfo index = new IndexInfo(t);
			index.Name = name;
			index.IsClustered = clustered;
			// The column is looked up by its lowercased name.
			index.Columns.Add(t.Columns[column.ToLower()]);
			t.Indexes.Add(index);
		}

		[Fact]
		public void StorageDiffReportsAMissingColumnAndAChangedIndex()
		{
			StorageInfo source = new StorageInfo();
			source.Name = "live";
			// source has tOrder without Amount and a non-clustered name index; target adds Amount
			// and clusters that index; tUser is the same in both.
			TableInfo order = Table("tOrder", "ID", "Name");
			Index(order, "IX_Order_Name", false, "Name");
			source.Tables.Add(order);
			source.Tables.Add(Table("tUser", "ID", "Login"));

			StorageInfo target = new StorageInfo();
			target.Name = "release";
			TableInfo order2 = Table("tOrder", "ID", "Name", "Amount");
			Index(order2, "IX_Order_Name", true, "Name");
			target.Tables.Add(order2);
			target.Tables.Add(Table("tUser", "ID", "Login"));

			StorageDiff diff = StorageDiff.CreateDiff(source, target);

			// A table or index that differs is listed from both directions.
			Assert.Equal(DiffType.Differing, diff.DiffType);
			Assert.NotEmpty(diff.Tables);
			// Every listed table must be tOrder, since tUser is equal on both sides.
			foreach (DiffTableInfo table in diff.Tables)
			{
				Assert.Equal("tOrder", table.Name);
				DiffColumnInfo column = Assert.IsType<DiffColumnInfo>(Assert.Single(table.Columns));
				Assert.Equal("Amount", column.Name);
				Assert.Equal(DiffType.Missing, column.DiffType);
				Assert.NotEmpty(table.Indexes);
				foreach (DiffIndexInfo index in table.Indexes)
				{
					Assert.Equal(DiffType.Differing, index.DiffType);
					Assert.Equal(DiffIndexFlags.MissingCluster, index.Flags);
				}
			}
		}

		[Fact]
		public void XmlTraceListenerWritesEntriesIntoAWellFormedFile()
		{
			string path = Path.Combine(Path.GetTempPath(), "trace-" + Guid.NewGuid().ToString("N") + ".xml");
			try
			{
				XmlTraceListener listener = new XmlTraceListener();
				listener.FilePath = path;
				listener.Encoding = Encoding.UTF8;
				listener.Initialize();
				// The text holds < and a tag-like <b>, and the failure an ampersand; the file
				// loading as XML with the same text back shows both are escaped.
				listener.WriteLine("select * from tOrder where count < 5 and <b>", "ado");
				listener.Fail("deadlock & retry");
				listener.Close();

				XmlDocument doc = new XmlDocument();
				doc.Load(path);
				XmlElement entry = (XmlElement)doc.SelectSingleNode("/root/element");
				Assert.Equal("select * from tOrder where count < 5 and <b>", entry.InnerText);
				Assert.Equal("ado", entry.GetAttribute("detail"));
				Assert.Equal("deadlock & retry", doc.SelectSingleNode("/root/failure").InnerText);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void XmlTraceListenerAppendingToAFileOverItsLimitStartsAFreshOne()
		{
			string path = Path.Combine(Path.GetTempPath(), "trace-" + Guid.NewGuid().ToString("N") + ".xml");
			try
			{
				// A 1000-byte file is over MaxBytes 500, so appending starts a fresh file whose
				// element is the new entry.
				File.WriteAllText(path, new string(' ', 1000));
				XmlTraceListener listener = new XmlTraceListener();
				listener.FilePath = path;
				listener.Encoding = Encoding.UTF8;
				listener.Append = true;
				listener.MaxBytes = 500;
				listener.Initialize();
				listener.WriteLine("after rollover");
				listener.Close();

				XmlDocument doc = new XmlDocument();
				doc.Load(path);
				Assert.Equal("after rollover", doc.SelectSingleNode("/root/element").InnerText);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void TransformerWritesAFileThatDeclaresTheEncodingOfItsBytes()
		{
			string path = Path.Combine(Path.GetTempPath(), "out-" + Guid.NewGuid().ToString("N") + ".xml");
			Document xsl = Document.LoadText(@"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>
  <xsl:template match='/'><out><xsl:value-of select='/in'/></out></xsl:template>
</xsl:stylesheet>");
			try
			{
				// The ö needs two bytes in UTF-8, so the file loads back as Köln only if its
				// declared encoding matches the bytes written.
				Transformer.TransformToFile(Document.LoadText("<in>Köln</in>"), xsl, path);

				XmlDocument doc = new XmlDocument();
				doc.Load(path);
				Assert.Equal("Köln", doc.DocumentElement.InnerText);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void FileXslTransformCallsItsExtensionObjects()
		{
			// The trailing separator matters: file names are joined to dir by plain concatenation
			// below.
			string dir = Path.Combine(Path.GetTempPath(), "xsl-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(dir);
			File.WriteAllText(dir + "odds.xsl", @"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'
    xmlns:f='urn:xslt2' xmlns:s='urn:bm5web-string' xmlns:dyn='urn:dyn'>
  <xsl:output method='text'/>
  <xsl:template match='/'>
    <xsl:value-of select='f:max(/odds/odd)'/>|<xsl:value-of select='f:min(/odds/odd)'/>|<xsl:value-of select=""dyn:evaluate(/odds, 'odd[2]')""/>|<xsl:value-of select='f:encodeURIComponent(/odds/@team)'/>|<xsl:value-of select=""s:subString(string(/odds/@team), 0, 4)""/>
  </xsl:template>
</xsl:stylesheet>");
			XsltArgumentList args = new XsltArgumentList();
			args.AddExtensionObject("urn:xslt2", new Xslt2FunctionsExtensionObject());
			args.AddExtensionObject(StringExtensionObject.DefaultNamespaceUri, new StringExtensionObject());
			args.AddExtensionObject("urn:dyn", new ExsltDynamicExtensionObject());
			XmlDocument input = new XmlDocument();
			// 12345678901 is beyond int range, yet max must pick it and min 2.5; odd[2] is 10; the
			// team encodes as Hertha+%26+Union and its first four characters are Hert.
			input.LoadXml("<odds team='Hertha &amp; Union'><odd>9.5</odd><odd>10</odd><odd>2.5</odd><odd>12345678901</odd></odds>");
			try
			{
				using (FileXslTransform transform = new FileXslTransform(dir, "odds.xsl", args))
				{
					// an int and a float compare as numbers, not as text, and so does a number too large for an int
					Assert.Equal("12345678901|2.5|10|Hertha+%26+Union|Hert", transform.TransformToString(input));
				}
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void XmlValidatorChecksAgainstASchemaGivenAsAStreamWithItsNamespace()
		{
			string xsd = @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:odds' elementFormDefault='qualified'>
  <xs:element name='odd' type='xs:decimal'/>
</xs:schema>";
			XmlValidator validator = new XmlValidator();

			// high is not a decimal, so validation records exactly one result; the schema's
			// namespace is passed with the stream.
			validator.Validate(new XmlTextReader(new StringReader("<odd xmlns='urn:odds'>high</odd>")),
				new Schema(new MemoryStream(Encoding.UTF8.GetBytes(xsd)), "urn:odds"));

			Assert.Single(validator.Result);
		}

		public class Order
		{
			public int Id { get { return 42; } }
		}

		[Fact]
		public void TemplateParserFillsVariablesFromTheContext()
		{
			// {Name} finds name and {order.id} the Id property, so lookups ignore case; 12.5 with
			// 0.00 renders 12.50 under the invariant culture; {flat:Sign} renders the Sign entry.
			Template template = new TemplateParser().Parse("Dear {Name}, {Amount:0.00} EUR for order {order.id}{flat:Sign}");
			Hashtable context = new Hashtable();
			context["name"] = "Anna";
			context["amount"] = 12.5;
			context["order"] = new Order();
			context["Sign"] = ".";

			Assert.Equal("Dear Anna, 12.50 EUR for order 42.", template.Render(context, System.Globalization.CultureInfo.InvariantCulture));
		}

		[Theory]
		[InlineData("Dear {Name")]
		[InlineData("Dear {}")]
		public void TemplateParserRejectsBrokenVariables(string text)
		{
			// An unclosed brace and an empty name must each throw.
			Assert.ThrowsAny<Exception>(() => new TemplateParser().Parse(text));
		}

		[Theory]
		[InlineData(ScheduleType.Daily, ScheduleSubDayType.Minutes, 10, true)]
		[InlineData(ScheduleType.Daily, ScheduleSubDayType.Minutes, 2, false)]
		[InlineData(ScheduleType.Weekly, ScheduleSubDayType.Hours, 90, true)]
		[InlineData(ScheduleType.Monthly, ScheduleSubDayType.Minutes, 10, true)]
		public void ScheduleFiresARepeatingItemOnceItsIntervalHasPassed(ScheduleType type, ScheduleSubDayType subDay, int minutesSinceLastRun, bool due)
		{
			// A fixed now keeps the checks independent of the clock.
			DateTime now = new DateTime(2024, 5, 15, 9, 30, 0);
			Schedule schedule = new Schedule();
			schedule.Type = type;
			if (type == ScheduleType.Monthly)
				schedule.Interval = 15;
			schedule.SubDayType = subDay;
			// Repeats every 5 minutes, or every hour for Hours: 10 minutes since the last run is
			// due, 2 is not, 90 passes the hour; the Monthly interval of 15 matches now's day.
			schedule.SubDayInterval = subDay == ScheduleSubDayType.Hours ? 1 : 5;
			schedule.LastExecutionDate = now.AddMinutes(-minutesSinceLastRun);

			Assert.Equal(due, schedule.ShouldBeExecuted(now));
		}

		[Fact]
		public void ScheduleFiresAOneOffItemOnlyUntilItHasRun()
		{
			DateTime now = new DateTime(2024, 5, 15, 9, 30, 0);
			Schedule schedule = new Schedule();
			schedule.Type = ScheduleType.Once;
			// Set one minute before now: due at now, not at two minutes before now, and not once
			// LastExecutionDate records a run.
			schedule.SetSubDayIntervalDateTime(now.AddMinutes(-1));

			Assert.True(schedule.ShouldBeExecuted(now));
			Assert.False(schedule.ShouldBeExecuted(now.AddMinutes(-2)));
			schedule.LastExecutionDate = now;
			Assert.False(schedule.ShouldBeExecuted(now));
		}
	}
}
