/*
 * A Windows Forms base window that owns a BaseApp of type T and runs its commands on a
 * BackgroundWorker. A command flows from ExecuteAppCommand through StartBackgroundWorker to
 * DoWork, which starts the elapsed-time timer on the UI thread and calls app.ExecuteCommand with
 * this form as progress consumer. The app reports back through NotifyAppProgress, which, while the
 * worker is busy, marshals via ReportProgress to the UI thread and on to OnAppProgressed. On
 * completion the timer stops and OnWorkDone shows any exception captured during the work. Child
 * forms receive the same app instance through their constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using homegrown.text;
using homegrown.command;
using homegrown.util;

namespace homegrown.app
{
    public abstract partial class BaseAppForm<T> : Form, IProgressConsumer where T : BaseApp
    {
        private T app;
        /// <summary>
        /// Minimum milliseconds between two OnWorkTakesTime calls.
        /// </summary>
        private int reportWorkTimeInterval = 1000;
        private DateTime lastWorkStart;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first timer tick after the first start reports at
        /// once; it is not reset between runs.
        /// </summary>
        private DateTime lastWorkTimeReport;
        public BackgroundWorker Worker { get { return backgroundWorker; } }
        /// <summary>
        /// Created lazily through T's public parameterless constructor the first time it is read.
        /// </summary>
        public T App 
        { 
            get 
            { 
                if (this.app == null) 
                {
                    this.app = Activator.CreateInstance<T>();
                    this.app.Started += new EventHandler(app_Started);
                    AttachApp();
                    OnAppCreated();
                }
                return this.app; 
            }
        }

        public BaseAppForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// CreateChildForm calls this constructor, passing the parent's app first.
        /// </summary>
        public BaseAppForm(T app) : this()
        {
            this.app = app;
        }
        protected virtual void InitializeChildForm(BaseAppForm<T> childForm)
        {
            childForm.app = this.App;
        }
        protected void DetachApp()
        {
        }
        protected void AttachApp()
        {
        }
        /// <summary>
        /// Blocks until the dialog closes, then returns it so the caller can read its state.
        /// </summary>
        public TDialog ShowDialog<TDialog>(params object[] constructorArguments) where TDialog : BaseAppForm<T>
        {
            TDialog form = CreateChildForm<TDialog>(constructorArguments);
            DetachApp();
            form.ShowDialog(this);
            AttachApp();
            return form;
        }
        /// <summary>
        /// Prepends App to the arguments, so TDialog needs a public constructor taking (T, then the
        /// given arguments in order); otherwise Activator throws.
        /// </summary>
        public TDialog CreateChildForm<TDialog>(params object[] constructorArguments) where TDialog : BaseAppForm<T>
        {
            List<object> cargs = new List<object>();
            cargs.Add(this.App);
            cargs.AddRange(constructorArguments);
            TDialog form = (TDialog)Activator.CreateInstance(typeof(TDialog), cargs.ToArray());
            return form;
        }
        public void ShowChildForm(BaseAppForm<T> childForm)
        {
            DetachApp();
            childForm.Show(this);
            AttachApp();
        }

        private void app_Started(object sender, EventArgs e)
        {
            OnAppStarted();
        }
        public void StartApp()
        {
        }
        protected virtual void OnAppCreated()
        {
        }
        protected virtual void OnAppStarted()
        {
        }
        protected virtual void OnAppProgressed(ProgressEventArgs e)
        {
        }
        /// <summary>
        /// Pumps the message loop until the worker finishes, so the call returns only after the
        /// command ends while the window keeps repainting and processing progress. If the worker
        /// was already busy, it waits for that earlier work instead.
        /// </summary>
        public void ExecuteAppCommand(Command cmd, bool async)
        {
            cmd.Progressed += new CommandEventHandler(cmd_Progressed);
            this.StartBackgroundWorker(cmd, "Executing");
            while (this.IsBusy())
            {
                Application.DoEvents();
            }
        }
        protected void StartBackgroundWorker(object argument)
        {
            StartBackgroundWorker(argument, argument.ToString());
        }
        protected virtual void StartBackgroundWorker(object argument, string message)
        {
            if (backgroundWorker.IsBusy)
            {
                MessageBox.Show(this, "Please wait ... your last command is still executed", "Patience", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The start is shown before the worker runs: a worker that finishes at once would
            // leave no running operation to report it through.
            OnWorkerStart(message);
            backgroundWorker.RunWorkerAsync(argument);
        }
        protected virtual void OnWorkerStart(string message)
        {
            NotifyAppProgress(new ProgressEventArgs(-1, message));
        }
        /// <summary>
        /// Runs on the worker thread and handles only Command arguments; anything else leaves
        /// Result null. Exceptions are stored in Result instead of being thrown, so OnWorkDone
        /// finds them there rather than in e.Error.
        /// </summary>
        protected virtual void OnDoWork(DoWorkEventArgs e)
        {
            if (e.Argument is Command)
            {
                Command cmd = (Command)e.Argument;
                try
                {
                    T app = this.App;
                    app.ExecuteCommand((Command)e.Argument, this);
                    e.Result = cmd;
                }
                catch (Exception ex)
                {
                    e.Result = ex;
                }
            }
        }
        /// <summary>
        /// Rounds the float progress to an int percentage. Any exception from ReportProgress, such
        /// as when the worker ends between the check and the call, is swallowed so a progress
        /// report never aborts the command.
        /// </summary>
        protected virtual void ReportAppProgress(ProgressEventArgs e)
        {
            if (backgroundWorker.IsBusy)
            {
                try
                {
                    backgroundWorker.ReportProgress(Convert.ToInt32(e.Progress), e);
                }
                catch { }
            }
            else
            {
                OnAppProgressed(e);
            }
        }
        protected bool IsBusy()
        {
            return backgroundWorker.IsBusy;
        }
        /// <summary>
        /// Uses no owner once the form is disposed, so the box isn't tied to a dead window.
        /// </summary>
        public virtual DialogResult AskQuestion(string question)
        {
            return MessageBox.Show(this.IsDisposed ? null : this, question, "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
        public virtual void ShowError(string message)
        {
            MessageBox.Show(this.IsDisposed ? null : this, message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        public virtual void ShowWarning(string message)
        {
            MessageBox.Show(this.IsDisposed ? null : this, message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        public virtual void ShowMessage(string message)
        {
            MessageBox.Show(this.IsDisposed ? null : this, message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        /// <summary>
        /// Builds, for example, "An error occured while trying to save:\r\n&lt;message&gt;".
        /// Logging needs Logger.DefaultLogger, which BaseApp.Start creates.
        /// </summary>
        protected virtual void HandleException(string whileTryingTo, Exception ex, bool log, bool show)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("An error occured");
            if (!StringUtil.IsEmpty(whileTryingTo))
            {
                sb.Append(" while trying to ");
                sb.Append(whileTryingTo);
            }
            sb.Append(":\r\n");
            sb.Append(ex.Message);
            if (log) Logger.DefaultLogger.Log(sb.ToString(), ex);
            if (show) ShowError(sb.ToString());
        }
        /// <summary>
        /// These overloads default log to true and show to true.
        /// </summary>
        protected void HandleException(string whileTryingTo, Exception ex, bool show)
        {
            HandleException(whileTryingTo, ex, true, show);
        }
        protected void HandleException(string whileTryingTo, Exception ex)
        {
            HandleException(whileTryingTo, ex, true);
        }
        protected void HandleException(Exception ex, bool log, bool show)
        {
            HandleException(null, ex, log, show);
        }
        protected void HandleException(Exception ex, bool show)
        {
            HandleException(ex, true, show);
        }
        protected void HandleException(Exception ex)
        {
            HandleException(ex, true);
        }
        protected virtual void OnWorkDone(RunWorkerCompletedEventArgs e)
        {
            if (e.Result is Exception)
            {
                HandleException((Exception)e.Result);
            }
        }
        /// <summary>
        /// Stops the timer before OnWorkDone, so no elapsed-time report follows completion.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressTimer.Stop();
            OnWorkDone(e);
        }
        /// <summary>
        /// The Windows Forms timer must be started on the UI thread, hence Invoke, which waits
        /// until it has run.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            lastWorkStart = DateTime.Now;
            this.Invoke(new MethodInvoker(progressTimer.Start));
            OnDoWork(e);
        }
        private void cmd_Progressed(object sender, CommandEventArgs e)
        {
            ReportAppProgress(new ProgressEventArgs(e.Command));
        }
        /// <summary>
        /// Every shown ReportProgress call passes a ProgressEventArgs as UserState.
        /// </summary>
        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ShowAppProgress((ProgressEventArgs)e.UserState);
        }
        protected virtual void OnWorkTakesTime(TimeSpan time)
        {
        }
        protected virtual void OnParametersReceived(AppParameterList parameters)
        {
        }
        /// <summary>
        /// Passes only the entries after the first to the parser.
        /// </summary>
        internal void ParseParameters(string[] parameters)
        {
            StringList sl = new StringList(parameters);
            AppParameterList plist = new AppParameterList();
            plist.Parse(new StringList(sl.ToStringArray(1, sl.Count - 1)));
            OnParametersReceived(plist);
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel)
            {
                DetachApp();
            }
        }
        /// <summary>
        /// Called on each timer tick, which defaults to every 100 ms, but reports elapsed work time
        /// only once a full interval has passed since the last report.
        /// </summary>
        private void progressTimer_Tick(object sender, EventArgs e)
        {
            Int64 ms = Convert.ToInt64((DateTime.Now - lastWorkTimeReport).TotalMilliseconds);
            if (ms >= reportWorkTimeInterval)
            {
                lastWorkTimeReport = DateTime.Now;
                OnWorkTakesTime(DateTime.Now - lastWorkStart);
            }

        }

        /// <summary>
        /// The consumer entry point BaseApp calls during a command. While the worker is busy it
        /// marshals through ReportProgress with percentage 0; otherwise it shows the progress
        /// directly on the calling thread.
        /// </summary>
        public virtual void NotifyAppProgress(ProgressEventArgs e)
        {
            if (this.Worker.IsBusy)
            {
                this.Worker.ReportProgress(0, e);
            }
            else
            {
                ShowAppProgress(e);
            }
        }

        public virtual void ShowAppProgress(ProgressEventArgs e)
        {
            OnAppProgressed(e);
        }
    }
}
