// Stand-in for the three servers the launcher talks to, which can't be had here, as one small
// program on 127.0.0.1: the application server (BM5Server.asmx), the package and update service
// (/update/{key}.update, UpdateService.asmx) and the licence server (AuthenticationService.asmx,
// TerminalInterface.asmx). The dongle handshake is always refused and the licence server always
// refuses; only a session opened by OpenSession (a test's own call, in-process) does real work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using homegrown.command;
using homegrown.data;
using homegrown.reflection;
using homegrown.xml;
using ICSharpCode.SharpZipLib.Zip;
using sylevo.bookmaker5.command;
using sylevo.bookmaker5.data;
using sylevo.security;
using sylevo.update;

namespace sylevo.bookmaker5.standin
{
    public class StandInServer : IDisposable
    {
        /// <summary>The error id a dongle handshake that can't be checked is answered with.</summary>
        public const string DongleError = "INVALID_DONGLE_SERIAL";

        private class Session
        {
            public string Key;
            public User User;
        }

        private readonly LocalHttpServer listener;
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private readonly List<Lang> languages = new List<Lang>();
        private readonly List<User> users = new List<User>();
        private readonly Dictionary<string, string> passwords = new Dictionary<string, string>();

        public int Port
        {
            get { return listener.Port; }
        }

        public string PackageFolder { get; private set; }

        public string Host
        {
            get { return listener.Host; }
        }

        /// <summary>Reads users, passwords and languages from the data file and listens on 127.0.0.1:port.</summary>
        public StandInServer(int port, string dataFile, string packageFolder)
        {
            Factory.GlobalFactory.LoadAssembly(typeof(BM5LauncherLogon).Assembly);
            Document data = Document.LoadFile(dataFile);
            foreach (Element e in data.Root.SelectElements("lang"))
            {
                Lang lang = new Lang();
                lang.ID = int.Parse(e.GetAttribute("id"));
                lang.ShortSign = e.GetAttribute("shortsign");
                lang.Name = e.GetAttribute("name");
                languages.Add(lang);
            }
            foreach (Element e in data.Root.SelectElements("user"))
            {
                User user = new User();
                user.ID = int.Parse(e.GetAttribute("id"));
                user.LogonName = e.GetAttribute("logon");
                user.FirstName = e.GetAttribute("firstname");
                user.LastName = e.GetAttribute("lastname");
                user.Lang = languages.Find(l => l.ShortSign == e.GetAttribute("lang"));
                users.Add(user);
                passwords[user.LogonName] = e.GetAttribute("password");
            }
            PackageFolder = packageFolder;
            Directory.CreateDirectory(packageFolder);
            listener = new LocalHttpServer(port, context => answer(context.Request, context.Response));
        }

        /// <summary>
        /// Opens a session as a finished handshake would and hands back its id and key; only code in
        /// this process can call it, so over the network every session stays behind the dongle check.
        /// </summary>
        public string OpenSession(out string key)
        {
            Session session = new Session();
            session.Key = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            string sid = Guid.NewGuid().ToString();
            lock (sessions)
            {
                sessions[sid] = session;
            }
            key = session.Key;
            return sid;
        }

        public void Dispose()
        {
            listener.Dispose();
        }

