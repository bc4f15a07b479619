/*
 * Tests the shared Factory's reflection and serialization: class lookup, config XML, command XML,
 * and the BinSkipSerializer byte format, including readers that meet unknown items or missing
 * properties. Further tests cover placeholder formatting, NamedStringList parsing, keyed lists,
 * the logger, the translator, script branching, the expiring cache and command-line switches. Most
 * tests use the static Factory.GlobalFactory. Tests that load the test assembly or alter class
 * metadata build their own Factory, so the shared one stays unchanged. Time and timers are
 * replaced by hand-driven fakes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using homegrown.app;
using homegrown.app.meta;
using homegrown.cache;
using homegrown.command;
using homegrown.globalization;
using homegrown.reflection;
using homegrown.text;
using homegrown.timer;
using homegrown.util;
using homegrown.xml;
using homegrown.xml.serialization;
using Microsoft.Win32;
using sylevo.bookmaker5.BM5Launcher;
using sylevo.bookmaker5.client;
using sylevo.update;
using Xunit;
using Command = homegrown.command.Command;
using LogOptions = homegrown.log.LogOptions;

namespace BM5Launcher.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Shared by every test in the class, so nothing here may change its class metadata.
        /// </summary>
        private static readonly Factory F = Factory.GlobalFactory;

        /// <summary>
        /// Builds a fresh command on each call with a serial, a Message and one Application-type
        /// item in Result; the serializer tests check which of these survive.
        /// </summary>
        private static GetUpdateApplications CommandWithOneApp()
        {
            GetUpdateApplications cmd = (GetUpdateApplications)F.GetClass(typeof(GetUpdateApplications)).NewObject();
            cmd.DongleSerial = "1234";
            cmd.Message = "not for the server";
            UpdateApplication app = (UpdateApplication)F.GetClass(typeof(UpdateApplication)).NewObject();
            app.ApplicationKey = "k1";
            app.Name = "App One";
            app.Type = UpdateApplicationType.Application;
            cmd.Result.Add(app);
            return cmd;
        }

        [Fact]
        public void TheWholeProgramAssemblyLoadsIntoTheFactory()
        {
            // After loading, one class must be reachable three ways: by full type name, by the
            // Get11Hashcode of that name, and by Type.
            Library lib = F.LoadAssembly(typeof(BM5LauncherApp).Assembly);

            Assert.Same(typeof(BM5LauncherApp).Assembly, lib.Assembly);
            Assert.Equal(typeof(GetUpdateApplications), F.GetClass("sylevo.update.GetUpdateApplications").Type);
            Assert.Equal(typeof(Schedule), F.GetClass(StringUtil.Get11Hashcode("homegrown.util.Schedule")).Type);
            Assert.Equal(typeof(TerminalInterface), F.GetClass(typeof(TerminalInterface)).Type);
        }

        [Fact]
        public void ConfigPropertiesAreSavedAndLoadedAsBaseAppDoes()
        {
            // Windows always has this key; BM5LauncherApp.AutoStart reads it.
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").Close();
            // The temp file is deleted before the assertions run, so a failing assertion does not
            // leave it behind.
            string file = Path.GetTempFileName();
            BM5LauncherApp saved = new BM5LauncherApp { Server = "127.0.0.1:8080", SilentMode = true, LicIndex = 2 };
            // Servers gets an item, yet the assertion below expects no "servers" element, because
            // Serialize is given typeof(ConfigAttribute) when writing.
            saved.Servers.Add("not saved");
            saved.Apps.Add(new LauncherApplication { ApplicationKey = "k1", Name = "App One" });
            Class c = F.GetClass(saved.GetType().FullName);
            using (XmlTextWriter writer = new XmlTextWriter(file, Encoding.UTF8))
                c.Serialize(saved, writer, typeof(ConfigAttribute));

            Document doc = Document.LoadFile(file);
            Assert.Null(doc.Root.SelectElement("servers"));
            // An element that matches no property is added; the test only passes if FillObject
            // skips it rather than throwing.
            doc.Root.CreateChild("settingofanolderversion").Text = "1";
            BM5LauncherApp loaded = new BM5LauncherApp();
            c.FillObject(doc.Root, loaded);
            File.Delete(file);

            Assert.Equal("127.0.0.1:8080", loaded.Server);
            Assert.True(loaded.SilentMode);
            Assert.Equal(2, loaded.LicIndex);
            Assert.Empty(loaded.UsedServers);
            Assert.Equal("App One", loaded.Apps["k1"].Name);
        }

        [Fact]
        public void CommandWithAListGoesToXmlAndBack()
        {
            // The names passed here are left out of the XML, so Parse must leave Message null.
            string xml = CommandWithOneApp().ToString("Storage", "Message");

            GetUpdateApplications back = (GetUpdateApplications)F.GetClass(typeof(GetUpdateApplications)).NewObject();
            back.Parse(xml);

            Assert.Equal("1234", back.DongleSerial);
            Assert.Null(back.Message);
            UpdateApplication app = Assert.IsType<UpdateApplication>(Assert.Single(back.Result));
            Assert.Equal("App One", app.Name);
            Assert.Equal(UpdateApplicationType.Application, app.Type);
            // Version is never set on the source item, yet the parsed item must carry one.
            Assert.NotNull(app.Version);
        }

        /// <summary>
        /// A subtype defined only in this test; the round trip below must drop such an item and
        /// keep the one after it.
        /// </summary>
        private class AppOfAnotherProgram : UpdateApplication { }

        [Fact]
        public void BinSkipSerializerRoundTripsACommandWithAList()
        {
            BinSkipSerializer ser = new BinSkipSerializer { Reflector = F };
            // Progress, Message, State and Storage are named here, so Message must come back null.
            byte[] bytes = ser.Serialize(CommandWithOneApp(), "Progress", "Message", "State", "Storage");

            GetUpdateApplications back = (GetUpdateApplications)F.GetClass(typeof(GetUpdateApplications)).NewObject();
            new BinSkipSerializer { Reflector = F }.DeSerialize(bytes, back);

            Assert.Equal("1234", back.DongleSerial);
            Assert.Null(back.Message);
            UpdateApplication app = Assert.IsType<UpdateApplication>(Assert.Single(back.Result));
            Assert.Equal("k1", app.ApplicationKey);
            Assert.Equal(UpdateApplicationType.Application, app.Type);

            GetUpdateApplications withUnknown = CommandWithOneApp();
            // Putting the unknown item at index 0 forces the reader to skip past it before
            // reaching k1 and the serial.
            withUnknown.Result.Insert(0, new AppOfAnotherProgram());
            back = (GetUpdateApplications)new BinSkipSerializer { Reflector = F }.DeSerialize(new BinSkipSerializer { Reflector = F }.Serialize(withUnknown));
            Assert.Equal("k1", ((UpdateApplication)Assert.Single(back.Result)).ApplicationKey);
            Assert.Equal("1234", back.DongleSerial);

            // The client byte array keeps Message, unlike the filtered Serialize call above.
            GetUpdateApplications created = (GetUpdateApplications)new BinSkipSerializer { Reflector = F }.DeSerialize(CommandWithOneApp().ToClientByteArray());
            Assert.Equal("not for the server", created.Message);
            Assert.Single(created.Result);

            // a reader whose class no longer has the list reads past its items
            Factory withoutResult = new Factory();
            withoutResult.LoadAssembly(typeof(GetUpdateApplications).Assembly);
            Class older = withoutResult.GetClass(typeof(GetUpdateApplications));
            // Removing Result from this factory only makes the reader lack a list the writer sent,
            // so its items must be skipped while DongleSerial and Message still load.
            older.Properties.Remove(older.Properties["Result"]);
            back = (GetUpdateApplications)new BinSkipSerializer { Reflector = withoutResult }.DeSerialize(new BinSkipSerializer { Reflector = F }.Serialize(CommandWithOneApp()));
            Assert.Equal("1234", back.DongleSerial);
            Assert.Equal("not for the server", back.Message);
        }

        [Fact]
        public void EnumsOfAnyUnderlyingTypeRoundTrip()
        {
            Class c = F.GetClass(typeof(Schedule));
            Schedule s = new Schedule { Type = ScheduleType.Weekly, WeekDayInterval = ScheduleWeekDayIntervalFlags.Monday };

            // One copy goes through XML text and one through bytes; both must keep the enum
            // values.
            Schedule fromXml = (Schedule)c.NewObject(c.SerializeToString(s));
            Schedule fromBytes = (Schedule)new BinSkipSerializer { Reflector = F }.DeSerialize(new BinSkipSerializer { Reflector = F }.Serialize(s));

            Assert.Equal(ScheduleType.Weekly, fromXml.Type);
            Assert.Equal(ScheduleWeekDayIntervalFlags.Monday, fromXml.WeekDayInterval);
            Assert.Equal(ScheduleType.Weekly, fromBytes.Type);
            // The string form of an enum property is its member name.
            Assert.Equal("Weekly", c.Properties["Type"].GetStringValue(s));

            // [Flags] on the enum type, not "Flags" in its name.
            Property options = F.GetClass(typeof(homegrown.log.LogTextHandler)).Properties["Options"];
            // Two combined flags must convert to text and back to the same value.
            string text = options.ConvertValueToString(LogOptions.LogErrors | LogOptions.LogTimeStamp);
            Assert.Equal(LogOptions.LogErrors | LogOptions.LogTimeStamp, options.ConvertStringToValue(text));
        }

        [Fact]
        public void FormatReadsEachPlaceholderFromTheValueItNames()
        {
            // A separate factory that knows the test assembly's types, so CoreTestTrip and
            // CoreTestPlace resolve.
            Factory f = new Factory();
            f.LoadAssembly(typeof(CoreTests).Assembly);
            CoreTestTrip trip = new CoreTestTrip { City = "Wrong", Origin = new CoreTestPlace { City = "Bonn" } };

            // Trace: {origin.City} reads trip.Origin.City, giving Bonn; {o1.City} reads the second
            // argument, giving Essen; {City} reads trip.City, giving Wrong.
            Assert.Equal("Bonn Essen Wrong", f.Format("{origin.City} {o1.City} {City}", trip, new CoreTestPlace { City = "Essen" }));
            // Origin is no string, so it stays as it was written
            Assert.Equal("Wrong {Origin} Bonn", f.Format("{City} {Origin} {origin.City}", trip));
        }

        [Fact]
        public void XmlSerializerReadsBackTheTextItWroteInUtf8()
        {
            string xml = XmlSerializer.Serialize(new CoreTestPlace { City = "Bonn" }, Encoding.UTF8);

            Assert.Equal("Bonn", ((CoreTestPlace)XmlSerializer.Deserialize(typeof(CoreTestPlace), xml)).City);
        }

        [Fact]
        public void NamedStringListKeepsTheSeparatorInsideAValue()
        {
            NamedStringList list = new NamedStringList();
            // The value holds "=" and "?", so only the first "=" may split name from value.
            list.Add("url=http://x/?a=b");

            Assert.Equal("http://x/?a=b", list["url"]);
            // Trailing "==" must stay part of the value.
            list.Add("key=abc==");
            Assert.Equal("abc==", list["key"]);

            // a property of the type is set from its text
            Factory f = new Factory();
            f.LoadAssembly(typeof(CoreTests).Assembly);
            Property fields = f.GetClass(typeof(CoreTestTrip)).Properties["Fields"];
            CoreTestTrip trip = new CoreTestTrip();
            // Pipe-separated pairs set Fields from text; ConvertStringToValue also gives a
            // NamedStringList.
            fields.SetXmlValue(trip, "a=1|b=2");
            Assert.Equal("2", trip.Fields["b"]);
            Assert.Equal("1", ((NamedStringList)fields.ConvertStringToValue("a=1|b=2"))["a"]);
        }

        [Fact]
        public void NamedStringListFindsALaterNameAfterAnItemIsRemoved()
        {
            NamedStringList list = new NamedStringList();
            list.Add("a=1");
            list.Add("b=2");

            // The whole "a=1" item is removed, and b moves down one place, yet the lookup by name
            // must still find it.
            list.Remove("a=1");

            Assert.Equal("2", list["b"]);
        }

        [Fact]
        public void NamedListLookupsFollowInsertsAndRemoves()
        {
            CoreTestNamedList list = new CoreTestNamedList();
            // Trace: Put gives [a,b]; Insert(0) gives [c,a,b]; Place(1) gives [c,d,a,b].
            list.Put("a", "A");
            list.Put("b", "B");
            list.Insert(0, "c", "C");
            list.Place(1, "d", "D");

            Assert.Equal("A", list.GetByIdentifier("a"));
            Assert.Equal("B", list.GetByIdentifier("b"));
            Assert.Equal("D", list.GetByIdentifier("d"));

            // Remove("c") gives [d,a,b] and RemoveAt(0) gives [a,b], so d must no longer be found.
            list.Remove("c");
            list.RemoveAt(0);
            Assert.Equal("A", list.GetByIdentifier("a"));
            Assert.Equal("B", list.GetByIdentifier("b"));
            Assert.Null(list.GetByIdentifier("d"));
        }

        [Fact]
        public void LoggerWritesWhatItsLevelLetsThrough()
        {
            // A new folder per run keeps earlier logs out of the check.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "app.log");
            // With Warning as the level, Error and Warning entries must be written and the Message
            // entry dropped.
            Logger log = new Logger(file, LoggerLevel.Warning);

            log.Log("kept", LoggerLevel.Error);
            log.Log("dropped", LoggerLevel.Message);
            for (int i = 0; i < 200; i++)
                log.Log("line " + i, LoggerLevel.Warning);
            log.Log("last", LoggerLevel.Warning);
            log.Dispose();

            string text = "";
            // The file is polled up to 100 times at 50 ms, about 5 seconds, until "last" shows up.
            for (int i = 0; i < 100 && !text.Contains("last"); i++)
            {
                Thread.Sleep(50);
                if (File.Exists(file))
                    using (StreamReader r = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        text = r.ReadToEnd();
            }
            Assert.Contains("log created", text);
            Assert.Contains(";Error;anonymous;kept", text);
            Assert.Contains(";Warning;anonymous;last", text);
            Assert.DoesNotContain("dropped", text);
        }

        [Fact]
        public void TranslatorFindsATypesTextByKeyAndFallsBackToTheDefaultLanguage()
        {
            // Unknown language "xx" falls back to the default text; message number 7 with true
            // gives "M0007: Seven"; an unknown key gives an empty string.
            Translator.RegisterType(typeof(CoreTests));

            Assert.Equal("Hello", Translator.GetValue(typeof(CoreTests), "en", "Greeting"));
            Assert.Equal("Hello", Translator.GetValue(typeof(CoreTests), "xx", "Greeting"));
            Assert.Equal("M0007: Seven", Translator.GetValue(typeof(CoreTests), "en", 7, true));
            Assert.Equal("", Translator.GetValue(typeof(CoreTests), "en", "NoSuchKey"));

            // a value set for a language that is not loaded leaves the loaded one alone
            Translator.LoadExternalResource(typeof(CoreTests).Assembly.GetManifestResourceStream("BM5Launcher.Tests.CoreTests.lang"), "CoreTestsExternal", "en");
            Translator.SetValue("CoreTestsExternal", "de", "Greeting", "Hallo");
            Assert.Equal("Hello", Translator.GetValue("CoreTestsExternal", "en", "Greeting"));
        }

        /// <summary>
        /// Records its name in the shared list, then raises either the error or the finished event
        /// that moves the Script on.
        /// </summary>
        private class Step : Command
        {
            public List<string> Ran;
            public string Name;
            public bool Fails;

            public override void Execute()
            {
                Ran.Add(Name);
                if (Fails) RaiseErrorEvent(Name + " failed");
                else RaiseFinishedEvent();
            }
        }

        /// <summary>
        /// Without a failure the script runs a,b,c. When a fails, ErrorId sends it straight to c,
        /// giving a,c. Two runs repeat the sequence and count one error per run.
        /// </summary>
        [Theory]
        [InlineData(false, "a,b,c")]
        [InlineData(true, "a,c")]
        public void ScriptFollowsSuccessAndErrorItemsOnEveryRun(bool firstFails, string expected)
        {
            List<string> ran = new List<string>();
            Script script = new Script();
            ScriptCommand a = new ScriptCommand(new Step { Ran = ran, Name = "a", Fails = firstFails });
            ScriptCommand b = new ScriptCommand(new Step { Ran = ran, Name = "b" });
            ScriptCommand c = new ScriptCommand(new Step { Ran = ran, Name = "c" });
            script.Items.Add(a);
            script.Items.Add(b);
            script.Items.Add(c);
            // Sets the item the script jumps to when a reports an error.
            a.ErrorId = c.Id;
            string error = null;
            int errors = 0;
            script.Error += (s, e) => { error = e.Command.Message; errors++; };

            script.Execute();
            script.Execute();

            Assert.Equal(expected + "," + expected, string.Join(",", ran));
            Assert.Equal(firstFails ? "a failed" : null, error);
            Assert.Equal(firstFails ? 2 : 0, errors);
        }

        [Fact]
        public void ScriptWithoutItemsReportsAnError()
        {
            Script script = new Script();
            script.Execute();
            // A script with no items must end in the Error state.
            Assert.Equal(CommandState.Error, script.State);
        }

        /// <summary>
        /// Starts at a fixed UTC time; tests move Now forward by hand so expiry is checked without
        /// waiting.
        /// </summary>
        private class Clock : ICacheDateTimeService
        {
            public DateTime Now = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            public DateTime UtcNow { get { return Now; } }
        }

        /// <summary>
        /// Fire raises Elapsed on demand; it throws NullReferenceException unless something has
        /// subscribed, as the cache does.
        /// </summary>
        private class ManualTimer : ITimerService
        {
            public event EventHandler Elapsed;
            public TimeSpan Interval { get; set; }
            public bool Enabled { get; set; }
            public void Fire() { Elapsed(this, EventArgs.Empty); }
        }

        [Fact]
        public void CacheDropsItemsOnceTheyExpire()
        {
            Clock clock = new Clock();
            ManualTimer timer = new ManualTimer();
            HashTableCache cache = new HashTableCache(clock, timer);
            // The 60-second items, both the plain one and the grouped one, and the long-lived
            // 600-second item are stored under the same clock.
            cache.Put("short", "S", 60);
            cache.Put("short", "group", "G", 60);
            cache.Put("long", "L", 600);
            cache.Put(7, "I", 60);
            Assert.Equal("S", cache["short"]);

            // 61 seconds passes the 60-second limit but not 600; Fire triggers the sweep that
            // drops the short items.
            clock.Now = clock.Now.AddSeconds(61);
            timer.Fire();

            Assert.Null(cache["short"]);
            Assert.False(cache.Contains("short", "group"));
            Assert.Equal("L", cache["long"]);
        }

        private class CountingStrategy : ICacheStrategy
        {
            public int Seen;
            /// <summary>
            /// Keeps only the size of the collection the cache hands over.
            /// </summary>
            public void Execute(ICache cache, System.Collections.ICollection items) { Seen = items.Count; }
        }

        [Fact]
        public void TheCachesStrategyGetsEveryItemAfterAPut()
        {
            HashTableCache cache = new HashTableCache(new Clock(), new ManualTimer());
            CountingStrategy strategy = new CountingStrategy();
            cache.Strategy = strategy;
            cache.Put("a", "A", 60);
            cache.Put("b", "group", "B", 60);

            // Two items, one of them grouped, mean the strategy saw every stored item after the
            // second Put.
            Assert.Equal(2, strategy.Seen);
        }

        [Fact]
        public void IndexedListFindsItemsByKeyAndNameAfterInsertsAndRemoves()
        {
            UpdateApplicationList<UpdateApplication> list = new UpdateApplicationList<UpdateApplication>();
            for (int i = 0; i < 4; i++)
                list.Add(new UpdateApplication { ApplicationKey = "k" + i, Name = "n" + i });
            // Trace: [k0,k1,k2,k3] becomes [k0,k2,k3], then [kx,k0,k2,k3] after the insert, so k0
            // is at index 1 and Count is 4.
            list.RemoveAt(1);
            list.Insert(0, new UpdateApplication { ApplicationKey = "kx", Name = "nx" });

            Assert.Equal("n2", list["k2"].Name);
            Assert.Equal("k3", list.GetByName("n3").ApplicationKey);
            Assert.Equal(1, list.IndexOf("k0"));
            Assert.Null(list["k1"]);
            // A duplicate key throws ArgumentException on Add and on index assignment, leaving
            // Count at 4 and kx at index 0.
            Assert.Throws<ArgumentException>(() => list.Add(new UpdateApplication { ApplicationKey = "k0", Name = "other" }));
            Assert.Equal(4, list.Count);
            Assert.Throws<ArgumentException>(() => list[0] = new UpdateApplication { ApplicationKey = "k2", Name = "nx" });
            Assert.Equal(0, list.IndexOf("kx"));
        }

        [Fact]
        public void NamedListFindsSwitchesByNameAndHashCode()
        {
            AppParameterList switches = new AppParameterList();
            // Both "-" and "/" start a switch and lookups ignore case, so "s" finds "-S"; "/l"
            // takes the two values KEY and K2.
            switches.Parse(new StringList(new[] { "-S", "x", "/l", "KEY", "K2" }));

            Assert.NotNull(switches["s"]);
            Assert.Equal("KEY", switches["L"].Value);
            Assert.True(switches.HasParameter("l", 2));
            Assert.False(switches.HasParameter("q", 0));
            // Looking up by the Get11Hashcode of the name gives the same object as looking up by
            // name.
            Assert.Same(switches["l"], switches.GetByHashCode(StringUtil.Get11Hashcode("l")));

            // a replace whose removal is cancelled keeps the old switch
            switches.Removing += (s, e) => e.Cancel = true;
            switches["l"] = new AppParameter("l");
            Assert.Equal("KEY", switches["l"].Value);
            Assert.Equal(2, switches.Count);
        }
    }

    public class CoreTestPlace
    {
        public string City { get; set; }
    }

    public class CoreTestTrip
    {
        public CoreTestPlace Origin { get; set; }
        public string City { get; set; }
        public NamedStringList Fields { get; set; }
    }

    /// <summary>
    /// Gives the test short calls onto the base list's AddObject, Insert and InsertObject.
    /// </summary>
    public class CoreTestNamedList : homegrown.BaseNamedList
    {
        public void Put(string name, object value) { AddObject(name, value); }
        public void Insert(int index, string name, object value) { Insert(index, name, value, true); }
        public void Place(int position, string name, object value) { InsertObject(position, name, value, true); }
    }
}
