#define WIN7

using sylevo.bookmaker5.client;
using sylevo.bookmaker5.data;
using homegrown.app;
using homegrown.data;
using homegrown.data.http;
using homegrown.globalization;
using homegrown.text;
using homegrown.util;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Taskbar;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using sylevo.bookmaker5.BM5Launcher.Properties;

namespace sylevo.bookmaker5.BM5Launcher
{
    public partial class MainForm : BaseBM5LauncherMainForm
    {
        private enum LauncherMode
        {
            None = 0,
            Starting,
            GettingServers,
            Authenticating,
            GettingApps,
            CheckingForUpdates,
            DownloadingUpdates,
            InstallingUpdates,
            Settings,
            LogonStart,
            Logon,
            AppSelection,
            AppLaunch,
        }

        LauncherMode mode;
        LauncherMode previousMode;
        bool silent = false;
        bool shown = false;
        StringList appsToLaunch = new StringList(true);
        bool settingsRequested = false;
        JumpList jumpList;

        public MainForm()
        {
            InitializeComponent();
            Translator.RegisterType(GetType());
        }

        private void setupJumpList()
        {
            if (TaskbarManager.IsPlatformSupported)
            {
                jumpList = JumpList.CreateJumpList();
                JumpListCustomCategory category;
                JumpListLink jl;
                category = new JumpListCustomCategory(Translator.GetValue(typeof(MainForm), "JumpListAppsCategory"));
                foreach (var a in App.Apps)
                {
                    jl = new JumpListLink(
                        this.GetType().Assembly.Location,
                        a.Name);
                    jl.Arguments = "-l " + a.ApplicationKey;
                    jl.IconReference = new Microsoft.WindowsAPICodePack.Shell.IconReference(a.VersionAssemblyPath, 0);
                    category.AddJumpListItems(jl);
                }
                jumpList.AddCustomCategories(category);
                jl = new JumpListLink(
                    this.GetType().Assembly.Location,
                    Translator.GetValue(typeof(MainForm), "JumpListSettingsShortcut"));
                jl.Arguments = "-s";
                jumpList.AddUserTasks(jl);
                jumpList.Refresh();
            }

            notifyIcon.Visible = false;
            jumpListMenuStrip.Items.Clear();
            var si = new ToolStripMenuItem();
            si.Text = Translator.GetValue(typeof(MainForm), "JumpListSettingsShortcut");
            si.Click += settingsMenuItem_Click;
            foreach (var a in App.Apps)
            {
                var mi = new ToolStripMenuItem();
                mi.Text = a.Name;
                mi.Tag = a.ApplicationKey;
                mi.Image = a.AppIcon;
                mi.Click += mi_Click;
                jumpListMenuStrip.Items.Add(mi);
            }
            jumpListMenuStrip.Items.Add(si);
        }

        private void settingsMenuItem_Click(object sender, EventArgs e)
        {
            AppParameterList pl = new AppParameterList();
            pl.Parse(new StringList(new string[] { "-s" }));
            OnParametersReceived(pl);
        }

        private void mi_Click(object sender, EventArgs e)
        {
            App.LaunchApp((string)((ToolStripItem)sender).Tag);
        }

        private void setVisibility()
        {
            progressBar.Visible = mode != LauncherMode.Settings &&
                mode != LauncherMode.LogonStart &&
                mode != LauncherMode.AppSelection;

#if WIN7
            if (TaskbarManager.IsPlatformSupported && shown)
            {
                TaskbarManager.Instance.SetProgressState(progressBar.Visible ? TaskbarProgressBarState.Indeterminate : TaskbarProgressBarState.NoProgress);
            }
#endif

            buttonPanel.Visible = !progressBar.Visible;
            logonPanel.Visible = mode == LauncherMode.LogonStart;
            appsPanel.Visible = mode == LauncherMode.AppSelection;
            settingsTabControl.Visible = mode == LauncherMode.Settings;
            logoPictureBox.Visible = !logonPanel.Visible && !appsPanel.Visible && !settingsTabControl.Visible;

            okButton.Visible = mode != LauncherMode.AppSelection;
            cancelButton.Visible = mode == LauncherMode.Settings;
            if (settingsTabControl.TabPages.Contains(miscSettingsTabPage) && !App.GotSession)
            {
                settingsTabControl.TabPages.Remove(miscSettingsTabPage);
            }
            else if (!settingsTabControl.TabPages.Contains(miscSettingsTabPage) && App.GotSession)
            {
                settingsTabControl.TabPages.Add(miscSettingsTabPage);
            }
            if (silent && (mode == LauncherMode.Settings || mode == LauncherMode.LogonStart))
            {
                this.Visible = true;
            }
        }

