/*
 * Runs the launcher's MainForm through its modes, Starting, Settings and AppSelection, checking
 * labels, stored config, command-line switches, the tray menu, the check timer, language saving
 * and progress display. OnUiThread queues each scenario onto one shared STA thread that owns a
 * WindowsFormsSynchronizationContext, with XDG_CONFIG_HOME pointed at a temporary folder so the
 * profile and config land there. Window wraps a form: a 50 ms timer closes every other open form
 * and records its text. Until pumps messages until a condition holds or 30 s pass. Finish and
 * LogOn call the form's private OnWorkDone to end worker steps that no server completes. Private
 * members are reached by reflection through FindField and the Any flags.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using homegrown.app;
using homegrown.data;
using homegrown.globalization;
using sylevo.bookmaker5.BM5Launcher;
using sylevo.bookmaker5.client;
using sylevo.bookmaker5.data;
using sylevo.bookmaker5.standin;
using Xunit;

namespace BM5Launcher.Tests
{
    /// <summary>
    /// The launcher's main window under Xvfb. Each test runs the window on its own thread with the
    /// profile folder under a temporary XDG_CONFIG_HOME; message boxes are answered and recorded.
    /// </summary>
    public class LauncherWindowTests
    {
        /// <summary>
        /// Instance members of any visibility; FindField adds DeclaredOnly and walks the base types
        /// itself, since private fields of a base class are not returned from a derived type.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        private sealed class Window
        {
            /// <summary>
            /// Built when the Window is, on the constructing thread; every test constructs it
            /// inside OnUiThread.
            /// </summary>
            public readonly MainForm Form = new MainForm();
            /// <summary>
            /// Text of every dialog the closer timer shut, in the order they were closed.
            /// </summary>
            public readonly List<string> Dialogs = new List<string>();

            public Window(params string[] args)
            {
                // Switches go through the base form's private ParseParameters with an exe name
                // prepended, as a process's command line would look; with no switches it is not
                // called.
                if (args.Length > 0)
                {
                    typeof(BaseAppForm<BM5LauncherApp>).GetMethod("ParseParameters", Any)
                        .Invoke(Form, new object[] { new[] { "BM5Launcher.exe" }.Concat(args).ToArray() });
                }
                // A WinForms timer ticks on the UI thread while Until pumps messages, so message
                // boxes opened during a step are answered within about 50 ms.
                System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 };
                closer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !(f is MainForm)).ToList())
                    {
                        // Forms with a msgbox_text field are recorded by it, others by their
                        // caption.
                        FieldInfo text = f.GetType().GetField("msgbox_text", Any);
                        Dialogs.Add(text != null ? (string)text.GetValue(f) : f.Text);
                        f.Close();
                    }
                };
                closer.Start();
                // The timer is disposed with the form so it stops ticking into later tests on the
                // shared thread.
                Form.Disposed += (s, e) => closer.Dispose();
            }

            public BM5LauncherApp App { get { return Form.App; } }
            /// <summary>
            /// The private mode field, a LauncherMode value, read as its name, such as Settings.
            /// </summary>
            public string Mode { get { return Field(Form, "mode").ToString(); } }
            public T Control<T>(string name) { return (T)Field(Form, name); }

            /// <summary>
            /// Checks done, pumping messages and sleeping 10 ms between checks, and fails after 30
            /// s naming the mode the window was stuck in.
            /// </summary>
            public void Until(Func<bool> done)
            {
                DateTime end = DateTime.Now.AddSeconds(30);
                while (!done())
                {
                    Assert.True(DateTime.Now < end, "window stayed in " + Mode);
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }

            /// <summary>Shows the window and waits for the start to fail on the missing dongle.</summary>
            public void ShowUntilSettings()
            {
                Form.Show();
                Until(() => Mode == "Settings");
            }

            /// <summary>A worker step of the window finishes with the given result.</summary>
            public void Finish(string step)
            {
                // Parses the step name into the private nested LauncherMode enum and hands it to
                // OnWorkDone as the worker's result, with no error and not cancelled.
                object result = Enum.Parse(typeof(MainForm).GetNestedType("LauncherMode", BindingFlags.NonPublic), step);
                typeof(MainForm).GetMethod("OnWorkDone", Any).Invoke(Form, new object[] { new RunWorkerCompletedEventArgs(result, null, false) });
            }

            /// <summary>Hands the client a session (as a logon would) and finishes the logon step.</summary>
            public void LogOn()
            {
                // Two languages, en then de, with the user set to en;
                // ANewLanguageSavedInSettingsIsSentToTheServer picks index 1, de.
                Lang en = new Lang { ID = 1, ShortSign = "en", Name = "English" };
                ObjectList languages = new ObjectList(typeof(Lang));
                languages.Add(en);
                languages.Add(new Lang { ID = 2, ShortSign = "de", Name = "Deutsch" });
                SetField(App, "languages", languages);
                SetField(App, "sessionId", "session-1");
                SetField(App, "sessionKey", "session-key");
                typeof(BM5Client).GetProperty("User", Any).SetValue(App, new User { LogonName = "tester", Lang = en });
                Finish("Logon");
            }

            public void Close()
            {
                // Close on a disposed form would throw, so it is called only while the form lives;
                // Until then pumps until it is disposed.
                if (!Form.IsDisposed) Form.Close();
                Until(() => Form.IsDisposed);
            }
        }

        private static object Field(object o, string name)
        {
            return FindField(o, name).GetValue(o);
        }

        private static void SetField(object o, string name, object value)
        {
            FindField(o, name).SetValue(o, value);
        }

        private static FieldInfo FindField(object o, string name)
        {
            // Walks from the object's own type up to object, so a field declared on a base class
            // is found.
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Any | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            // Thrown when no type in the chain declares the field, naming the object's own type.
            throw new MissingFieldException(o.GetType().Name, name);
        }

        // Mono's WinForms posts worker completions to the thread that first made a
        // WindowsFormsSynchronizationContext, so every window of these tests lives on one thread.
        private static readonly BlockingCollection<Action> uiWork = new BlockingCollection<Action>();
        /// <summary>
        /// Static, so the thread starts once when the class is first used and serves every test of
        /// the class in turn.
        /// </summary>
        private static readonly Thread uiThread = startUiThread();

        private static Thread startUiThread()
        {
            Thread ui = new Thread(() =>
            {
                // The context is set before the first work item, so every form built here has its
                // worker completions posted back to this thread.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                // Runs queued scenarios one at a time; being a background thread, it does not keep
                // the process alive.
                foreach (Action work in uiWork.GetConsumingEnumerable()) work();
            });
            ui.IsBackground = true;
            // WinForms expects the thread that owns its windows to be STA.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            return ui;
        }

        private static void OnUiThread(Action<string> scenario)
        {
            // Each scenario gets its own temporary config root; the profile path handed to it is a
            // fixed subfolder of that root.
            string profileRoot = Path.Combine(Path.GetTempPath(), "bm5window-" + Guid.NewGuid().ToString("N"));
            string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Set on the test thread before queuing and restored only after done is signalled, so
            // the form sees the temporary root throughout.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", profileRoot);
            // Holds the scenario's exception from the UI thread so it can be rethrown on the test
            // thread after cleanup.
            Exception failure = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            uiWork.Add(() =>
            {
                try { scenario(Path.Combine(profileRoot, "sylevo", "bookmaker6")); }
                catch (Exception e) { failure = e; }
                finally
                {
                    // a window a failed test left open finishes its step before it goes
                    foreach (MainForm left in Application.OpenForms.OfType<MainForm>().ToList())
                    {
                        // Waits up to 30 s for a busy worker, pumping messages so its completion
                        // can run, before disposing the form.
                        for (DateTime end = DateTime.Now.AddSeconds(30); left.Worker.IsBusy && DateTime.Now < end; Thread.Sleep(10)) Application.DoEvents();
                        left.Dispose();
                    }
                    done.Set();
                }
            });
            // A hung scenario fails the test after 90 s; the UI thread stays blocked, so later
            // tests queue behind it.
            Assert.True(done.Wait(TimeSpan.FromSeconds(90)), "the window hangs");
            // Resets the static translator language so it does not carry into the next test.
            Translator.CurrentLanguage = null;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            try { Directory.Delete(profileRoot, true); } catch (IOException) { }
            // Rethrows with the original stack trace, after the environment variable and the
            // folder have been restored.
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }

        [Fact]
        public void StartShowsTheMissingDongleAndOpensSettingsLabelledFromTheLang()
        {
            OnUiThread(profile =>
            {
                // as in a fresh process, no translations are registered before the window
                ((System.Collections.Hashtable)Field(Translator.Instance, "assemblies")).Clear();
                Window w = new Window();
                w.Form.Show();
                // Right after Show the form is in Starting with its status text, before the start
                // fails.
                Assert.Equal("Starting", w.Mode);
                Assert.Equal("Starting...", w.Control<Label>("statusLabel").Text);

                w.Until(() => w.Mode == "Settings");

                // The only dialog is the dongle error; the captions that follow show the window
                // registered its own translations after the table was cleared.
                Assert.Equal(new[] { "An error occured:\r\nNo valid dongle was found." }, w.Dialogs);
                Assert.True(w.Control<TabControl>("settingsTabControl").Visible);
                Assert.Equal("Server", w.Control<TabPage>("serverSettingsTabPage").Text);
                Assert.Equal("Host:", w.Control<Label>("serverHostLabel").Text);
                Assert.Equal("Save", w.Control<Button>("okButton").Text);
                Assert.Equal("Cancel", w.Control<Button>("cancelButton").Text);
                w.Close();
            });
        }

        [Fact]
        public void SettingsSaveStoresServerAndCheckBoxesOnTheAppThenTheFailedAuthenticationReturnsToSettings()
        {
            OnUiThread(profile =>
            {
                Window w = new Window();
                w.ShowUntilSettings();
                w.Control<RadioButton>("EnterServerRadioButton").Checked = true;
                w.Control<TextBox>("serverHostTextBox").Text = "127.0.0.1:9";
                w.Control<TextBox>("serverServerTextBox").Text = "bm5";
                w.Control<CheckBox>("autoLogonSettingCheckBox").Checked = true;

                w.Control<Button>("okButton").PerformClick();

                Assert.Equal("127.0.0.1:9/bm5", w.App.Server);
                Assert.True(w.App.AutoLogon);
                // StoreLastLogonName comes out true as well, though the test never ticks its box.
                Assert.True(w.App.StoreLastLogonName);
                // Saving starts again against port 9, which fails; the second dialog must be the
                // authentication error with the window back in Settings.
                w.Until(() => w.Dialogs.Count == 2 && w.Mode == "Settings");
                Assert.Equal("An error occured:\r\nAuthentication with the server failed.", w.Dialogs.Last());
                w.Close();
            });
        }

        [Fact]
        public void ClosingWritesTheConfigAndTheNextStartReadsItBack()
        {
            OnUiThread(profile =>
            {
                Window first = new Window();
                first.ShowUntilSettings();
                first.App.Server = "127.0.0.1:9/bm5";
                first.App.StoreLastLogonName = true;
                first.App.LastLogonName = "tester";
                // Closing the form writes the config under the temporary profile, read back by the
                // next window.
                first.Close();
                Assert.Contains("<server>127.0.0.1:9/bm5</server>", File.ReadAllText(Path.Combine(profile, "conf", "BM5LauncherApp.config")));

                Window second = new Window();
                second.ShowUntilSettings();
                Assert.Equal("127.0.0.1:9/bm5", second.App.Server);
                Assert.Equal("tester", second.App.LastLogonName);
                // The remember box shows StoreLastLogonName as read back from the config.
                Assert.True(second.Control<CheckBox>("rememberLogonNameSettingsCheckBox").Checked);
                second.Close();
            });
        }

        [Fact]
        public void SilentStartStaysHiddenUntilSettingsAreNeeded()
        {
            OnUiThread(profile =>
            {
                Window w = new Window("-silent");
                List<bool> visible = new List<bool>();
                w.Form.VisibleChanged += (s, e) => visible.Add(w.Form.Visible);

                w.ShowUntilSettings();

                Assert.True(w.App.SilentMode);
                // Visible on Show, hidden for silent mode, then shown again once Settings is
                // needed.
                Assert.Equal(new[] { true, false, true }, visible);
                w.Close();
            });
        }

        [Fact]
        public void AnEmptyArgumentLeavesTheOtherSwitchesRead()
        {
            OnUiThread(profile =>
            {
                // An empty first argument must not keep -silent behind it from being read; the
                // form is never shown, only disposed.
                Window w = new Window("", "-silent");

                Assert.True(w.App.SilentMode);
                w.Form.Dispose();
            });
        }

        [Fact]
        public void AppAskedForWithLThatCannotStartYetStaysQueuedAndTheAppsOpen()
        {
            OnUiThread(profile =>
            {
                // -l queues not-installed; no app list was loaded, so after logon it cannot start,
                // stays in appsToLaunch and the window shows AppSelection.
                Window w = new Window("-l", "not-installed");
                w.ShowUntilSettings();

                w.LogOn();

                Assert.Equal("AppSelection", w.Mode);
                Assert.Equal(new[] { "not-installed" }, ((homegrown.text.StringList)Field(w.Form, "appsToLaunch")).ToStringArray());
                w.Close();
            });
        }

        [Fact]
        public void TraySettingsItemOpensSettingsFromTheApps()
        {
            OnUiThread(profile =>
            {
                Window w = new Window();
                w.ShowUntilSettings();
                w.LogOn();

                ContextMenuStrip tray = w.Control<ContextMenuStrip>("jumpListMenuStrip");
                // Single finds the one item captioned Settings; a missing or doubled item fails
                // the test.
                tray.Items.Cast<ToolStripItem>().Single(i => i.Text == "Settings").PerformClick();

                Assert.Equal("Settings", w.Mode);
                w.Close();
            });
        }

        [Fact]
        public void TheCheckTimerRunsAgainAfterTheAppsWereCheckedFromTheApps()
        {
            OnUiThread(profile =>
            {
                Window w = new Window();
                w.ShowUntilSettings();
                w.LogOn();
                System.Windows.Forms.Timer check = w.Control<System.Windows.Forms.Timer>("checkTimer");
                // what the timer's tick does before it checks the apps
                check.Stop();
                // One app in the list so GettingApps ends in AppSelection, where the stopped timer
                // must be enabled again.
                w.App.Apps.Add(new LauncherApplication { ApplicationKey = "app-one", Name = "App one" });

                w.Finish("GettingApps");

                Assert.Equal("AppSelection", w.Mode);
                Assert.True(check.Enabled);
                w.Close();
            });
        }

        [Fact]
        public void ANewLanguageSavedInSettingsIsSentToTheServer()
        {
            // Counts the requests the local server gets; saving the language must send exactly
            // one.
            int requests = 0;
            using (LocalHttpServer server = new LocalHttpServer(context =>
            {
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                Interlocked.Increment(ref requests);
                // Echoes the request's data element back as the SOAP ClientRequestResult, so the
                // client gets its own request data as the answer.
                string data = Regex.Match(body, "<data>(.*)</data>").Groups[1].Value;
                byte[] answer = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><ClientRequestResponse xmlns=\"http://sylevo.at/\"><ClientRequestResult>" + data + "</ClientRequestResult></ClientRequestResponse></soap:Body></soap:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
            }))
            {
                OnUiThread(profile =>
                {
                    Window w = new Window();
                    w.ShowUntilSettings();
                    w.LogOn();
                    // OnClick is protected on Control, so the settings label is clicked by
                    // reflection to open settings from AppSelection.
                    typeof(Control).GetMethod("OnClick", Any).Invoke(w.Control<Label>("appSettingsLabel"), new object[] { EventArgs.Empty });
                    w.Control<TextBox>("serverHostTextBox").Text = server.Host;
                    w.Control<TextBox>("serverServerTextBox").Text = "bm5";
                    // Index 1 is de in the list LogOn planted.
                    w.Control<ComboBox>("languageComboBox").SelectedIndex = 1;

                    w.Control<Button>("okButton").PerformClick();

                    Assert.Equal(1, requests);
                    Assert.Equal("de", w.App.LastLanguage);
                    // The restart after saving still fails to authenticate and returns to Settings
                    // with a second dialog.
                    w.Until(() => w.Dialogs.Count == 2 && w.Mode == "Settings");
                    w.Close();
                });
            }
        }

        [Fact]
        public void ProgressTheAppReportsReachesStatusLineAndProgressBar()
        {
            OnUiThread(profile =>
            {
                Window w = new Window();

                ((IProgressConsumer)w.Form).NotifyAppProgress(new ProgressEventArgs(40f, "Downloading updates"));

                Assert.Equal("Downloading updates", w.Control<Label>("statusLabel").Text);
                // The bar holds the percentage times ten: 40 gives 400.
                Assert.Equal(400, w.Control<ProgressBar>("progressBar").Value);
                w.Form.Dispose();
            });
        }
    }
}
