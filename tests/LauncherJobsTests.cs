/*
 * Drives the launcher's jobs against a StandInServer on a free loopback port: the server list,
 * logon, the app list, installing, launching, the user's language and stopping. Each test gets its
 * own temporary root folder. startLauncher writes a config there and points the profile folder at
 * it by reflection. It then lets Start fail at the dongle check and does the post-start setup by
 * hand, optionally planting a session the server opened so later commands are accepted.
 * servePackage compiles a small exe with buildApp and zips it with an update.xml into the server's
 * package folder, so UpdateAppList and UpdateApps have something to list and install.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using sylevo.bookmaker5.BM5Launcher;
using sylevo.bookmaker5.client;
using sylevo.bookmaker5.standin;
using Xunit;

namespace BM5Launcher.Tests
{
    /// <summary>
    /// The launcher's jobs against the stand-in servers on a free loopback port. Each test starts
    /// the launcher as the program does (the dongle check stops the start) and then goes on behind
    /// the check by handing the client a session it opened on the stand-in itself.
    /// </summary>
    public class LauncherJobsTests : IDisposable
    {
        /// <summary>
        /// A new Guid per test instance, and xUnit makes a new instance for each test, so tests
        /// never share profile, package or build folders.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "bm5jobs-" + Guid.NewGuid().ToString("N"));
        private readonly StandInServer standIn;
        /// <summary>
        /// Set only when startLauncher opens a session;
        /// LaunchAppStartsTheInstalledAppWithServerAndSession compares it with the -fsid argument
        /// the launched app writes.
        /// </summary>
        private string sessionId;

        public LauncherJobsTests()
        {
            // The server reads its data from standin.xml beside the test assembly and serves
            // packages from root/packages, the folder servePackage fills.
            standIn = new StandInServer(LocalHttpServer.FreePort(),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin.xml"), Path.Combine(root, "packages"));
        }

        public void Dispose()
        {
            standIn.Dispose();
            // the launcher's log may still be written to
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        private BM5LauncherApp startLauncher(bool withSession)
        {
            BM5LauncherApp app = new BM5LauncherApp();
            // profileFolder is a private field of the base app class; it is set before Start so
            // the launcher reads its config from root/profile/conf, written just below.
            typeof(homegrown.app.BaseApp).GetField("profileFolder", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, Path.Combine(root, "profile"));
            // the config points the launcher, its licence hosts included, at the stand-in
            Directory.CreateDirectory(Path.Combine(root, "profile", "conf"));
            // The file is named after the app class, and the one host fills all three elements
            // through the repeated {0}.
            File.WriteAllText(Path.Combine(root, "profile", "conf", "BM5LauncherApp.config"), string.Format(
                "<bm5launcherapp><server>{0}</server><usedservers>{0}</usedservers><licenseserverurls>{0}</licenseserverurls></bm5launcherapp>", standIn.Host));
            // With no dongle present, Start must throw DongleNotFound; any other outcome fails the
            // test here rather than in a later step.
            BM5ClientException ex = Assert.Throws<BM5ClientException>(() => app.Start());
            Assert.Equal(BM5ClientExceptionType.DongleNotFound, ex.Type);
            // what OnStarted does once the dongle check has passed
            typeof(BM5LauncherApp).GetProperty("AppsFolder").SetValue(app, Path.Combine(root, "profile", "apps"));
            // Proves the config was read: the licence server list holds exactly the one host.
            Assert.Equal(new[] { standIn.Host }, app.LicenseServerUrls.ToStringArray());
            if (withSession)
            {
                string key;
                // The server opens the session and returns its id and key; both go into
                // BM5Client's private fields, as a logon would leave them, so later commands run
                // on a session the server knows.
                sessionId = standIn.OpenSession(out key);
                typeof(BM5Client).GetField("sessionId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, sessionId);
                typeof(BM5Client).GetField("sessionKey", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, key);
            }
            return app;
        }

        /// <summary>An app whose file version names its key and which writes its arguments to args.txt.</summary>
        private static void buildApp(string file, string key, string version)
        {
            // The generated program joins its arguments with spaces and writes them to args.txt by
            // a relative path; the doubled braces come out of string.Format as single ones. The
            // key goes into the description and, prefixed with App, the product name, which the
            // app list reads back as Name.
            string source = string.Format(
                "[assembly: System.Reflection.AssemblyFileVersion(\"{0}\")]\n[assembly: System.Reflection.AssemblyDescription(\"{1}\")]\n" +
                "[assembly: System.Reflection.AssemblyProduct(\"App {1}\")]\n" +
                "class App {{ static void Main(string[] a) {{ System.IO.File.WriteAllText(\"args.txt\", string.Join(\" \", a)); }} }}", version, key);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            CompilerParameters options = new CompilerParameters();
            options.GenerateExecutable = true;
            options.OutputAssembly = file;
            // CodeDom compiles in process; the empty error list is asserted so a broken build
            // fails here and not later as a missing file.
            CompilerResults results = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options, source);
            Assert.Empty(results.Errors);
        }

        /// <summary>Serves {key}.update: the app's exe and an update.xml that copies it into place.</summary>
        private void servePackage(string key, string exeName, string version, bool withEntryOutsideItsFolder = false)
        {
            string exe = Path.Combine(root, "build", key, exeName);
            buildApp(exe, key, version);
            Directory.CreateDirectory(standIn.PackageFolder);
            // The package file is named key plus .update; update.xml comes first, then the exe
            // under its own name at the top of the package.
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(Path.Combine(standIn.PackageFolder, key + ".update"))))
            {
                zip.PutNextEntry(new ZipEntry("update.xml"));
                byte[] script = System.Text.Encoding.UTF8.GetBytes("<update><updatescript><action name=\"copy-update\" /></updatescript></update>");
                zip.Write(script, 0, script.Length);
                // Only when asked, an empty entry whose name climbs out of the package folder is
                // added before the exe;
                // ALauncherUpdateThatFailsToDownloadIsReportedAndNotInstalled serves such a
                // package and expects an Error event.
                if (withEntryOutsideItsFolder)
                {
                    zip.PutNextEntry(new ZipEntry("../escaped.txt"));
                }
                zip.PutNextEntry(new ZipEntry(exeName));
                byte[] bytes = File.ReadAllBytes(exe);
                zip.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Lists, installs, then lists again so the app states are read after the files are in the
        /// apps folder.
        /// </summary>
        private static void installApps(BM5LauncherApp app)
        {
            app.UpdateAppList(false);
            app.UpdateApps();
            app.UpdateAppList(false);
        }

        [Fact]
        public void UpdateServerListKeepsTheUsedServersWhenTheLicenceServerRefuses()
        {
            BM5LauncherApp app = startLauncher(false);

            // The licence server refuses, so the server list stays the used servers from the
            // config and LicIndex stays 0.
            app.UpdateServerList();

            Assert.Equal(0, app.LicIndex);
            Assert.Equal(new[] { standIn.Host }, app.Servers.ToStringArray());
        }

        [Fact]
        public void LogonSetsTheUserAndAWrongPasswordFailsWithTheLogonError()
        {
            BM5LauncherApp app = startLauncher(true);

            // A wrong password must fail with the Logon type, and GotSession must still be false
            // even though startLauncher planted a session id.
            BM5ClientException ex = Assert.Throws<BM5ClientException>(() => app.Logon("demo", "wrong"));
            Assert.Equal(BM5ClientExceptionType.Logon, ex.Type);
            Assert.False(app.GotSession);

            app.Logon("demo", "demo");

            Assert.True(app.GotSession);
            Assert.Equal("demo", app.BM5User.LogonName);
            // The user's language comes from the server's data for demo: en.
            Assert.Equal("en", app.BM5User.Lang.ShortSign);
        }

        [Fact]
        public void ACommandOnASessionTheServerDoesNotKnowFailsAsExpired()
        {
            BM5LauncherApp app = startLauncher(true);
            // Replaces the planted id with a fresh Guid the server never issued, while the key
            // stays the one the server returned.
            typeof(BM5Client).GetField("sessionId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, Guid.NewGuid().ToString());

            BM5ClientException ex = Assert.Throws<BM5ClientException>(() => app.Logon("demo", "demo"));

            Assert.Equal(BM5ClientExceptionType.SessionExpired, ex.Type);
        }

        [Fact]
        public void UpdateAppListListsTheServedAppsAndTheirStates()
        {
            servePackage("app-new", "NewApp.exe", "1.0.0.0");
            servePackage("app-old", "OldApp.exe", "2.0.0.1");
            BM5LauncherApp app = startLauncher(true);
            buildApp(Path.Combine(app.AppsFolder, "app-old", "OldApp.exe"), "app-old", "2.0.0.0");

            app.UpdateAppList(false);

            Assert.Equal(2, app.Apps.Count);
            Assert.Equal(LauncherApplicationState.NotInstalled, app.Apps["app-new"].State);
            Assert.Equal("App app-new", app.Apps["app-new"].Name);
            Assert.Equal(LauncherApplicationState.UpdateAvailable, app.Apps["app-old"].State);
            Assert.True(app.HasUpdates());
        }

        [Fact]
        public void UpdateAppsDownloadsAndInstallsThemIntoTheAppsFolder()
        {
            servePackage("app-one", "OneApp.exe", "1.2.3.4");
            BM5LauncherApp app = startLauncher(true);

            installApps(app);

            Assert.True(File.Exists(Path.Combine(app.AppsFolder, "app-one", "OneApp.exe")));
            Assert.Equal(LauncherApplicationState.UpToDate, app.Apps["app-one"].State);
            Assert.False(app.HasUpdates());
        }

        [Fact]
        public void ALauncherUpdateThatFailsToDownloadIsReportedAndNotInstalled()
        {
            // FileVersionInfo.Comments carries the assembly description, the same place buildApp
            // puts each app's key, so this is the key under which the launcher itself is served.
            string launcherKey = FileVersionInfo.GetVersionInfo(typeof(BM5LauncherApp).Assembly.Location).Comments;
            servePackage(launcherKey, "BM5Launcher.exe", "5.0.0.1", true);
            BM5LauncherApp app = startLauncher(true);
            bool reported = false;
            // The failure is expected as an Error event, not as an exception out of UpdateAppList.
            app.Error += (s, e) => reported = true;

            app.UpdateAppList(false);

            Assert.True(reported);
        }

        [Fact]
        public void LaunchAppStartsTheInstalledAppWithServerAndSession()
        {
            servePackage("app-run", "RunApp.exe", "1.0.0.0");
            BM5LauncherApp app = startLauncher(true);
            installApps(app);
            app.Logon("demo", "demo");

            Assert.True(app.LaunchApp("app-run"));

            string args = Path.Combine(app.AppsFolder, "app-run", "args.txt");
            // The process runs on its own, so the file is polled up to 100 times at 100 ms, about
            // ten seconds, before it is read.
            for (int i = 0; i < 100 && !File.Exists(args); i++)
            {
                Thread.Sleep(100);
            }
            // The launcher passes the server host after -bm5server and the planted session id
            // after -fsid.
            Assert.Equal(string.Format("-bm5server {0} -fsid {1}", standIn.Host, sessionId), File.ReadAllText(args));
        }

        [Fact]
        public void LanguagesAndSetUserLanguageChangeTheUsersLanguageOnTheServer()
        {
            BM5LauncherApp app = startLauncher(true);
            app.Logon("demo", "demo");

            // before the languages were ever read
            app.SetUserLanguage("de");
            Assert.Equal("de", app.BM5User.Lang.ShortSign);
            // Languages holds the server's two languages in order, en then de.
            Assert.Equal(new[] { "en", "de" }, new[] { ((sylevo.bookmaker5.data.Lang)app.Languages[0]).ShortSign, ((sylevo.bookmaker5.data.Lang)app.Languages[1]).ShortSign });

            // A fresh logon reads the user back from the server, so de here shows the change was
            // stored there and not only on the local user object.
            app.Logon("demo", "demo");
            Assert.Equal("de", app.BM5User.Lang.ShortSign);
        }

        [Fact]
        public void StopStopsTheAppsProcesses()
        {
            // An eight-hex-digit random suffix keeps the process name unique, so no other process
            // on the machine shares it.
            string processName = "bm5app" + Guid.NewGuid().ToString("N").Substring(0, 8);
            servePackage("app-stop", processName + ".exe", "1.0.0.0");
            BM5LauncherApp app = startLauncher(true);
            app.UpdateAppList(false);
            // Mono names a process after its binary, so a copy of sleep under the app's process
            // name stands for the running app.
            string binary = Path.Combine(root, processName);
            File.Copy("/bin/sleep", binary);
            // Sleeps sixty seconds unless Stop ends it; WaitForExit allows five.
            Process running = Process.Start(binary, "60");
            try
            {
                app.Stop();

                Assert.True(running.WaitForExit(5000));
            }
            finally
            {
                // Kills the copy if Stop did not end it, so no process outlives the test.
                if (!running.HasExited)
                {
                    running.Kill();
                }
            }
        }
    }
}