        private static void write(HttpListenerResponse response, string contentType, byte[] body)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        private void answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            string service = Path.GetFileName(path).ToLowerInvariant();
            bool known = service == "bm5server.asmx" || service == "updateservice.asmx" ||
                service == "authenticationservice.asmx" || service == "terminalinterface.asmx";
            if (request.HttpMethod == "GET" && known)
            {
                write(response, "text/html", Encoding.UTF8.GetBytes("<html><body>" + service + "</body></html>"));
            }
            else if (request.HttpMethod == "GET" && path.ToLowerInvariant().Contains("/update/"))
            {
                string file = Path.Combine(PackageFolder, Path.GetFileName(path));
                if (!File.Exists(file))
                {
                    response.StatusCode = 404;
                    return;
                }
                write(response, "application/octet-stream", File.ReadAllBytes(file));
            }
            else if (request.HttpMethod == "POST" && known)
            {
                XmlDocument soap = new XmlDocument();
                soap.Load(request.InputStream);
                XmlElement method = (XmlElement)soap.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
                Func<string, string> arg = name =>
                {
                    foreach (XmlNode n in method.ChildNodes)
                    {
                        if (n.LocalName == name)
                        {
                            return n.InnerText;
                        }
                    }
                    return string.Empty;
                };
                writeSoap(response, method.LocalName, method.NamespaceURI, invoke(service, method.LocalName, arg));
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        private static void writeSoap(HttpListenerResponse response, string method, string ns, string result)
        {
            MemoryStream body = new MemoryStream();
            using (XmlWriter w = XmlWriter.Create(body, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartElement("soap", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
                w.WriteStartElement("soap", "Body", "http://schemas.xmlsoap.org/soap/envelope/");
                w.WriteStartElement(method + "Response", ns);
                w.WriteElementString(method + "Result", ns, result);
                w.WriteEndDocument();
            }
            write(response, "text/xml; charset=utf-8", body.ToArray());
        }

        private string invoke(string service, string method, Func<string, string> arg)
        {
            switch (service + "/" + method)
            {
                case "bm5server.asmx/ClientRequest":
                    if (arg("sid").Length == 0)
                    {
                        // the handshake carries data only a dongle could check
                        return DongleError;
                    }
                    Session session;
                    lock (sessions)
                    {
                        if (!sessions.TryGetValue(arg("sid"), out session))
                        {
                            return "0";
                        }
                    }
                    return process(session, arg("data"));
                case "updateservice.asmx/GetCredentials":
                case "updateservice.asmx/GetAppList":
                    // keyed by the dongle serial: no dongle is registered here
                    return string.Format("<update state=\"DongleNotFound\" message=\"no client registered for dongle '{0}'\" />",
                        System.Security.SecurityElement.Escape(arg("clientID")));
                case "authenticationservice.asmx/Authenticate":
                    return DongleError;
                case "terminalinterface.asmx/ProcessRequest":
                    return string.Empty;
            }
            throw new NotSupportedException(service + "/" + method);
        }

        /// <summary>Decrypts, runs and answers one command, in the format BM5Client.finalizeCommand reads.</summary>
        private string process(Session session, string data)
        {
            BM5Crypto crypto = new BM5Crypto();
            BinSkipSerializer serializer = new BinSkipSerializer();
            serializer.Reflector = Factory.GlobalFactory;
            homegrown.server.Command c = (homegrown.server.Command)serializer.DeSerialize(crypto.DecryptBytes(Convert.FromBase64String(data), session.Key));
            c.State = CommandState.Finished;
            lock (session)
            {
                execute(session, c);
            }
            c.ServerNow = DateTime.Now;
            return Convert.ToBase64String(crypto.EncryptBytes(c.ToClientByteArray("input", "wishtostop", "progress", "progressmax", "anonymousaccess", "storage", "session"), session.Key));
        }

        private void fail(homegrown.server.Command c, string message)
        {
            c.State = CommandState.Error;
            c.Message = message;
        }

        private void execute(Session session, homegrown.server.Command c)
        {
            if (c is BM5LauncherLogon)
            {
                BM5LauncherLogon logon = (BM5LauncherLogon)c;
                User user = users.Find(u => u.LogonName == logon.Username);
                if (user == null || passwords[user.LogonName] != logon.Password)
                {
                    session.User = null;
                    fail(c, "Wrong user name or password");
                    return;
                }
                session.User = user;
                c.Result.Add(user);
            }
            else if (c is GetUpdateApplications)
            {
                c.Result.AddList(servedApps());
            }
            else if (c is SelectObject && c.Input.Count > 0 && ((Query)c.Input[0]).ObjectName == typeof(Lang).FullName)
            {
                languages.ForEach(l => c.Result.Add(l));
            }
            else if (c is SetUserLanguage)
            {
                Lang lang = languages.Find(l => l.ShortSign == ((SetUserLanguage)c).TargetLanguage);
                if (session.User == null || lang == null)
                {
                    fail(c, "Language not set");
                    return;
                }
                session.User.Lang = lang;
            }
            else if (!(c is NullCommand))
            {
                fail(c, "Command not served: " + c.GetType().FullName);
            }
        }

        /// <summary>
        /// One application per {key}.update package: the entry whose file version names the key (in
        /// its comments) is the version assembly and gives name, version and process name.
        /// </summary>
        private ObjectList servedApps()
        {
            ObjectList apps = new ObjectList();
            string temp = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            try
            {
                foreach (string package in Directory.GetFiles(PackageFolder, "*.update"))
                {
                    string key = Path.GetFileNameWithoutExtension(package);
                    using (ZipFile zip = new ZipFile(package))
                    {
                        foreach (ZipEntry entry in zip)
                        {
                            string ext = Path.GetExtension(entry.Name).ToLowerInvariant();
                            if (!entry.IsFile || (ext != ".exe" && ext != ".dll"))
                            {
                                continue;
                            }
                            string file = Path.Combine(temp, Path.GetFileName(entry.Name));
                            using (Stream s = zip.GetInputStream(entry))
                            using (FileStream f = File.Create(file))
                            {
                                s.CopyTo(f);
                            }
                            UpdateApplication app = new UpdateApplication();
                            app.Load(file);
                            if (app.ApplicationKey == key)
                            {
                                app.VersionAssembly = entry.Name;
                                app.ProcessName = Path.GetFileNameWithoutExtension(entry.Name);
                                apps.Add(app);
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                Directory.Delete(temp, true);
            }
            return apps;
        }

        /// <summary>StandInServer.exe [port] [package folder] [data file]</summary>
        public static void Main(string[] args)
        {
            string home = Path.GetDirectoryName(typeof(StandInServer).Assembly.Location);
            int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            string packages = args.Length > 1 ? args[1] : Path.Combine(home, "packages");
            string dataFile = args.Length > 2 ? args[2] : Path.Combine(home, "standin.xml");
            using (StandInServer server = new StandInServer(port, dataFile, packages))
            {
                Console.WriteLine("stand-in servers on http://{0}/ (packages: {1}, data: {2})", server.Host, packages, dataFile);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
