/*
 * Keeps the live sessions in a Hashtable keyed by session ID and routes incoming request strings
 * to them. All access to that table goes through sessionLock, and because Monitor is re-entrant,
 * KickSession can call GetSession while holding it. A request with an unknown ID goes to a new
 * anonymous session; if that session logs on, the user's older sessions are kicked and the
 * authenticated session is registered. A one-minute timer removes sessions that have been idle
 * longer than TimeOut minutes.
 */
#region Using directives

using System;
using System.Threading;
using System.Security.Cryptography;
using System.Collections;
using System.Reflection;

using homegrown.meta;
using homegrown.text;
using homegrown.xml;
using homegrown.data;
using homegrown.reflection;

#endregion

namespace homegrown.server {

	public delegate void ServerEventHandler(object o, ServerEventArgs e);

	abstract public class Server : IServer, IDependencyFiller {
		public abstract Session NewSession();
		public abstract AnonymousSession NewAnonymousSession();
		public event ServerEventHandler ServerEvent;
		public event EventHandler SessionKicked;

		public event EventHandler SessionAdded;
		
		#region :: Properties ::

		public string Url {
			get { return this.url; }
			set { this.url = value; }
		}

		public string Root {
			get { return this.root; }
			set { this.root = value; }
		}

		public ConfigElement Config {
			get { return this.config; }
			set { this.config = value; }
		}

		public Logger Log {
			get { return this.log; }
			set { this.log = value; }
		}

		protected Hashtable Sessions {
			get {return sessions;}
		}

		public virtual Storage Storage {
			get { return this.storage; }
			set { this.storage = value; }
		}

		public int SessionCount {
			get {
				int count;
				lock(this.sessionLock) {
					count = this.sessions.Count;
				}
				return count;
			}
		}
		
		public IDependencyResolver DependencyResolver
		{
			get { return _dependencyResolver; }
			set { _dependencyResolver = value; }
		}
		
		/// <summary>
		/// Sets every public property marked with DependencyAttribute from the resolver, including
		/// setting it to null for types the resolver has no entry for. With no resolver, nothing is
		/// set.
		/// </summary>
		public void FillDependencies(object obj)
		{
			if(DependencyResolver == null) return;
			
			System.Reflection.PropertyInfo[] properties = obj.GetType().GetProperties();
			
			foreach(System.Reflection.PropertyInfo pi in properties)
			{
				if(Attribute.IsDefined(pi, typeof(DependencyAttribute)))
					pi.SetValue(obj, DependencyResolver.GetDependency(pi.PropertyType), null);
			}
		}
		
		public string ServerID {
			get	{
				if (this.Config == null) {
					return null;
				}
				return this.Config.GetValue("server-id");
			}
		}
		
		/// <summary>
		/// Interval in milliseconds. Disabling the timer before the change and re-enabling it
		/// afterwards restarts the countdown with the new value.
		/// </summary>
		public double KickTimerInterval {
			get { return this.kickTimer.Interval; }
			set {
				this.kickTimer.Enabled = false;
				this.kickTimer.Interval = value;
				this.kickTimer.Enabled = true;
			}
		}

		/// <summary>
		/// Idle limit in minutes, used by KickSessions; it is 15 when there is no config or
		/// session-timeout is empty.
		/// </summary>
		public double TimeOut {
			get {
				if (this.Config == null) return 15;
				string value = this.Config.GetValue("session-timeout");
				if (value.Equals("")) return 15;
				return StringConverter.ToDouble(value.Trim());
			}
		}

		public int LiveTimeOut {
			get {
				if (this.Config == null) return 15;
				string value = this.Config.GetValue("live-timeout");
				if (value.Equals("")) return 15;
				return StringConverter.ToInt32(value.Trim());
			}
		}

		#endregion
		
		protected void RaiseServerEvent(object o, string m) {
			if (ServerEvent != null) {
				ServerEvent(o, new ServerEventArgs(m));
			}
		}

		/// <summary>
		/// Adds type, session ID, request number, IP and message, in that order, to a StringList
		/// rendered with ';' as the separator.
		/// </summary>
		public static string FormatLogMessage(string type, string sid, int request, string ip, string message) {
			StringList list = new StringList();
			list.Add(type);
			list.Add(sid);
			list.Add(request.ToString());
			list.Add(ip);
			list.Add(message);
			return list.ToString(";");
		}
		
