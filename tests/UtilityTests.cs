/*
 * Covers small utilities: path and size formatting, an asynchronous log handler, an object pool,
 * RTF output, date parsing, translation, a file logger, a size-limited cache, a blocking priority
 * queue, registry persistence and random numbers. Tests that involve another thread start it, then
 * poll, join or dequeue with a time limit so a hang cannot block the run. Tests that touch the
 * file system or the current user's registry work in uniquely named locations and remove them
 * afterwards.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using homegrown.cache;
using homegrown.globalization;
using homegrown.io;
using homegrown.list;
using homegrown.log;
using homegrown.registry;
using homegrown.text;
using homegrown.util;
using Microsoft.Win32;
using Xunit;

namespace BM5Launcher.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// Fixtures for the registry test: settings with scalars, a list of entries and a nested
        /// entry; the list derives from CollectionBase and adds through its List.
        /// </summary>
        public class RegistryEntry
        {
            public string Name { get; set; }
            public int Port { get; set; }
        }

        public class RegistryEntries : CollectionBase
        {
            public void Add(RegistryEntry entry) { List.Add(entry); }
        }

        public class RegistrySettings
        {
            public string Name { get; set; }
            public double Ratio { get; set; }
            public DateTime Saved { get; set; }
            public RegistryEntries UtilityTestsEntries { get; set; } = new RegistryEntries();
            public RegistryEntry Fallback { get; set; }
            /// <summary>
            /// Left null in the test, and the save still has to complete.
            /// </summary>
            public RegistryEntries UtilityTestsDropped { get; set; }
        }

        [Fact]
        public void FileUtilKeepsSiblingPathsApartAndSizesInOneBase()
        {
            Assert.Equal("c", FileUtil.GetRelativePath("/a/b/c", "/a/b"));
            // "/a/bc" only shares a text prefix with "/a/b", so it is not below it and comes back
            // unchanged.
            Assert.Equal("/a/bc", FileUtil.GetRelativePath("/a/bc", "/a/b"));
            // 1,040,000 bytes shown as 1.04 MB means a base of 1000; with 1024 it would round to
            // 0.99 MB.
            Assert.Equal("1.04 MB", FileUtil.FormatFileSize(1040000, FileSizeFormat.Auto));
        }

        private class ListLogHandler : LogHandler
        {
            /// <summary>
            /// Read by the test thread while the handler adds entries, hence the synchronized
            /// wrapper.
            /// </summary>
            public ArrayList Written = ArrayList.Synchronized(new ArrayList());
            protected override void WriteEntry(LogEntry e) { Written.Add(e.Message); }
        }

        [Fact]
        public void LogHandlerWritesEveryEntryLoggedAfterStart()
        {
            ListLogHandler handler = new ListLogHandler();
            handler.Start();
            // The pause lets the handler get running before the first entry arrives.
            Thread.Sleep(100);
            handler.Log(new LogEntry(null, "one"));
            handler.Log(new LogEntry(null, "two"));
            // Waits at most 100 × 20 ms, two seconds, for both entries, then stops the handler
            // before comparing order.
            for (int i = 0; i < 100 && handler.Written.Count < 2; i++)
                Thread.Sleep(20);
            handler.Stop();

            Assert.Equal(new[] { "one", "two" }, handler.Written.ToArray());
        }

        [Fact]
        public void ObjectPoolWakesTheWaiterThatIsStillWaiting()
        {
            // A pool of exactly one object, so while it is lent the 50 ms timed borrow gets null.
            ObjectPool pool = new ObjectPool(1, 1, () => new object());
            object lent = pool.Borrow();
            Assert.Null(pool.Borrow(TimeSpan.FromMilliseconds(50)));

            object got = null;
            // Background, so a waiter that never wakes cannot keep the test process alive.
            Thread waiter = new Thread(() => got = pool.Borrow()) { IsBackground = true };
            waiter.Start();
            Thread.Sleep(100);
            pool.Return(lent);

            Assert.True(waiter.Join(2000));
            // The waiter receives the very object returned, not a new one from the factory.
            Assert.Same(lent, got);
        }

        [Fact]
        public void RtfBuilderKeepsTextAppendedAfterConstruction()
        {
            RtfBuilder rtf = new RtfBuilder(new Font(FontFamily.GenericSansSerif, 10));
            rtf.Append("Gr\u00fc\u00dfe");

            Assert.Equal(@"\viewkind4\uc1\pard\ltrpar\cf1\f0\fs20 Gr\u252?\u223?e\par" + "\n", rtf.ToString(true, false));
        }

        [Fact]
        public void StringConverterParsesADateWithoutTimeParts()
        {
            // A date-only format yields midnight of that day.
            Assert.Equal(new DateTime(2020, 1, 2), StringConverter.ToDateTime("2020-01-02", "yyyy-MM-dd"));
        }

        [Fact]
        public void TranslatorTranslatesUnderTheInvariantCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Restored in finally so later tests keep their culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Translator translator = new Translator();
                translator.Register(GetType().Assembly);
                Assert.Equal("Hello", translator.GetTranslatedValue(GetType(), "Greeting"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TextLoggerCreatesTheFoldersOfItsFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Both folders on the path do not exist yet; Dispose closes the file before it is
            // checked and deleted.
            homegrown.text.Logger log = new homegrown.text.Logger(dir + @"\log\app.log");
            log.Log("kept");
            log.Dispose();

            Assert.True(File.Exists(Path.Combine(dir, "log", "app.log")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void RestrictedMemoryCacheCountsAKeyPutAgainOnce()
        {
            MemoryStream value = new MemoryStream();
            new BinaryFormatter().Serialize(value, "v1");
            // Room for three values the size of serialized "v1", and "v2" is the same size; if
            // putting "k" again counted twice, the four puts would exceed the limit and a key
            // would be lost.
            RestrictedMemoryCache cache = new RestrictedMemoryCache(3 * (int)value.Length);

            cache.Put("k", "v1", 600);
            cache.Put("k", "v2", 600);
            cache.Put("j", "v1", 600);
            cache.Put("l", "v1", 600);

            Assert.Equal("v2", cache.Get("k"));
            Assert.Equal("v1", cache.Get("j"));
            Assert.Equal("v1", cache.Get("l"));
        }

        [Fact]
        public void PriorityQueueWaitsForTheNextEnqueueOnceEmptied()
        {
            PriorityQueue queue = new PriorityQueue();
            queue.Enqueue(1, "a");
            queue.Enqueue(2, "b");
            // The higher number comes out first: "b" with 2 before "a" with 1.
            Assert.Equal("b", queue.Dequeue());
            Assert.Equal("a", queue.Dequeue());

            new Thread(() => { Thread.Sleep(200); queue.Enqueue(1, "c"); }).Start();

            // The queue is empty here, so the call has to block until "c" arrives 200 ms later;
            // 5000 bounds the wait.
            Assert.Equal("c", queue.Dequeue(true, 5000));
        }

        [Fact]
        public void RegistryHelperSavesAndLoadsAnObjectWithItsList()
        {
            string root = "UtilityTests-" + Guid.NewGuid().ToString("N");
            RegistryKey parent = Registry.CurrentUser.CreateSubKey(root);
            try
            {
                RegistrySettings saved = new RegistrySettings { Name = "Sample", Ratio = 0.5, Saved = new DateTime(2020, 1, 2, 3, 4, 5) };
                saved.UtilityTestsEntries.Add(new RegistryEntry { Name = "first", Port = 21 });
                RegistrySettings loaded = new RegistrySettings { Name = "Sample" };

                // The path checked below shows the object stored under its Name, the list under
                // its property name and each entry under its own Name.
                RegistryHelper.SaveObject(saved, parent);
                RegistryHelper.LoadObject(loaded, parent);

                Assert.Equal("Sample", loaded.Name);
                Assert.Equal(0.5, loaded.Ratio);
                Assert.Equal(saved.Saved, loaded.Saved);
                Assert.Equal(21, (int)parent.OpenSubKey(@"Sample\UtilityTestsEntries\first").GetValue("Port"));
            }
            finally
            {
                parent.Close();
                Registry.CurrentUser.DeleteSubKeyTree(root);
                // Also removes a top-level key with the list's name if one was written; false
                // keeps a missing key from throwing.
                Registry.CurrentUser.DeleteSubKeyTree("UtilityTestsEntries", false);
            }
        }

        [Fact]
        public void RandomizerKeepsWholeNumbersBelowTheirUpperBound()
        {
            for (int i = 0; i < 200; i++)
            {
                // The upper bound is exclusive: 0 to 2 may only give 0 or 1, checked over 200
                // draws.
                Assert.InRange(Randomizer.GetUInt32(0, 2), 0u, 1u);
                Assert.InRange(Randomizer.GetUInt64(0, 2), 0ul, 1ul);
                Assert.InRange(Randomizer.GetInt64(0, 2), 0L, 1L);
            }
        }

        [Fact]
        public void RandomizerGivesFiniteDoublesFromTheWholeRange()
        {
            for (int i = 0; i < 10; i++)
            {
                // Without bounds the double must still be finite; with bounds it must stay between
                // -1 and 1.
                Assert.False(double.IsInfinity(Randomizer.GetDouble()));
                Assert.InRange(Randomizer.GetDouble(-1, 1), -1, 1);
            }
        }
    }
}