        private void setupApps()
        {
            appGrid.Controls.Clear();

            // calculate grid
            switch (App.Apps.Count)
            {
                case 1:
                    appGrid.ColumnCount = 1;
                    appGrid.RowCount = 1;
                    appGrid.Padding = new Padding(85, 77, 0, 0);
                    break;
                case 2:
                    appGrid.ColumnCount = 2;
                    appGrid.RowCount = 1;
                    appGrid.Padding = new Padding(42, 77, 0, 0);
                    break;
                case 3:
                case 4:
                    appGrid.ColumnCount = 2;
                    appGrid.RowCount = 2;
                    appGrid.Padding = new Padding(42, 38, 0, 0);
                    break;
                case 5:
                case 6:
                    appGrid.ColumnCount = 3;
                    appGrid.RowCount = 2;
                    appGrid.Padding = new Padding(0, 38, 0, 0);
                    break;
                case 7:
                case 8:
                case 9:
                    appGrid.ColumnCount = 3;
                    appGrid.RowCount = 3;
                    appGrid.Padding = new Padding(0, 0, 0, 0);
                    break;
            }
            foreach (RowStyle r in appGrid.RowStyles)
            {
                r.SizeType = SizeType.Percent;
                r.Height = (float)100 / appGrid.RowCount;
            }
            foreach (ColumnStyle c in appGrid.ColumnStyles)
            {
                c.SizeType = SizeType.Percent;
                c.Width = (float)100 / appGrid.ColumnCount;
            }

            for (int i = 0; i < App.Apps.Count; i++)
            {
                appGrid.Controls.Add(createAppButton(App.Apps[i]));
            }

            setupJumpList();
        }

        private Button createAppButton(LauncherApplication app)
        {
            Button b = new Button();
            b.Text = app.Name;
            b.Tag = app;
            b.Size = new System.Drawing.Size(85, 77);
            b.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            b.FlatAppearance.BorderSize = 0;
            b.FlatAppearance.MouseOverBackColor = Color.FromArgb(32, 30, 96, 173);
            b.FlatAppearance.MouseDownBackColor = Color.FromArgb(100, 30, 96, 173);
            if (app.AppIcon != null)
            {
                b.Image = app.AppIcon;
            }
            else
            {
                b.Image = Resources.bm6_48;
            }
            b.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            b.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            b.Click += new EventHandler(b_Click);
            return b;
        }

        private void b_Click(object sender, EventArgs e)
        {
            App.LaunchApp(((LauncherApplication)((Control)sender).Tag).ApplicationKey);
        }

        public override void ShowError(string message)
        {
#if WIN7
            if (TaskbarManager.IsPlatformSupported)
            {
                TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.Error);
            }
#endif

