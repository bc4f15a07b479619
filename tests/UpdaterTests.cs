/*
 * Tests the update client, its script commands and the launcher's view of installed applications
 * against real files, processes and a local HTTP server. Each test instance gets its own temp
 * root, removed on Dispose, while one shared default logger is created by the first test that
 * finds none. Packages are built in memory as zip archives and served under a fixed path. Small
 * programs compiled at run time mark their own start with a ".ran" file, which waitFor polls for
 * because started processes run apart from the test.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using homegrown.text;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.CSharp;
using sylevo.bookmaker5.BM5Launcher;
using sylevo.update;
using sylevo.update.client;
using sylevo.update.client.command;
using sylevo.bookmaker5.standin;
using Xunit;

namespace BM5Launcher.Tests
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// Application key used alike in package paths, folder names and server applications.
        /// </summary>
        private const string Key = "0f6c2d1e-updater-test";

        /// <summary>
        /// A fresh folder per instance keeps the files of different tests apart.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "updater-tests-" + Guid.NewGuid().ToString("N"));

        public UpdaterTests()
        {
            Directory.CreateDirectory(root);
            // The logger is static, so it is only set when no earlier test has set it.
            if (Logger.DefaultLogger == null)
            {
                Logger.DefaultLogger = new Logger(Path.Combine(root, "update.log"), LoggerLevel.Verbose);
            }
        }

        public void Dispose()
        {
            // IOException is swallowed so a file that cannot yet be removed does not fail the
            // test.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        private static byte[] zip(IDictionary<string, byte[]> entries)
        {
            MemoryStream buffer = new MemoryStream();
            // The zip stream must be disposed before ToArray so the archive is complete;
            // MemoryStream.ToArray still works after the stream is closed.
            using (ZipOutputStream zip = new ZipOutputStream(buffer))
            {
                foreach (KeyValuePair<string, byte[]> entry in entries)
                {
                    zip.PutNextEntry(new ZipEntry(entry.Key));
                    zip.Write(entry.Value, 0, entry.Value.Length);
                    zip.CloseEntry();
                }
            }
            return buffer.ToArray();
        }

        private static byte[] text(string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }

        /// <summary>Serves the package under /update/{Key}.update, as the launcher's package server does; 404 for any other path.</summary>
        private static LocalHttpServer packageServer(byte[] package)
        {
            return new LocalHttpServer(context =>
            {
                // Any other path, including other keys, answers 404 with no body, which the
                // missing-package test relies on.
                if (context.Request.Url.AbsolutePath != "/update/" + Key + ".update")
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                context.Response.ContentLength64 = package.Length;
                context.Response.OutputStream.Write(package, 0, package.Length);
            });
        }

        private static string url(LocalHttpServer server, string key)
        {
            return string.Format("http://{0}/update/{1}.update", server.Host, key);
        }

        /// <summary>A small program that leaves "{its path}.ran" behind when started.</summary>
        private byte[] startedProgram()
        {
            CompilerParameters options = new CompilerParameters();
            options.GenerateExecutable = true;
            options.OutputAssembly = Path.Combine(root, "started.exe");
            // Compiled into root as started.exe; callers copy the returned bytes elsewhere, and
            // the marker file appears next to wherever the copy runs, because the program uses its
            // own entry assembly location.
            CompilerResults result = new CSharpCodeProvider().CompileAssemblyFromSource(options,
                "class Started { static void Main() { System.IO.File.WriteAllText(System.Reflection.Assembly.GetEntryAssembly().Location + \".ran\", \"\"); } }");
            Assert.False(result.Errors.HasErrors);
            return File.ReadAllBytes(options.OutputAssembly);
        }

        private static void waitFor(string file)
        {
            // Polls at most 200 times at 100 ms, about 20 seconds, then asserts with the path as
            // message.
            for (int i = 0; i < 200 && !File.Exists(file); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(file), file);
        }

        [Fact]
        public void DownloadAndInstallRunTheScriptOfThePackageIntoTheTarget()
        {
            string target = Path.Combine(root, "apps", Key);
            Directory.CreateDirectory(Path.Combine(target, "data"));
            // stale.old matches the delete mask and must vanish; keep.txt does not and must stay.
            File.WriteAllText(Path.Combine(target, "data", "stale.old"), "old");
            File.WriteAllText(Path.Combine(target, "data", "keep.txt"), "keep");
            Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
            // The script runs in order: delete *.old in data, copy the package files into the
            // target, then start started.exe from there.
            entries["update.xml"] = text("<update><updatescript>"
                + "<action name=\"delete-files\" mask=\"*.old\" subfolder=\"data\"/>"
                + "<action name=\"copy-update\"/>"
                + "<action name=\"start-process\" processname=\"started.exe\"/>"
                + "</updatescript></update>");
            entries["app.txt"] = text("version 2");
            entries["data/new.txt"] = text("new data");
            entries["started.exe"] = startedProgram();

            using (LocalHttpServer server = packageServer(zip(entries)))
            {
                UpdateClient client = new UpdateClient();
                // Download fetches and unpacks into the temp folder; Install must follow on the
                // same client and runs the downloaded script against the target.
                client.Download(url(server, Key), Path.Combine(root, "temp"));
                client.Install(target);
            }

            Assert.Equal("version 2", File.ReadAllText(Path.Combine(target, "app.txt")));
            Assert.Equal("new data", File.ReadAllText(Path.Combine(target, "data", "new.txt")));
            Assert.False(File.Exists(Path.Combine(target, "data", "stale.old")));
            Assert.True(File.Exists(Path.Combine(target, "data", "keep.txt")));
            // The script file itself is not copied into the target.
            Assert.False(File.Exists(Path.Combine(target, "update.xml")));
            // The marker lands in the target, so the program started is the copied one.
            waitFor(Path.Combine(target, "started.exe.ran"));
        }

        [Fact]
        public void StartProcessRunsTheProgramInItsOwnFolder()
        {
            string target = Path.Combine(root, "target");
            Directory.CreateDirectory(target);
            CompilerParameters options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(target, "cwd.exe") };
            // The program writes cwd.ran by a relative path, so the file only appears in target if
            // the process starts with target as its working directory.
            Assert.False(new CSharpCodeProvider().CompileAssemblyFromSource(options,
                "class Cwd { static void Main() { System.IO.File.WriteAllText(\"cwd.ran\", \"\"); } }").Errors.HasErrors);

            new StartProcess("cwd.exe") { TargetFolder = target }.Execute();

            waitFor(Path.Combine(target, "cwd.ran"));
        }

        [Fact]
        public void StopProcessStopsOnlyTheProcessOfItsName()
        {
            // Mono names a process after its binary, so a copy of sleep stands for the running app.
            string name = "bm5stop" + Guid.NewGuid().ToString("N").Substring(0, 8);
            File.Copy("/bin/sleep", Path.Combine(root, name));
            Process running = Process.Start(Path.Combine(root, name), "60");
            try
            {
                // A name with another extension must not match, shown by the process still running
                // after one second; the .exe name does match and stops it within five seconds.
                new StopProcess(name + ".OddsTV2").Execute();
                Assert.False(running.WaitForExit(1000));

                new StopProcess(name + ".exe").Execute();
                Assert.True(running.WaitForExit(5000));
            }
            finally
            {
                // Kills the copy if an assertion failed before it stopped, so no sleep process
                // outlives the test.
                if (!running.HasExited)
                {
                    running.Kill();
                }
            }
        }

        [Fact]
        public void APackageEntryOutsideItsFolderIsRefused()
        {
            Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
            entries["update.xml"] = text("<update><updatescript><action name=\"copy-update\"/></updatescript></update>");
            // An entry path climbing above the extraction folder.
            entries["../escaped.txt"] = text("outside");
            string temp = Path.Combine(root, "temp");

            UpdateClient client = new UpdateClient();
            using (LocalHttpServer server = packageServer(zip(entries)))
            {
                // Download does not throw here; the refusal shows in the client's state.
                client.Download(url(server, Key), temp);
            }

            Assert.Equal(UpdateClientState.Error, client.State);
            Assert.False(File.Exists(Path.Combine(temp, "escaped.txt")));
        }

        [Fact]
        public void AMissingPackageEndsInUpdateClientException()
        {
            UpdateClient client = new UpdateClient();
            using (LocalHttpServer server = packageServer(new byte[0]))
            {
                // The server answers 404 for this key, and Download throws an
                // UpdateClientException carrying the Error state.
                UpdateClientException e = Assert.Throws<UpdateClientException>(() => client.Download(url(server, "missing"), Path.Combine(root, "temp")));
                Assert.Equal(UpdateClientState.Error, e.State);
            }
        }

        /// <summary>
        /// Cases: no folder gives NotInstalled; folder and version assembly but no server entry
        /// gives Obsolete; folder without the version assembly gives Broken; installed version
        /// below the server's gives UpdateAvailable, equal gives UpToDate.
        /// </summary>
        [Theory]
        [InlineData(false, false, true, 0, LauncherApplicationState.NotInstalled)]
        [InlineData(true, true, false, 0, LauncherApplicationState.Obsolete)]
        [InlineData(true, false, true, 0, LauncherApplicationState.Broken)]
        [InlineData(true, true, true, 1, LauncherApplicationState.UpdateAvailable)]
        [InlineData(true, true, true, 0, LauncherApplicationState.UpToDate)]
        public void InitGivesTheStateOfTheInstalledFolder(bool folder, bool versionAssembly, bool onServer, int newerRevision, LauncherApplicationState expected)
        {
            string assembly = typeof(LauncherApplication).Assembly.Location;
            FileVersionInfo installed = FileVersionInfo.GetVersionInfo(assembly);
            UpdateApplication serverApp = new UpdateApplication();
            serverApp.ApplicationKey = Key;
            serverApp.VersionAssembly = "App.exe";
            serverApp.Version = new UpdateVersion(installed.FileMajorPart, installed.FileMinorPart, installed.FileBuildPart, installed.FilePrivatePart + newerRevision);
            string appFolder = Path.Combine(root, Key);
            if (folder)
            {
                Directory.CreateDirectory(appFolder);
            }
            if (versionAssembly)
            {
                // The launcher assembly itself serves as App.exe, so its file version is the
                // installed one.
                File.Copy(assembly, Path.Combine(appFolder, "App.exe"));
            }

            LauncherApplication app = LauncherApplication.CreateFromUpdateApplication(serverApp);
            // Passing null gives an app with no matching application on the server.
            app.Init(root, onServer ? serverApp : null);

            Assert.Equal(expected, app.State);
        }

        [Fact]
        public void AnInstalledAppStartsFromItsVersionAssembly()
        {
            Directory.CreateDirectory(Path.Combine(root, Key));
            File.WriteAllBytes(Path.Combine(root, Key, "App.exe"), startedProgram());
            UpdateApplication serverApp = new UpdateApplication();
            serverApp.ApplicationKey = Key;
            serverApp.VersionAssembly = "App.exe";
            LauncherApplication app = LauncherApplication.CreateFromUpdateApplication(serverApp);
            app.Init(root, serverApp);

            // The marker file next to App.exe shows Start ran the version assembly in the app
            // folder.
            app.Start("-bm5server 127.0.0.1");

            waitFor(Path.Combine(root, Key, "App.exe.ran"));
        }

        [Theory]
        [InlineData("1.2.3.4", "1.2.3.4", 0)]
        [InlineData("1.2.3.10", "1.2.3.9", 1)]
        [InlineData("1.9.9.9", "2.0.0.0", -1)]
        [InlineData("1.2", "0.0.0.0", -1)]
        public void UpdateVersionsCompareByTheirNumberedParts(string a, string b, int expected)
        {
            Assert.Equal(expected, Math.Sign(new UpdateVersion(a).CompareTo(new UpdateVersion(b))));
            // zero parts are set parts; only -1 marks an unset one
            Assert.True(new UpdateVersion(b).IsValid);
        }
    }
}
