/*
 * Signs a user on to a bookmaker server, asks it for the update applications tied to the dongle,
 * and keeps the local launcher application list in step with that answer. Each app that needs
 * installing or updating is queued. If the server lists a different version under the launcher's
 * own key, the launcher saves its config, installs that update from the temp folder and stops.
 * UpdateApps installs the queued apps into the apps folder, and LaunchApp starts an up-to-date app
 * with the server and session id. A server list is built from servers used before plus those a
 * reachable licence host returns through an authenticated, encrypted request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using Microsoft.Win32;
using sylevo.bookmaker5.command;
using sylevo.bookmaker5.client;
using sylevo.bookmaker5.data;
using sylevo.update;
using sylevo.update.client;
using sylevo.security;
using sylevo.security.client;
using homegrown.win32;
using homegrown.app;
using homegrown.app.meta;
using homegrown.command;
using homegrown.data;
using homegrown.globalization;
using homegrown.net;
using homegrown.reflection;
using homegrown.server;
using homegrown.text;
using homegrown.util;
using homegrown.xml;

namespace sylevo.bookmaker5.BM5Launcher
{
    public class BM5LauncherApp : BM5Client
    {
        public string AppsFolder
        {
            get;
            private set;
        }

        /// <summary>
        /// Receives progress from the server-list lookup, the application check, commands and
        /// update downloads.
        /// </summary>
        public IProgressConsumer Host
        {
            get;
            set;
        }
        /// <summary>
        /// Indexed by application key (IndexOf(key), this[key]); updateAppList adds the apps the
        /// server offers and re-initialises every entry after each check.
        /// </summary>
        [Config]
        public UpdateApplicationList<LauncherApplication> Apps
        {
            get;
            private set;
        }
        [Config]
        public bool SilentMode
        {
            get;
            set;
        }
        [Config]
        public bool StoreLastLogonName
        {
            get;
            set;
        }
        [Config]
        public bool AutoLogon
        {
            get;
            set;
        }
        /// <summary>
        /// Gains each server that accepts a logon (OnAuthenticationSuccess) and seeds Servers at
        /// the start of UpdateServerList.
        /// </summary>
        [Config]
        public StringList UsedServers
        {
            get;
            private set;
        }
        /// <summary>
        /// Not a Config property; UpdateServerList fills it from UsedServers and from the licence
        /// host's answer.
        /// </summary>
        public StringList Servers
        {
            get;
            private set;
        }

        /// <summary>Licence hosts asked for the server list; until set (config), the code's list.</summary>
        [Config]
        public StringList LicenseServerUrls
        {
            get { return licenseServerUrls; }
            set { licenseServerUrls = value; }
        }

        private StringList licenseServerUrls;

        /// <summary>
        /// Encrypts the password after a successful logon and decrypts it again in GetLastPass.
        /// </summary>
        private CurrentUserCrypto protectedData = new CurrentUserCrypto();

        /// <summary>
        /// Apps whose state after the last check is neither UpToDate nor Obsolete; read by
        /// HasUpdates and worked through by UpdateApps.
        /// </summary>
        private List<LauncherApplication> appsToUpdateOrInstall = new List<LauncherApplication>();

        /// <summary>
        /// Position in licenseServerUrls of the licence host last found reachable; -1 (set in the
        /// constructor) means none yet, so searchLicenseServer tries every host.
        /// </summary>
        [Config]
        public int LicIndex
        {
            get;
            set;
        }
        [Config]
        public string LastLogonName
        {
            get
            {
                // With StoreLastLogonName off the property reads empty, while lastUser still holds
                // the name in memory.
                if (StoreLastLogonName == false)
                {
                    return string.Empty;
                }
                return lastUser;
            }
            set
            {
                lastUser = value;
            }
        }
        [Config]
        public string LastLanguage
        {
            get;
            set;
        }
        [Config]
        public string LastPass
        {
            get
            {
                // Hands out the encrypted string stored by Logon, and only while AutoLogon is on;
                // GetLastPass turns it back into the password.
                if (AutoLogon == false)
                {
                    return string.Empty;
                }
                return lastPass;
            }
            set
            {
                lastPass = value;
            }
        }

        public bool AutoStart
        {
            get
            {
                object o = Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "bm5Launcher", null);
                // True only when the Run value equals this assembly's exact location; a value
                // pointing at another copy of the launcher reads as false.
                if (o != null && ((string)o).Equals(GetType().Assembly.Location))
                {
                    return true;
                }
                return false;
            }
            set
            {
                // CreateSubKey opens the Run key or creates it when absent; DeleteValue with false
                // does not throw when the value is already gone.
                RegistryKey runKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
                if (value)
                {
                    runKey.SetValue("bm5Launcher", GetType().Assembly.Location);
                }
                else
                {
                    runKey.DeleteValue("bm5Launcher", false);
                }
                runKey.Close();
            }
        }

        private string lastUser;
        private string lastPass;


        private string version;
        private string appKey;

        public event BM5AppEventHandler AppLaunched;
        public event EventHandler AllAppsClosed;

        /// <summary>
        /// Called from OnStopped, so processes started by the launcher are stopped along with it.
        /// </summary>
        public void StopApps()
        {
            foreach (LauncherApplication app in Apps)
            {
                app.StopProcess();
            }
        }

        protected override void OnStopped()
        {
            StopApps();
            base.OnStopped();
        }

        public BM5LauncherApp()
        {
            Servers = new StringList(true);
            UsedServers = new StringList(true);
            AppTitle = "sylevo.bookmaker6";
            Apps = new UpdateApplicationList<LauncherApplication>();
            LicIndex = -1;
            // The file version's Comments field becomes appKey, which identifies the launcher
            // itself in the server's application list; FileVersion is compared with the server's
            // version for that key.
            FileVersionInfo exeVersion = FileVersionInfo.GetVersionInfo(this.GetType().Assembly.Location);
            appKey = exeVersion.Comments;
            version = exeVersion.FileVersion;
        }

        protected override void OnAuthenticationSuccess()
        {
            // Recorded so later runs of UpdateServerList offer this server first.
            UsedServers.Add(Server);
            base.OnAuthenticationSuccess();
        }

        public sylevo.bookmaker5.data.User BM5User
        {
            get
            {
                return (sylevo.bookmaker5.data.User)User;
            }
        }

        protected override void OnSetUserLanguage(string newLanguage)
        {
            base.OnSetUserLanguage(newLanguage);
            // Picks the Lang whose ShortSign equals the new language code; if none matches,
            // BM5User.Lang keeps its previous value.
            foreach (Lang lang in Languages)
            {
                if (lang.ShortSign.Equals(newLanguage))
                {
                    BM5User.Lang = lang;
                    break;
                }
            }
        }

        protected void OnAppLaunched(LauncherApplication app)
        {
            if (AppLaunched != null)
            {
                AppLaunched(this, new BM5AppEventArgs(app));
            }
        }

        protected override void OnLoadLibraries()
        {
            base.OnLoadLibraries();
            // Registers the update types and the logon command's assembly with the global factory,
            // and this type with the translator, after the base libraries.
            Factory.GlobalFactory.LoadAssembly(typeof(UpdateApplication).Assembly);
            Factory.GlobalFactory.LoadAssembly(typeof(BM5LauncherLogon).Assembly);
            Translator.RegisterType(GetType());
        }

        private void updateAppList(ObjectList apps)
        {
            UpdateVersion appVersion;
            UpdateClient client;

            foreach (UpdateApplication uApp in apps)
            {
                if (uApp.ApplicationKey == appKey)
                {
                    LauncherApplication.CreateFromUpdateApplication(uApp);
                    appVersion = new UpdateVersion(version);
                    if (appVersion.CompareTo(uApp.Version) != 0)
                    {
                        //execute update
                        OnSaveConfig();
                        client = new UpdateClient();
                        client.Progressed += new sylevo.update.client.ProgressEventHandler(updateClient_Progressed);
                        client.Download(string.Format("http://{0}/update/{1}.update", Server, uApp.ApplicationKey), TempFolder);
                        if (client.State == UpdateClientState.Error)
                        {
                            ReportError("Could not download update");
                            return;
                        }
                        // The self-update installs from TempFolder\key, whereas app updates
                        // install into AppsFolder\key.
                        client.Install(string.Format(@"{0}\{1}", TempFolder, uApp.ApplicationKey));
                        // After a self-update the rest of the list is not processed, so
                        // appsToUpdateOrInstall keeps its old content.
                        return;
                    }
                }
            }

            //check for new or removed applications
            UpdateApplicationList<UpdateApplication> serverApps = new UpdateApplicationList<UpdateApplication>();
            foreach (UpdateApplication uApp in apps)
            {
                // Skips the launcher's own key and one further fixed key, so neither becomes a
                // launchable app.
                if (uApp.ApplicationKey != appKey && uApp.ApplicationKey != "4a401cc6-6214-4dbf-9fe2-9eedd1ead38a")
                {
                    if (Apps.IndexOf(uApp.ApplicationKey) == -1)
                    {
                        Apps.Add(LauncherApplication.CreateFromUpdateApplication(uApp));
                    }
                    LauncherApplication app = Apps[uApp.ApplicationKey];
                    // Each offered app is re-initialised with the server's record; its State, read
                    // further down, comes from this call.
                    app.Init(AppsFolder, uApp);
                    app.Name = uApp.Name;
                    app.ProcessName = uApp.ProcessName;
                    app.VersionAssembly = uApp.VersionAssembly;
                    serverApps.Add(uApp);
                }
            }

            foreach(LauncherApplication app in Apps)
            {
                // Apps the server no longer offers get Init with no server record.
                if (serverApps.IndexOf(app.ApplicationKey) == -1)
                {
                    app.Init(AppsFolder, null);
                }
            }

            // The queue is rebuilt from scratch on every check, so apps already up to date drop
            // out.
            appsToUpdateOrInstall.Clear();
            foreach (LauncherApplication app in Apps)
            {
                if (app.State != LauncherApplicationState.UpToDate && app.State != LauncherApplicationState.Obsolete)
                {
                    appsToUpdateOrInstall.Add(app);
                }
            }
        }

        public bool HasUpdates()
        {
            return appsToUpdateOrInstall.Count > 0;
        }

        public bool LaunchApp(string key)
        {
            // Refuses without a session, for an unknown key, or for an app not in the UpToDate
            // state.
            if (!GotSession || Apps.IndexOf(key) == -1 || Apps[key].State != LauncherApplicationState.UpToDate)
            {
                return false;
            }
            // Example: server "srv:8080" and session "abc" give the arguments "-bm5server srv:8080
            // -fsid abc".
            Apps[key].Start(string.Format("-bm5server {0} -fsid {1}", Server, SessionId));
            OnAppLaunched(Apps[key]);
            return true;
        }

        public void UpdateApps()
        {
            // A failed download only skips that app; the loop continues with the next one.
            foreach(LauncherApplication app in appsToUpdateOrInstall)
            {
                updateApp(app);
            }
        }

        private void updateApp(LauncherApplication app)
        {
            // Obsolete apps are never downloaded, even if queued.
            if (app.State == LauncherApplicationState.Obsolete)
            {
                return;
            }
            UpdateClient client = new UpdateClient();
            client.Progressed += new sylevo.update.client.ProgressEventHandler(updateClient_Progressed);
            client.Download(string.Format("http://{0}/update/{1}.update", Server, app.ApplicationKey), TempFolder);
            if (client.State == UpdateClientState.Error)
            {
                ReportError("Could not download update");
                return;
            }
            client.Install(string.Format(@"{0}\{1}", AppsFolder, app.ApplicationKey));
        }

        private void checkMySelf()
        {
        }

        /// <summary>
        /// Errors leave as BM5LauncherException: an unfinished command becomes BM5Server with the
        /// command's message, WebException becomes Network, any other exception Generic, and
        /// launcher exceptions pass through with their type unchanged.
        /// </summary>
        public void UpdateAppList(bool reportProgress)
        {
            try
            {
                if (reportProgress)
                {
                    ReportProgress(Host, -1f, "Checking Applications");
                }
                GetUpdateApplications records = new GetUpdateApplications();
                // The dongle serial goes with the request, and the server answers with the
                // applications for that serial.
                records.DongleSerial = DongleSerial;
                ExecuteCommand(records, Host);
                if (records.State == CommandState.Finished)
                {
                    updateAppList(records.Result);
                }
                else
                {
                    throw new BM5LauncherException(BM5LauncherExceptionType.BM5Server, records.Message);
                }
            }
            catch (BM5LauncherException bmle)
            {
                throw bmle;
            }
            catch (System.Net.WebException ex)
            {
                throw new BM5LauncherException(BM5LauncherExceptionType.Network, ex.Message);
            }
            catch (Exception e)
            {
                throw new BM5LauncherException(BM5LauncherExceptionType.Generic, e.Message);
            }
        }

        protected override void UserChanged()
        {
        }

        public void Logon(string user, string pass)
        {
            BM5LauncherLogon logon = new BM5LauncherLogon();
            // The version hash is the fixed string "shopclient", not derived from the assembly.
            logon.ClientVersionHash = "shopclient";
            logon.UserAgent = UserAgent;
            logon.Username = user;
            logon.Password = pass;
            logon.DongleSerial = base.DongleSerial;
            logon.Message = "Logging on";

            ExecuteCommand(logon);

            // A successful logon stores the name and the encrypted password; a failed one clears
            // the stored password so it is not offered again.
            if (logon.State == CommandState.Finished)
            {
                lastUser = user;
                lastPass = protectedData.Encrypt(pass);
            }
            else
            {
                lastPass = string.Empty;
            }
        }

        /// <summary>
        /// Any decryption failure, such as an empty or foreign string, yields an empty password
        /// instead of an exception.
        /// </summary>
        public string GetLastPass()
        {
            try
            {
                return protectedData.Decrypt(lastPass);
            }
            catch
            {
                return string.Empty;
            }
        }

        public void UpdateServerList()
        {
            ReportProgress(Host, -1f, "Getting Server List");
            if (UsedServers == null)
            {
                UsedServers = new StringList(true);
            }
            Servers.AddList(UsedServers);
            //get servers from license server
            if (searchLicenseServer())
            {
                try
                {
                    // Request type "100" with empty data; any parse or select failure is caught
                    // below and only logged, leaving Servers with the used servers.
                    Document doc = Document.LoadText(doLicenserServerRequest("100", string.Empty));
                    // Only servers whose dedication is 'None' are offered.
                    foreach (Element e in doc.Root.SelectElements("bmserver/server[dedication='None']"))
                    {
                        string url = e.SelectText("url");
                        if (url.StartsWith("http://"))
                        {
                            url = url.Substring(7);
                        }
                        Servers.Add(url);
                    }
                }
                catch(Exception e)
                {
                    Logger.DefaultLogger.Log("license: servers could not be read", e);
                }
            }
        }

        private string doLicenserServerRequest(string type, string data)
        {
            AuthenticationService ws;
            ClientAuthentication a;
            string sessionId;
            byte[] sessionKey;
            TerminalInterface ifc;

            try
            {
                ws = new AuthenticationService();
                ws.Url = string.Format("http://{0}/LicenseServer/AuthenticationService.asmx", licenseServerUrls[(int)LicIndex]);
                // Authenticates with the dongle serial at the chosen licence host and, on success,
                // yields a session id and session key.
                a = new ClientAuthentication(DongleSerial, ws, 101, Logger.DefaultLogger);
                sessionId = string.Empty;
                bool dongleCorrect = false;
                if (a.GetAuthenticationInfo(out sessionId, out sessionKey, out dongleCorrect) == false)
                {
                    Logger.DefaultLogger.Log("license: not authenticated (dongle: " + (dongleCorrect ? "ok" : "invalid"), LoggerLevel.Debug);
                    return string.Empty;
                }
                // The Base64 session key encrypts the request data and decrypts the reply.
                string keyStr = Convert.ToBase64String(sessionKey);
                ifc = new TerminalInterface();
                ifc.Url = string.Format("http://{0}/LicenseServer/TerminalInterface.asmx", licenseServerUrls[(int)LicIndex]);
                JavaCrypto sc = new JavaCrypto();
                string result = ifc.ProcessRequest(sessionId, type, sc.Encrypt(data, keyStr));
                if (StringUtil.IsEmpty(result) == false)
                {
                    return sc.Decrypt(result, keyStr);
                }
                Logger.DefaultLogger.Log("license: empty response");
                return string.Empty;
            }
            catch (Exception e)
            {
                Logger.DefaultLogger.Log("license: unexpected error", e);
                return string.Empty;
            }
        }

        protected override void OnStarted()
        {
            base.OnStarted();
            // AppsFolder is set only here, so the application check and updates have to run after
            // start.
            AppsFolder = GetProfileFolder("apps");
            if (StringUtil.IsEmpty(LastLanguage) == false)
            {
                Translator.CurrentLanguage = LastLanguage;
            }
        }

        public ObjectList Languages
        {
            get
            {
                // Loaded once, on first read with a session, and cached; before a session it stays
                // null.
                if (languages == null && GotSession)
                {
                    Query query = new Query(typeof(Lang), -1, true);
                    languages = SelectObjects(query);
                }
                return languages;
            }
        }

        private ObjectList languages;

        private bool searchLicenseServer()
        {
            string output;
            // Without a configured list, a built-in host list is used and kept in the field.
            if (licenseServerUrls == null)
            {
                licenseServerUrls = new StringList(true, "license.example", "203.0.113.10", "10.1.3.207", "203.0.113.11");
            }
            // The remembered host is tried first; if it is out of range or does not answer within
            // 5000 ms, the others are tried in order.
            if (LicIndex > -1 && LicIndex < licenseServerUrls.Count && HttpUtil.CheckWebResource(string.Format("{0}/LicenseServer/AuthenticationService.asmx", licenseServerUrls[(int)LicIndex]), 5000, false, out output))
            {
                return true;
            }
            for (int i = 0; i < licenseServerUrls.Count; i++)
            {
                if (i != LicIndex && HttpUtil.CheckWebResource(string.Format("{0}/LicenseServer/AuthenticationService.asmx", licenseServerUrls[(int)i]), 5000, false, out output))
                {
                    // Example: LicIndex -1, host 0 down, host 1 answering gives LicIndex 1, which
                    // is tried first next time.
                    LicIndex = i;
                    return true;
                }
            }
            return false;
        }

        private void updateClient_Progressed(object sender, sylevo.update.client.ProgressEventArgs e)
        {
            // Passes download progress on to Host with the client's own maximum and message.
            ReportProgress(Host, e.Progress, e.ProgressMax, e.Message);
        }

        private RegistryKey autoStartRegKey;
    }
}