            base.ShowError(message);

#if WIN7
            if (TaskbarManager.IsPlatformSupported)
            {
                TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.NoProgress);
            }
#endif
        }

        private void setupUserSettings()
        {
            languageComboBox.Items.Clear();
            int ix = 0;
            int iy;
            foreach (homegrown.data.Object l in App.Languages)
            {
                iy = languageComboBox.Items.Add(l);
                if (App.BM5User.Lang.ID.ToString().Equals(l.ID.ToString()))
                {
                    ix = iy;
                }
            }
            languageComboBox.SelectedIndex = ix;
        }

        private void setMode(LauncherMode newMode)
        {
            setMode(newMode, false);
        }

        private void setMode(LauncherMode newMode, bool force)
        {
            if (!force && newMode == mode) { return; }

            previousMode = mode;
            mode = newMode;

            setVisibility();

            switch (mode)
            {
                case LauncherMode.Starting:
                    statusLabel.Text = Translator.GetValue(this.GetType(), "StatusStarting");
                    progressBar.Style = ProgressBarStyle.Marquee;
                    break;
                case LauncherMode.GettingServers:
                    statusLabel.Text = Translator.GetValue(this.GetType(), "StatusGettingServers");
                    progressBar.Style = ProgressBarStyle.Marquee;
                    break;
                case LauncherMode.GettingApps:
                    statusLabel.Text = Translator.GetValue(this.GetType(), "StatusGettingApps");
                    progressBar.Style = ProgressBarStyle.Marquee;
                    break;
                case LauncherMode.Authenticating:
                    statusLabel.Text = Translator.GetValue(this.GetType(), "StatusAuthentication");
                    progressBar.Style = ProgressBarStyle.Marquee;
                    break;
                case LauncherMode.AppSelection:
                    statusLabel.Text = Translator.GetValue(this.GetType(), "StatusSelectApp");
                    setupApps();
                    setupUserSettings();

                    // each waiting app is tried once; one that can't start yet stays queued
                    foreach (string key in appsToLaunch.ToStringArray())
                    {
                        App.LaunchApp(key);
                    }

                    checkTimer.Start();
                    break;

                case LauncherMode.LogonStart:
                    statusLabel.Text = Translator.GetValue(this.GetType(), "StatusLogon");
                    okButton.Text = Translator.GetValue(this.GetType(), "LogonOKButton");
                    rememberLogonNameCheckBox.Checked = App.StoreLastLogonName;
                    autoLogonCheckBox.Checked = App.AutoLogon;

                    if (!this.Visible)
                    {
                        this.Visible = true;
                    }

                    userNameTextBox.Text = App.StoreLastLogonName ? App.LastLogonName : string.Empty;
                    passwordTextBox.Text = App.AutoLogon ? App.GetLastPass() : string.Empty;
                    if (App.AutoLogon && !StringUtil.IsEmpty(App.LastPass) && !StringUtil.IsEmpty(App.LastLogonName))
                    {
                        okButton_Click(null, null);
                        return;
                    }
                    else
                    {
                        this.ActiveControl = userNameTextBox;
                        if (userNameTextBox.Text.Length > 0)
                        {
                            passwordTextBox.Focus();
                        }
                        else
                        {
                            userNameTextBox.Focus();
                        }

                    }

                    break;
                case LauncherMode.Logon:
                    statusLabel.Text = Translator.GetValue(this.GetType(), "StatusLogonInProgress");
                    break;
                case LauncherMode.Settings:
                    settingsRequested = false;
                    statusLabel.Text = Translator.GetValue(this.GetType(), "StatusSettings");
                    okButton.Text = Translator.GetValue(this.GetType(), "SettingsSaveButton");
                    cancelButton.Text = Translator.GetValue(this.GetType(), "CancelButton");

                    autostartCheckBox.Checked = App.AutoStart;

                    serverComboBox.Items.Clear();
                    serverComboBox.Items.AddRange(App.Servers.ToStringArray());
                    serverComboBox.SelectedItem = App.Server;
                    if (App.Servers.Count > 0)
                    {
                        selectServerRadioButton.Checked = true;
                    }
                    else
                    {
                        EnterServerRadioButton.Checked = true;
                    }

                    rememberLogonNameSettingsCheckBox.Checked = App.StoreLastLogonName;
                    autoLogonSettingCheckBox.Checked = App.AutoLogon;

                    if (!this.Visible)
                    {
                        this.Visible = true;
                    }
                    break;
                case LauncherMode.InstallingUpdates:
                    statusLabel.Text = Translator.GetValue(this.GetType(), "StatusInstallingUpdates");
                    progressBar.Style = ProgressBarStyle.Continuous;
                    break;
                case LauncherMode.DownloadingUpdates:
                    statusLabel.Text = Translator.GetValue(this.GetType(), "StatusDownloadingUpdates");
                    progressBar.Style = ProgressBarStyle.Continuous;
                    break;
                case LauncherMode.CheckingForUpdates:
                    statusLabel.Text = Translator.GetValue(this.GetType(), "StatusCheckForUpdates");
                    progressBar.Style = ProgressBarStyle.Marquee;
                    break;
            }

            if (mode != LauncherMode.AppSelection)
            {
                checkTimer.Stop();
            }

            if (progressBar.Visible)
            {
                StartBackgroundWorker(mode, statusLabel.Text);
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (mode == LauncherMode.None)
            {
                setMode(LauncherMode.Starting);
            }
            if (silent)
            {
                this.Hide();
            }
            shown = true;
        }

        protected override void OnAppProgressed(ProgressEventArgs e)
        {
            statusLabel.Text = e.Message;
            if (e.Progress < 0)
            {
#if WIN7
                if (TaskbarManager.IsPlatformSupported)
                {
                    TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.Indeterminate);
                }
#endif
                progressBar.Style = ProgressBarStyle.Marquee;
            }
            else
            {
#if WIN7
                if (TaskbarManager.IsPlatformSupported)
                {
                    TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.Normal);
                    TaskbarManager.Instance.SetProgressValue(Convert.ToInt32(e.Progress), 100);
                }
#endif
                progressBar.Style = ProgressBarStyle.Continuous;
                progressBar.Minimum = 0;
                progressBar.Maximum = 1000;
                progressBar.Value = Convert.ToInt32(e.Progress * 10);
            }

            base.OnAppProgressed(e);
        }

        private void checkForUpdates()
        {
        }

        protected override void OnDoWork(System.ComponentModel.DoWorkEventArgs e)
        {
            if (e.Argument is LauncherMode)
            {
                try
                {
                    LauncherMode lm = (LauncherMode)e.Argument;

                    switch (lm)
                    {
                        case LauncherMode.Starting:
                            App.Start();
                            break;
                        case LauncherMode.GettingServers:
                            App.UpdateServerList();
                            break;
                        case LauncherMode.Authenticating:
                            App.CheckSettings();
                            App.Authenticate();
                            break;
                        case LauncherMode.GettingApps:
                            App.UpdateAppList(mode == LauncherMode.GettingApps);
                            break;
                        case LauncherMode.DownloadingUpdates:
                            App.UpdateApps();
                            break;
                    }
                    e.Result = lm;
                }
                catch (Exception ex)
                {
                    e.Result = ex;
                }
            }
            else if (e.Argument is Logon)
            {
                try
                {
                    Logon l = (Logon)e.Argument;
                    App.StoreLastLogonName = rememberLogonNameCheckBox.Checked;
                    App.AutoLogon = autoLogonCheckBox.Checked;
                    App.Logon(l.User, l.Pass);
                    e.Result = LauncherMode.Logon;
                }
                catch (Exception ex)
                {
                    e.Result = ex;
                }
            }
            else
            {
                base.OnDoWork(e);
            }
        }

        private struct Logon
        {
            public string User;
            public string Pass;
        }

        protected override void OnWorkDone(System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (mode == LauncherMode.Starting)
            {
                InitLabels();
            }
            if (e.Result is LauncherMode)
            {
                LauncherMode lm = (LauncherMode)e.Result;
                switch (lm)
                {
                    case LauncherMode.Starting:
                        serverComboBox.Items.AddRange(App.Servers.ToStringArray());
                        serverComboBox.SelectedItem = App.Server;
                        setMode(LauncherMode.GettingServers);
                        break;
                    case LauncherMode.Authenticating:
                        setMode(LauncherMode.GettingApps);
                        break;
                    case LauncherMode.GettingServers:
                        if (App.Servers.Count == 0)
                        {
                            ShowWarning(Translator.GetValue(this.GetType(), "WarningNoServerConfigured"));
                            setMode(LauncherMode.Settings);
                            return;
                        }
                        serverComboBox.Items.AddRange(App.Servers.ToStringArray());
                        serverComboBox.SelectedItem = App.Server;
                        setMode(settingsRequested ? LauncherMode.Settings : LauncherMode.Authenticating);
                        break;
                    case LauncherMode.GettingApps:
                        if (App.Apps.Count == 0)
                        {
                            ShowWarning(Translator.GetValue(this.GetType(), "WarningNoAppsAvailable"));
                            setMode(LauncherMode.Settings);
                            return;
                        }

                        if (App.HasUpdates())
                        {
                            setMode(LauncherMode.DownloadingUpdates);
                            return;
                        }
                        if (App.GotSession)
                        {
                            setMode(LauncherMode.AppSelection, false);
                            setVisibility();
                            statusLabel.Text = Translator.GetValue(this.GetType(), "StatusSelectApp");
                            checkTimer.Start();
                        }
                        else
                        {
                            setMode(LauncherMode.LogonStart, true);
                        }
                        break;
                    case LauncherMode.DownloadingUpdates:
                        setMode(LauncherMode.GettingApps);
                        break;
                    case LauncherMode.Logon:
                        App.AutoLogon = autoLogonCheckBox.Checked;
                        App.StoreLastLogonName = rememberLogonNameCheckBox.Checked;
                        setMode(LauncherMode.AppSelection);
                        break;
                }
                return;
            }
            else if (e.Result is BM5ClientException)
            {
                BM5ClientException bce = (BM5ClientException)e.Result;
                switch (bce.Type)
                {
                    case BM5ClientExceptionType.Logon:
                        HandleException("log on", bce);
                        passwordTextBox.Text = "";
                        userNameTextBox.SelectAll();
                        setMode(LauncherMode.LogonStart);
                        userNameTextBox.Focus();

                        break;
                    case BM5ClientExceptionType.NotAuthenticated:
                        HandleException(bce);
                        setMode(LauncherMode.LogonStart);
                        userNameTextBox.Focus();
                        break;
                    case BM5ClientExceptionType.Network:
                        HandleException(bce, false);
                        if (mode == LauncherMode.AppSelection)
                        {
                            checkTimer.Start();
                            return;
                        }
                        break;
                    case BM5ClientExceptionType.AuthenticationFailed:
                        HandleException(bce);
                        setMode(LauncherMode.Settings);
                        return;
                    case BM5ClientExceptionType.SessionExpired:
                        HandleException(bce);
                        this.Close();
                        return;
                    default:
                        HandleException(bce);
                        setMode(LauncherMode.Settings);
                        return;
                }
            }
            else
            {
                base.OnWorkDone(e);
            }
        }

        protected override void OnAppStarted()
        {
            App.AppLaunched += new BM5AppEventHandler(App_AppLaunched);
            App.Host = this;
            base.OnAppStarted();
        }

        private void App_AppLaunched(object sender, BM5AppEventArgs e)
        {
            appsToLaunch.Remove(e.App.ApplicationKey);
        }

        public void InitLabels()
        {
            okButton.Text = Translator.GetValue(this.GetType(), "OKButton");
            cancelButton.Text = Translator.GetValue(this.GetType(), "CloseButton");
            userNameLabel.Text = Translator.GetValue(this.GetType(), "LogonUserNameLabel");
            passwordLabel.Text = Translator.GetValue(this.GetType(), "LogonPasswordLabel");
            statusLabel.Text = Translator.GetValue(this.GetType(), "StatusStarting");
            selectServerRadioButton.Text = Translator.GetValue(this.GetType(), "SettingsSelectServerOption");
            EnterServerRadioButton.Text = Translator.GetValue(this.GetType(), "SettingsEnterNewServerOption");
            serverHostLabel.Text = Translator.GetValue(this.GetType(), "SettingsHostLabel");
            serverServerLabel.Text = Translator.GetValue(this.GetType(), "SettingsServerLabel");
            serverSettingsTabPage.Text = Translator.GetValue(this.GetType(), "SettingsServerTab");
            miscSettingsTabPage.Text = Translator.GetValue(this.GetType(), "SettingsMiscTab");
            languageLabel.Text = Translator.GetValue(this.GetType(), "SettingsLanguageLabel");
            autostartCheckBox.Text = Translator.GetValue(this.GetType(), "SettingsAutoStartCheckBox");
            rememberLogonNameSettingsCheckBox.Text = rememberLogonNameCheckBox.Text = Translator.GetValue(this.GetType(), "SettingsRememberLogonCheckBox");
            autoLogonSettingCheckBox.Text = autoLogonCheckBox.Text = Translator.GetValue(this.GetType(), "SettingsAutoLogonCheckBox");
        }

        protected override void OnParametersReceived(AppParameterList parameters)
        {
            if (parameters.Contains("s"))
            {
                settingsRequested = true;
                if (mode == LauncherMode.AppSelection || mode == LauncherMode.LogonStart)
                {
                    setMode(LauncherMode.Settings);
                }
            }
            else if (parameters.Contains("l") && parameters["l"].HasValues)
            {
                if (!App.LaunchApp(parameters["l"].Value))
                {
                    appsToLaunch.Add(parameters["l"].Value);
                }
            }
            App.SilentMode = silent = parameters.Contains("silent");
            base.OnParametersReceived(parameters);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            this.App.Stop();
            this.notifyIcon.Visible = false;
            base.OnClosing(e);
        }

        private void selectServerRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            serverComboBox.Enabled = selectServerRadioButton.Checked;
            serverHostLabel.Enabled = !selectServerRadioButton.Checked;
            serverHostTextBox.Enabled = !selectServerRadioButton.Checked;
            serverServerLabel.Enabled = !selectServerRadioButton.Checked;
            serverServerTextBox.Enabled = !selectServerRadioButton.Checked;
            if (selectServerRadioButton.Checked)
            {
                serverComboBox.Focus();
            }
            else
            {
                serverHostTextBox.Focus();
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (mode == LauncherMode.Settings)
            {
                if (selectServerRadioButton.Checked)
                {
                    App.Server = serverComboBox.Text;
                }
                else
                {
                    App.Server = serverHostTextBox.Text + "/" + serverServerTextBox.Text;
                }

                if (App.AutoStart != autostartCheckBox.Checked)
                {
                    App.AutoStart = autostartCheckBox.Checked;
                }

                App.StoreLastLogonName = rememberLogonNameSettingsCheckBox.Checked;
                App.AutoLogon = autoLogonSettingCheckBox.Checked;


                if (App.GotSession && App.BM5User != null)
                {
                    Lang newLanguage = (Lang)languageComboBox.SelectedItem;
                    if (App.BM5User.Lang == null || (newLanguage != null && !App.BM5User.Lang.ID.ToString().Equals(newLanguage.ID.ToString())))
                    {
                        App.SetUserLanguage(newLanguage.ShortSign);
                        App.BM5User.Lang = (Lang)languageComboBox.SelectedItem;
                        App.LastLanguage = App.BM5User.Lang.ShortSign;
                        if (Translator.CurrentLanguage != App.BM5User.Lang.ShortSign)
                        {
                            Translator.CurrentLanguage = App.BM5User.Lang.ShortSign;
                            InitLabels();
                        }
                    }
                }

                try
                {
                    setMode(LauncherMode.Authenticating);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                    setMode(LauncherMode.Settings);
                }
            }
            else if (mode == LauncherMode.LogonStart)
            {
                Logon l;
                l.User = userNameTextBox.Text;
                l.Pass = passwordTextBox.Text;
                StartBackgroundWorker(l, statusLabel.Text);
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            if (mode == LauncherMode.Settings && previousMode != LauncherMode.Settings)
            {
                setMode(previousMode);
                return;
            }
            Close();
        }

        private void logonSettingsLabel_Click(object sender, EventArgs e)
        {
            setMode(LauncherMode.Settings);
        }

        private void passwordTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                okButton_Click(null, null);
            }
        }

        private void appSettingsLabel_Click(object sender, EventArgs e)
        {
            setMode(LauncherMode.Settings);
        }

        private void checkTimer_Tick(object sender, EventArgs e)
        {
            checkTimer.Stop();
            Logger.DefaultLogger.Log("Checking Apps", LoggerLevel.Debug);
            StartBackgroundWorker(LauncherMode.GettingApps, statusLabel.Text);
        }

        private void autoLogonCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            rememberLogonNameCheckBox.Enabled = !autoLogonCheckBox.Checked;
            if (autoLogonCheckBox.Checked && !rememberLogonNameCheckBox.Checked)
            {
                rememberLogonNameCheckBox.Checked = true;
            }
        }

        private void autoLogonSettingCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            rememberLogonNameSettingsCheckBox.Enabled = !autoLogonSettingCheckBox.Checked;
            if (autoLogonSettingCheckBox.Checked && !rememberLogonNameSettingsCheckBox.Checked)
            {
                rememberLogonNameSettingsCheckBox.Checked = true;
            }
        }
    }
}
