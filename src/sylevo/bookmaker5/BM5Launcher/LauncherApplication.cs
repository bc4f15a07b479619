/*
 * Models one application the launcher manages, on top of UpdateApplication.
 * CreateFromUpdateApplication copies the identifying fields from an update record. Init then sorts
 * the local installation into a LauncherApplicationState and, when the version assembly exists,
 * calls Load, which records the assembly path and prepares an icon. Start runs the assembly that
 * Load recorded. IsRunning and StopProcess act on every process named ProcessName, whether or not
 * the launcher started it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using homegrown.component;
using homegrown.util;
using homegrown.threading;
using homegrown.win32;
using homegrown.app.meta;
using sylevo.update;
using sylevo.update.client;
using homegrown.data;
using homegrown.text;
using homegrown.reflection;
using homegrown.property;

namespace sylevo.bookmaker5.BM5Launcher
{
    public class LauncherApplication : UpdateApplication
    {
        private Process appProcess;

        /// <summary>
        /// Copies only ApplicationKey, Name, Type, ProcessName and VersionAssembly; State, AppIcon
        /// and VersionAssemblyPath keep their defaults until Init or Load runs.
        /// </summary>
        public static LauncherApplication CreateFromUpdateApplication(UpdateApplication app)
        {
            LauncherApplication la = new LauncherApplication();
            la.ApplicationKey = app.ApplicationKey;
            la.Name = app.Name;
            la.Type = app.Type;
            la.ProcessName = app.ProcessName;
            la.VersionAssembly = app.VersionAssembly;
            return la;
        }

        /// <summary>
        /// Set only in Load, so Start has no file to run until Load has run, either directly or
        /// through Init.
        /// </summary>
        public String VersionAssemblyPath
        {
            get;
            private set;
        }

        public LauncherApplicationState State
        {
            get;
            set;
        }

        /// <summary>
        /// Redeclared with new to carry the Config attribute; both accessors forward to the base
        /// property, so the base and derived views share one value.
        /// </summary>
        [Config]
        public new string ApplicationKey
        {
            get
            {
                return base.ApplicationKey;
            }
            set
            {
                base.ApplicationKey = value;
            }
        }

        public Image AppIcon
        {
            get;
            set;
        }

        [Config]
        public new string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        public LauncherApplication()
        {
        }



        /// <summary>
        /// Runs the assembly directly rather than through the shell, with the assembly's folder as
        /// the working directory so relative paths in the started program resolve there.
        /// </summary>
        public void Start(string arguments)
        {
            Process p = new Process();
            p.StartInfo.FileName = VersionAssemblyPath;
            p.StartInfo.Arguments = arguments;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.WorkingDirectory = Path.GetDirectoryName(VersionAssemblyPath);
            p.Start();
        }

        private Process[] getProcesses()
        {
            return Process.GetProcessesByName(ProcessName);
        }

        /// <summary>
        /// True when any process named ProcessName exists, including ones that Start did not
        /// launch.
        /// </summary>
        public bool IsRunning()
        {
            return getProcesses().Length > 0;
        }

        /// <summary>
        /// The checks run in order and the first failing one sets State. E.g. rootFolder C:\Apps
        /// and key bm5 give C:\Apps\bm5: a missing folder means NotInstalled, a null app means
        /// Obsolete, and a missing VersionAssembly file means Broken. The null check has to come
        /// before app.VersionAssembly is read.
        /// </summary>
        public void Init(string rootFolder, UpdateApplication app)
        {
            string appFolder = string.Format(@"{0}\{1}", rootFolder, ApplicationKey);
            if (!Directory.Exists(appFolder))
            {
                State = LauncherApplicationState.NotInstalled;
                return;
            }
            if (app == null)
            {
                State = LauncherApplicationState.Obsolete;
                return;
            }
            if (!File.Exists(appFolder + "\\" + app.VersionAssembly))
            {
                State = LauncherApplicationState.Broken;
                return;
            }
            Load(appFolder + "\\" + app.VersionAssembly);
            // Any difference counts, so a local version newer than app.Version is also reported as
            // UpdateAvailable.
            if (Version.CompareTo(app.Version) != 0)
            {
                State = LauncherApplicationState.UpdateAvailable;
                return;
            }
            State = LauncherApplicationState.UpToDate;
        }

        /// <summary>
        /// Sends a close message to a windowed process and allows it 1000 ms to exit before killing
        /// it; a process without a main window is killed at once.
        /// </summary>
        private void killProcess(Process p)
        {
            if (p.MainWindowHandle != IntPtr.Zero)
            {
                Logger.DefaultLogger.Log(string.Format("found main window of {0}, trying to close", p.ProcessName), LoggerLevel.Debug);
                User32.SendMessage(p.MainWindowHandle, (uint)(Message.Close), 0, IntPtr.Zero);
                p.WaitForExit(1000);
                p.Refresh();
                if (!p.HasExited)
                {
                    Logger.DefaultLogger.Log(string.Format("{0} did not stop within 1000 ms. process is being killed", p.ProcessName), LoggerLevel.Debug);
                    p.Kill();
                }
            }
            else
            {
                Logger.DefaultLogger.Log(string.Format("no main window for {0} found. process is being killed", p.ProcessName), LoggerLevel.Debug);
                p.Kill();
            }
        }

        /// <summary>
        /// Calls killProcess for each matching process. An exception ends the loop, leaving later
        /// processes running, and is logged only when a default logger exists.
        /// </summary>
        public void StopProcess()
        {
            try
            {
                Process[] procs = Process.GetProcessesByName(ProcessName);
                foreach (Process p in procs)
                {
                    killProcess(p);
                }
            }
            catch (Exception e)
            {
                if (Logger.DefaultLogger != null)
                    Logger.DefaultLogger.Log(string.Format("Error while searching process {0}", ProcessName), e);
            }
        }

        /// <summary>
        /// base.Load runs outside the try, so its errors reach the caller; any failure while
        /// building the icon is swallowed and does not stop Load.
        /// </summary>
        public override void Load(string fileName)
        {
            base.Load(fileName);
            VersionAssemblyPath = fileName;
            try
            {
                // A LauncherIcon.png beside the assembly takes precedence; otherwise the file's
                // associated icon is drawn, scaled with bicubic interpolation, into a 48×48
                // bitmap.
                string appIconPath = Path.GetDirectoryName(fileName) + "\\LauncherIcon.png";
                if (File.Exists(appIconPath))
                {
                    AppIcon = Image.FromFile(appIconPath);
                }
                else
                {
                    Icon ico = Icon.ExtractAssociatedIcon(fileName);
                    AppIcon = new Bitmap(48, 48);
                    using (Graphics g = Graphics.FromImage(AppIcon))
                    {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.DrawImage(ico.ToBitmap(), new Rectangle(Point.Empty, AppIcon.Size));
                    }
                    ico.Dispose();
                }
            }
            catch
            {
            }
        }
    }
}
