/*
 * Base class for an application with a fixed lifecycle. Start loads the main assembly through the
 * global factory, opens a log file in the profile folder, initialises resources, loads
 * [Config]-marked members from an XML file, then raises Started. Stop saves that configuration and
 * raises Stopped. ExecuteCommand runs a command synchronously, wiring its events to the
 * ReportProgress overloads. It maps the command to the progress consumer that asked for it, so
 * reports reach that consumer. Progress state is shared across all commands, and a report
 * repeating both the last progress and the last message is dropped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Concurrent;
using homegrown.command;
using homegrown.reflection;
using homegrown.text;
using homegrown.app.meta;
using homegrown.xml;
using System.Diagnostics;
using homegrown.util;
using System.IO;
using System.Reflection;
using System.Xml;

namespace homegrown.app
{
    public abstract class BaseApp
    {
        /// <summary>
        /// These last reported values serve both for dropping repeated reports and as fill-ins for
        /// overloads that omit a message or a progress value.
        /// </summary>
        private string previousMessage;
        private float previousProgress;
        private string appTitle;
        private string version;
        private Library mainLibrary;
        private string profileFolder;
        /// <summary>
        /// ExecuteCommand can run on a worker thread (BaseAppForm calls it from its
        /// BackgroundWorker), so the command-to-consumer map is concurrent.
        /// </summary>
        private ConcurrentDictionary<Command, IProgressConsumer> commandCallers = new ConcurrentDictionary<Command, IProgressConsumer>();

        /// <summary>
        /// Reads the main library's file version once and caches it. The version stays empty until
        /// OnLoadLibraries has set the main library.
        /// </summary>
        public string Version 
        { 
            get 
            {
                if (StringUtil.IsEmpty(version) && mainLibrary!=null)
                {
                    var fvi = FileVersionInfo.GetVersionInfo(mainLibrary.FileName);
                    version = fvi.FileVersion;
                }
                return version; 
            } 
        }
        /// <summary>
        /// Marked for config, so it is saved and loaded with the app. Before Start creates the
        /// logger, the getter reports Verbose and the setter does nothing; Start creates the logger
        /// before loading config, so a stored level takes effect.
        /// </summary>
        [Config]
        public LoggerLevel LogLevel
        {
            get 
            {
                if (Logger.DefaultLogger == null)
                    return LoggerLevel.Verbose;
                return Logger.DefaultLogger.Level;
            }
            set
            {
                if (Logger.DefaultLogger != null)
                    Logger.DefaultLogger.Level = value;
            }
        }
        /// <summary>
        /// Built from the application data folder plus AppTitle, with dots turned into subfolders,
        /// so "A.B" becomes "&lt;AppData&gt;\A\B". The folder is created on first use and cached.
        /// AppTitle must therefore be set, or the main library loaded, before the first access.
        /// </summary>
        public string ProfileFolder
        {
            get
            {
                if (StringUtil.IsEmpty(profileFolder))
                {
                    profileFolder =
                        string.Format(@"{0}\{1}",
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        this.AppTitle.Replace(".", @"\"));
                    if (!Directory.Exists(profileFolder)) Directory.CreateDirectory(profileFolder);
                }
                return profileFolder;
            }
        }
        public string TempFolder { get { return GetProfileFolder("temp"); } }
        public string ConfigFolder { get { return GetProfileFolder("conf"); } }
        /// <summary>
        /// Defaults to the main library's file name without extension. Changing it after
        /// ProfileFolder has been computed does not move the cached folder.
        /// </summary>
        public string AppTitle
        {
            get
            {
                if (appTitle == null)
                {
                    if (mainLibrary != null)
                        appTitle = Path.GetFileNameWithoutExtension(mainLibrary.FileName);
                }
                return appTitle;
            }
            set
            {
                appTitle = value;
            }
        }
        public bool AppStarted { get; private set; }

        public event EventHandler Error;

        public event EventHandler Started;

        public event EventHandler Stopped;

        public event ProgressEventHandler Progressed;

        /// <summary>
        /// Gives &lt;profile&gt;\conf\&lt;runtime type name&gt;.config, so each subclass has its
        /// own file.
        /// </summary>
        private string getConfigFileName()
        {
            return string.Format(@"{0}\{1}.config",
                GetProfileFolder("conf"),
                GetType().Name);
        }
        /// <summary>
        /// Sets AppStarted before raising Started, so handlers already see true.
        /// </summary>
        protected virtual void OnStarted()
        {
            AppStarted = true;
            if (Started != null) Started(this, EventArgs.Empty);
        }
        protected virtual void OnStopped()
        {
            if (Stopped != null) Stopped(this, EventArgs.Empty);
        }

        protected string GetProfileFolder(string folderName)
        {
            string folder = ProfileFolder + "\\" + folderName;
            if (!Directory.Exists(folder)) 
                Directory.CreateDirectory(folder);
            return folder;
        }
        /// <summary>
        /// Routes all six command events to progress or error reporting. Each call adds the
        /// handlers again.
        /// </summary>
        protected virtual void OnInitializeCommand(Command command)
        {
            command.Error += new CommandEventHandler(command_Error);
            command.Finished += new CommandEventHandler(command_Finished);
            command.Pending += new CommandEventHandler(command_Pending);
            command.Progressed += new CommandEventHandler(command_Progressed);
            command.Started += new CommandEventHandler(command_Started);
            command.Stopped += new CommandEventHandler(command_Stopped);
        }
        /// <summary>
        /// Falls back to "&lt;command type&gt; stopped" when the command has no message.
        /// </summary>
        void command_Stopped(object sender, CommandEventArgs e)
        {
            ReportProgress(e.Command, StringUtil.IsEmpty(e.Command.Message) ? string.Format("{0} stopped", e.Command.GetType().Name) : e.Command.Message);
        }
        void command_Started(object sender, CommandEventArgs e)
        {
            ReportProgress(e.Command, 0, e.Command.Message);
        }
        void command_Progressed(object sender, CommandEventArgs e)
        {
            ReportProgress(e.Command, e.Command.Progress, e.Command.ProgressMax, e.Command.Message);
        }
        void command_Pending(object sender, CommandEventArgs e)
        {
            // Reports progress -1, the same value BaseAppForm.OnWorkerStart sends when work
            // begins.
            ReportProgress(e.Command, -1, e.Command.Message);
        }
        void command_Finished(object sender, CommandEventArgs e)
        {
            // Goes through the float overload, so a progress of 100 also sends an empty message.
            ReportProgress(e.Command, 100);
        }
        void command_Error(object sender, CommandEventArgs e)
        {
            ReportError(e.Command.Message);
        }
        /// <summary>
        /// Registers the host only for the duration of Execute, which runs on the calling thread.
        /// Commands run without a host still raise events, but their reports find no consumer.
        /// </summary>
        public virtual void ExecuteCommand(Command command, IProgressConsumer host)
        {
            OnInitializeCommand(command);
            if (host != null)
                commandCallers.TryAdd(command, host);
            command.Execute();
            if (commandCallers.ContainsKey(command))
                commandCallers.TryRemove(command, out host);
        }
        public void ExecuteCommand(Command command)
        {
            ExecuteCommand(command, null);
        }
        /// <summary>
        /// The base version only raises Error; the message itself is not passed on.
        /// </summary>
        protected virtual void ReportError(string errorMessage)
        {
            OnError();
        }
        /// <summary>
        /// Sets the main library that Version and AppTitle derive from, so it must run before
        /// either is read.
        /// </summary>
        protected virtual void OnLoadLibraries()
        {
            mainLibrary = Factory.GlobalFactory.LoadAssembly(this.GetType().Assembly);
        }
        protected virtual void OnInitResources()
        {
        }
        /// <summary>
        /// Libraries load first so AppTitle, and with it the log folder, can resolve. The logger
        /// comes next, so the config load can log its own failure.
        /// </summary>
        public void Start()
        {
            OnLoadLibraries();
            Logger.DefaultLogger = new Logger(
                string.Format(@"{0}\{1}.log", GetProfileFolder("log"), GetType().Name),
                LoggerLevel.Verbose);
            OnInitResources();
            OnLoadConfig();
            OnStarted();
        }
        public void Stop()
        {
            OnSaveConfig();
            OnStopped();
        }
        /// <summary>
        /// Skips a report only when both progress and message equal the previous one. For example,
        /// 50/"Copying" twice sends once, while a following 51/"Copying" passes. State is updated
        /// even when host is null.
        /// </summary>
        protected virtual void ReportProgress(IProgressConsumer host, ProgressEventArgs e)
        {
            if (e.Progress == previousProgress && e.Message == previousMessage) return;
            previousMessage = e.Message;
            previousProgress = e.Progress;
            if (host != null)
                host.NotifyAppProgress(e);
        }
        protected void ReportProgress(IProgressConsumer host, float progress, string message)
        {
            ReportProgress(host, new ProgressEventArgs(progress, message));
        }
        protected void ReportProgress(IProgressConsumer host, float progress)
        {
            // Below 100 the previous message is kept; at 100 or more the message is cleared.
            ReportProgress(host, new ProgressEventArgs(progress, progress<100 ? previousMessage : ""));
        }
        protected void ReportProgress(IProgressConsumer host, string message)
        {
            ReportProgress(host, new ProgressEventArgs(previousProgress, message));
        }
        protected void ReportProgress(IProgressConsumer host, int progress, int maxProgress, string message)
        {
            ReportProgress(host, new ProgressEventArgs(progress, maxProgress, message));
        }
        protected void ReportProgress(IProgressConsumer host, int progress, int maxProgress)
        {
            ReportProgress(host, progress, maxProgress, previousMessage);
        }
        /// <summary>
        /// Looks up the consumer registered by ExecuteCommand. An unregistered command never
        /// reaches the core overload, so the previous values stay unchanged.
        /// </summary>
        protected void ReportProgress(Command command, ProgressEventArgs e)
        {
            IProgressConsumer host = null;
            if (commandCallers.TryGetValue(command, out host))
            {
                if (host != null)
                    ReportProgress(host, e);
            }
        }
        protected void ReportProgress(Command command, float progress, string message)
        {
            ReportProgress(command, new ProgressEventArgs(progress, message));
        }
        protected void ReportProgress(Command command, float progress)
        {
            ReportProgress(command, progress, progress < 100 ? previousMessage : "");
        }
        protected void ReportProgress(Command command, string message)
        {
            ReportProgress(command, previousProgress, message);
        }
        protected void ReportProgress(Command command, int progress, int maxProgress, string message)
        {
            ReportProgress(command, new ProgressEventArgs(progress, maxProgress, message));
        }
        protected void ReportProgress(Command command, int progress, int maxProgress)
        {
            ReportProgress(command, progress, maxProgress, previousMessage);
        }
        protected virtual void OnError()
        {
            if (Error != null) Error(this, EventArgs.Empty);
        }
        /// <summary>
        /// Writes the members marked with ConfigAttribute as UTF-8 XML, overwriting the file, using
        /// the factory's description of the runtime type.
        /// </summary>
        protected virtual void OnSaveConfig()
        {
            Class c = Factory.GlobalFactory.GetClass(this.GetType().FullName);
            using (XmlTextWriter writer = new XmlTextWriter(getConfigFileName(), System.Text.Encoding.UTF8))
            {
                c.Serialize(this, writer, typeof(ConfigAttribute));
            }
        }
        /// <summary>
        /// Any exception, such as one from a file that can't be loaded, is logged and ignored,
        /// leaving the current values in place.
        /// </summary>
        protected virtual void OnLoadConfig()
        {
            try
            {
                Class c = Factory.GlobalFactory.GetClass(this.GetType().FullName);
                Document doc = Document.LoadFile(getConfigFileName());
                c.FillObject(doc.Root, this);
            }
            catch (Exception ex)
            {
                Logger.DefaultLogger.Log("LoadConfig", ex);
            }
        }
    }
}