		public virtual Session GetSession(string sessionID) {
			if (sessionID != null) {
				lock(this.sessionLock) {
					if (this.sessions.ContainsKey(sessionID)) {
						return (Session)this.sessions[sessionID];
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// Removes the session, raises SessionKicked and logs with request number -1, all while
		/// holding the lock, so SessionKicked handlers run under it. An unknown ID does nothing.
		/// </summary>
		public virtual void KickSession(string sessionID, string reason) {
			lock(this.sessionLock) {
				Session session = this.GetSession(sessionID);
				if (session != null) {
					this.sessions.Remove(sessionID);
					this.OnSessionKicked();
					this.log.Log(homegrown.server.Server.FormatLogMessage("SES", sessionID, -1, session.IP, string.Format("Session was kicked, reason: {0}", reason)), session.UserID);
				}
			}
		}

		/// <summary>
		/// Hashtable.Add throws ArgumentException if the session ID is already present.
		/// </summary>
		public void AddSession(Session session) {
			lock(this.sessionLock) {
				this.sessions.Add(session.SessionID, session);
				this.OnSessionAdded();
			}
		}
		
		protected virtual string GenerateSessionID() {
			return System.Guid.NewGuid().ToString();
		}
		
		protected virtual string GenerateSessionKey() {
			return System.Guid.NewGuid().ToString();
		}

		protected virtual void OnSessionKicked() {
			if (SessionKicked != null) {
				SessionKicked(this, System.EventArgs.Empty);
			}
		}
		
		protected void LockSessions() {
			System.Threading.Monitor.Enter(this.sessionLock);
		}
		
		protected void UnlockSessions() {
			System.Threading.Monitor.Exit(this.sessionLock);
		}
		
		protected virtual void OnSessionAdded() {
			if (SessionAdded != null) {
				SessionAdded(this, System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Runs on the timer's thread. Removing an entry invalidates the Hashtable enumerator, so
		/// the scan restarts from the beginning after each kick. A session is kicked when more than
		/// TimeOut minutes have passed since its last request, for example 16 minutes against the
		/// default 15.
		/// </summary>
		protected virtual void KickSessions(object sender, System.Timers.ElapsedEventArgs e) {
			try {
				this.LockSessions();
				System.Collections.IDictionaryEnumerator enumerator = this.sessions.GetEnumerator();
				while (enumerator.MoveNext()) {
					Session session = (Session)(enumerator.Value);
					if ((System.DateTime.Now - session.LastRequestDate).TotalMinutes > this.TimeOut) {
						this.KickSession(session.SessionID, "timeout");
						enumerator = this.sessions.GetEnumerator();
					}
				}
			} finally {
				this.UnlockSessions();
			}
		}

		/// <summary>
		/// Marks every session outdated under the lock; any exception is swallowed, and the lock is
		/// still released.
		/// </summary>
		public void SetAllSessionsOutdated() {
			try {
				this.LockSessions();
				System.Collections.IDictionaryEnumerator enumerator = this.sessions.GetEnumerator();
				while (enumerator.MoveNext()) {
					((Session)(enumerator.Value)).OutDated = true;
				}
			} catch {
			}
			finally {
				this.UnlockSessions();
			}
		}
		
		/// <summary>
		/// Returns a new instance of the named command class, or null if the factory has no such
		/// class. Storage and Session are not set on the instance.
		/// </summary>
		public Command GetCommand(string name) {
			Class commandClass = this.Storage.Factory.GetClass(name);
			if (commandClass != null) {
				return (Command)commandClass.NewObject();
			}
			return null;
		}

		/// <summary>
		/// Matches user IDs case-insensitively through ToLower and restarts the enumeration after
		/// each removal. OnUserSessionsKicked is called after unlocking, even when no session
		/// matched or the scan threw.
		/// </summary>
		public void KickSessionByUserID(string userid, string reason) {
			try {
				this.LockSessions();
				System.Collections.IDictionaryEnumerator enumerator = this.sessions.GetEnumerator();
				while (enumerator.MoveNext()) {
					Session session = (Session)(enumerator.Value);
					if (session.UserID.ToLower().Equals(userid.ToLower())) {
						this.KickSession(session.SessionID, reason);
						enumerator = this.sessions.GetEnumerator();
					}
				}
			} finally {
				this.UnlockSessions();
				OnUserSessionsKicked(userid);
			}
		}
		
		protected virtual void OnUserSessionsKicked(string userid) {}
		
		/// <summary>
		/// The id string serves both as the session lookup key and as the IP recorded on new
		/// sessions. Existing sessions for the user are kicked before the authenticated session is
		/// added, so a new logon on this path replaces the user's earlier sessions.
		/// </summary>
		public string ProcessRequest(string id, string s) {
			Session session = GetSession(id);
			if (session == null) {
				this.log.Log("Processing anonymous request from " + id);
				AnonymousSession newSession = NewAnonymousSession();
				newSession.IP = id;
				string result = newSession.ProcessString(s);
				if (newSession.Authenticated) {
					KickSessionByUserID(newSession.AuthenticatedSession.UserID, "new logon");
					newSession.AuthenticatedSession.IP = id;
					AddSession(newSession.AuthenticatedSession);
				}
				return result;
			} else {
				return session.ProcessString(s);
			}
		}

		private Logger log = new Logger();
		private string url;
		private string root;
		private ConfigElement config;
		
		private Hashtable sessions = new Hashtable();
		private readonly object sessionLock = new object();
		/// <summary>
		/// Fires every 60 * 1000 ms, i.e. once a minute.
		/// </summary>
		private System.Timers.Timer kickTimer = new System.Timers.Timer(60 * 1000);
		private Storage storage;
		private IDependencyResolver _dependencyResolver;

		public Server() {
			this.kickTimer.Enabled = true;
			this.kickTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.KickSessions);
			this.sessions.Clear();
		}
	}
}
