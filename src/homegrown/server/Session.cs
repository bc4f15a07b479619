/*
 * Holds the server side of one client connection. A request is decrypted with the session key and
 * turned into a command, from binary in ProcessStringNew or from XML in ProcessString. Some
 * command classes run at once on a new storage instance and return early. All others must carry a
 * rising client counter and must not be anonymous before they execute on the shared storage. The
 * reply goes back encrypted. Live commands refresh a last-live time and start a one-second timer.
 * Once that time is older than the server's LiveTimeOut, the user's live games are released with
 * SQL updates. AnonymousSession serves requests before logon and creates an authenticated session
 * when a logon succeeds.
 */
using System;
using System.Collections;
using System.Data;
using System.Timers;
using homegrown.command;
using homegrown.cryptography;
using homegrown.data;
using homegrown.reflection;
using homegrown.util;
using homegrown.xml;

namespace homegrown.server {
	public class Session: homegrown.data.Object {
		/// <summary>
		/// Starts at -1 so that a first counter of 0 or higher is accepted; each later request must
		/// be greater than the last accepted value.
		/// </summary>
		private int lastRequestID = -1;

		private homegrown.server.Server server;

		/// <summary>
		/// One parser is reused: ProcessString methods set Xml, then read DocumentElement.
		/// </summary>
		protected Document parser = new Document();

		private string ip;

		private string userID;

		private string sessionKey;

		private string sessionID;

		private DateTime createdDate;

		private DateTime lastRequestDate;

		private bool shouldBeKicked;

		private homegrown.data.Storage storage;

		private homegrown.cryptography.Crypto crypto;

		private homegrown.command.CommandList commands = new homegrown.command.CommandList();

		/// <summary>
		/// Fires every 1000 ms once started; the Elapsed handler is attached in the parameterless
		/// constructor.
		/// </summary>
		private Timer timer = new Timer(1000);

		/// <summary>
		/// Maps a game id to the time of its latest LiveInfoReport request; only ProcessString
		/// writes to it.
		/// </summary>
		private SortedList liveGames = new SortedList();

		public int LastRequestID {
			get {
				return this.lastRequestID;
			}
		}

		private string userAgent ="";

		private string currentRequest;

		private string currentResponse;

		/// <summary>
		/// Refreshed by live commands; the timer is only started alongside it, so the timeout check
		/// measures from a real request.
		/// </summary>
		private DateTime lastLiveRequest;

		/// <summary>
		/// While set, each reply carries SessionOutdated; ProcessStringNew clears it after a
		/// successful ReloadSettings.
		/// </summary>
		private bool outdated;

		private int encType;

		public int EncType {
			get { return encType;	}
			set { encType = value; }
		}

		public string UserAgent {
			get { return userAgent; }
			set { userAgent = value; }
		}

		public bool OutDated {
			get { return outdated; }
			set { outdated = value; }
		}

		public string CurrentRequest {
			get { return currentRequest; }
			set { currentRequest= value; }
		}

		public string CurrentResponse {
			get { return currentResponse; }
			set { currentResponse= value; }
		}

		public string IP {
			get {
				return this.ip;
			}
			set {
				this.ip = value;
			}
		}

		public string UserID {
			get {
				return this.userID;
			}
			set {
				this.userID = value;
			}
		}

		/// <summary>
		/// Like the client version, but every instance gets this session's storage; Factory is null
		/// until Storage is set, so set Storage first.
		/// </summary>
		public void InitCommands() {
			// first clear it
			commands.Clear();

			// now fill it with overwritten commands
			for (int l = 0; l < this.Factory.Libraries.Count; l++) {
				for (int c = 0; c < this.Factory.Libraries[l].Classes.Count; c++) {
					if (this.Factory.Libraries[l].Classes[c].IsServerCommand) {
						Command cmd = (Command)this.Factory.Libraries[l].Classes[c].NewObject();
						cmd.Storage = this.storage;
						this.commands.Add(cmd);
					}
				}
			}
		}

		public homegrown.server.Server Server {
			get {
				return this.server;
			}
			set {
				this.server = value;
			}
		}

		public DateTime CreatedDate {
			get {
				return this.createdDate;
			}
			set {
				this.createdDate = value;
			}
		}

		public DateTime LastRequestDate {
			get {
				return this.lastRequestDate;
			}
			set {
				this.lastRequestDate = value;
			}
		}

		public bool ShouldBeKicked {
			get {
				return this.shouldBeKicked;
			}
			set {
				this.shouldBeKicked = value;
			}
		}

		protected homegrown.command.CommandList Commands {
			get {
				return this.commands;
			}
		}

		public string SessionKey {
			get {
				return this.sessionKey;
			}
			set {
				this.sessionKey = value;
			}
		}

		public string SessionID {
			get {
				return this.sessionID;
			}
			set {
				this.sessionID = value;
			}
		}

		/// <summary>
		/// Derived from the storage, with no separate factory of its own.
		/// </summary>
		public Factory Factory {
			get {
				if (this.storage != null) {
					return this.storage.Factory;
				}

				return null;
			}
		}

		public homegrown.cryptography.Crypto Crypto {
			get {
				return crypto;
			}
			set {
				this.crypto = value;
			}
		}

		public homegrown.data.Storage Storage {
			get {
				return this.storage;
			}
			set {
				this.storage = value;
			}
		}

		/// <summary>
		/// Records a history entry for the game before the game is updated.
		/// </summary>
		private void writeGameHistoryEntry(string gameId, Storage storage) {
			homegrown.data.Object o = (homegrown.data.Object)this.Factory.GetClass("sylevo.bookmaker5.data.Game").NewObject();
			o.ID = gameId;
			storage.WriteHistoryEntry(o);
		}

		/// <summary>
		/// Collects the IDs that match the where clause, optionally writes history for each one by
		/// reusing a single object, then updates them all in one statement. For ids 4 and 9 this
		/// gives "UPDATE tLiveOdd SET ... WHERE ID IN (4,9)". With no ids the update is skipped,
		/// since an empty IN list is not valid SQL.
		/// </summary>
		private void massChangeLiveOdds(string fields, string where, bool writeHistory, Storage storage) {
			homegrown.text.StringList ids  = new homegrown.text.StringList(true);

			DataTable liveOdds = storage.CreateDataTable("loids", "SELECT ID FROM tLiveOdd WHERE " + where);
			foreach (DataRow row in liveOdds.Rows) {
				if (!row.IsNull(0))
					ids.Add(row[0].ToString());
			}

			if (writeHistory) {
				homegrown.data.Object o = (homegrown.data.Object)this.Factory.GetClass("sylevo.bookmaker5.data.LiveOdd").NewObject();

				foreach (string id in ids) {
					o.ID = id;
					storage.WriteHistoryEntry(o);
				}
			}

			if (ids.Count > 0) {
				storage.ExecuteCommand(String.Format("UPDATE tLiveOdd SET {0} WHERE ID IN ({1})", fields, ids.ToString(",")));
			}
		}

		/// <summary>
		/// Releases one game, then its tipps and odds that have FeedFlags 5. ChangedBy is the user
		/// id with a minus in front, so user 12 is written as -12.
		/// </summary>
		private void stopLiveGame(string gameId, Storage storage) {
			storage.SetDeadlockPriority(DeadlockPriority.High);

			this.writeGameHistoryEntry(gameId, storage);

			storage.ExecuteCommand(String.Format("UPDATE tGame SET LastLiveUser = null, FeedFlags = 7, LiveState = 2, ChangedDate = Getdate(), ChangedBy = {1}, Options = Options | 131072 WHERE ID = {0}", gameId, "-" + User.ID.ToString()));
			storage.ExecuteCommand(String.Format("UPDATE tLiveTipp SET FeedFlags = 7, ChangedDate = {0}, ChangedBy = {2} WHERE FeedFlags = 5 AND GameID = {1}", storage.FormatValue(DateTime.Now), gameId, "-" + User.ID.ToString()));
			this.massChangeLiveOdds(String.Format("FeedFlags = 7, ChangedDate = GetDate(), ChangedBy = {1}", storage.FormatValue(DateTime.Now), "-" + User.ID.ToString()), String.Format("FeedFlags = 5 AND LiveTippID IN (SELECT ID FROM tLiveTipp WHERE GameID = {0})", gameId), true, storage);
			Server.Log.Log(String.Format("TOTMANN: Game {0} was stopped and released", gameId), this.UserID);
		}

		/// <summary>
		/// Runs on its own storage instance, opened and closed here, rather than on the session's
		/// storage. Any exception is logged as an error and then swallowed.
		/// </summary>
		private void stopLiveGames() {
			try {

				Storage s = this.Storage.GetNewInstance();
				s.Open();

				DataTable games = s.CreateDataTable("edited_livegames", "SELECT ID FROM tGame WHERE LastLiveUser = " + User.ID.ToString());
				foreach (System.Data.DataRow row in games.Rows) {
					if (!row.IsNull(0)) {
						this.stopLiveGame(row[0].ToString(), s);
					}
				}

				s.Close();

			} catch(Exception ex) {
				Server.Log.Log("SESSION TOTMANN FAILED: " + ex.ToString(), this.UserID, homegrown.text.LoggerLevel.Error);
			}
		}

		/// <summary>
		/// With LiveTimeOut at 60 and the last live request 61 seconds ago, this fires for that
		/// user type. The timer is disabled first, so the release runs once until a live command
		/// starts it again.
		/// </summary>
		private void timer_Elapsed(object sender, ElapsedEventArgs e) {

			// if the live game is running, but there were no requests from this client lately, do:
			if ((DateTime.Now - this.lastLiveRequest).TotalSeconds > this.Server.LiveTimeOut && User.GetType().FullName == "sylevo.bookmaker5.data.User") {
				Server.Log.Log("TOTMANN: Timer Elapsed", UserID);
				this.timer.Enabled = false;
				this.timer.Stop();
				this.stopLiveGames();
			}
		}

		/// <summary>
		/// Chains to the parameterless constructor so that the Elapsed handler gets attached.
		/// </summary>
		public Session(homegrown.server.Server s) : this() {
			this.server = s;
			this.CreatedDate = DateTime.Now;
		}

		public Session() {
			this.timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
		}

		/// <summary>
		/// The body is base64 of encrypted binary. An empty body or a failed decrypt returns an
		/// error encrypted without the session key. LastRequestDate only moves after a successful
		/// decrypt.
		/// </summary>
		public virtual string ProcessStringNew(string s) {
			byte[] decryptedBytes = null;
			if (StringUtil.IsEmpty(s)) {
				return this.Crypto.Encrypt("Illegal (empty) request");
			}

			try {
				decryptedBytes = this.Crypto.DecryptBytes(System.Convert.FromBase64String(s), sessionKey);
			} catch {
				return this.Crypto.Encrypt("Illegal request");
			}

			this.LastRequestDate = DateTime.Now;

			// generate Command
			homegrown.reflection.BinSkipSerializer binSerializer = new homegrown.reflection.BinSkipSerializer();
			binSerializer.Reflector = this.Factory;
			Command c = (Command)binSerializer.DeSerialize(decryptedBytes);
			if (c != null) {
				this.Server.FillDependencies(c);
				this.Storage.UserID = this.UserID;
				this.Storage.Language = this.User.Language;

				// The keep-alive only refreshes the live time and the timer; it is answered at
				// once, without Execute and without the counter check.
				if (c.Class.FullName == "sylevo.bookmaker5.command.LiveKeepAlive") {
					this.lastLiveRequest = DateTime.Now;
					if (!this.timer.Enabled) {
						this.timer.Start();
					}

					this.server.Log.Log("[" + this.SessionID + "]: executing " + c.GetLogEntry(), this.UserID);

					c.ServerNow = DateTime.Now;
					return System.Convert.ToBase64String(this.crypto.EncryptBytes(c.ToClientByteArray("input", "wishtostop", "progress", "progressmax", "anonymousaccess", "storage", "session"), sessionKey));
				}

				c.Session = this;

				// Export runs on a new storage with parameters from the server config and a log
				// file named by the current tick count. Its reply is plain "iseexport:" plus the
				// message and is not encrypted.
				if (c.Class.FullName == "sylevo.bookmaker5.command.ISEExport") {
					c.Storage = this.Storage.GetNewInstance();
					c.Storage.UserID = this.UserID;
					c.Storage.Language = this.User.Language;

					c.SetParameter("ISEExportID", this.Server.Config.GetValue("iseexportid"));
					c.SetParameter("LogFileName", this.Server.Root + "\\log\\export-ise-" + DateTime.Now.Ticks.ToString() + ".log");
					if (!StringUtil.IsEmpty(this.Server.Config.GetValue("iseexporturl"))) {
						c.SetParameter("ExportUrl", this.Server.Config.GetValue("iseexporturl"));
					}
					this.server.Log.Log("[" + this.SessionID + "]: executing " + c.GetLogEntry(), this.UserID);
					c.Execute();
					c.ServerNow = DateTime.Now;

					if (c.State == CommandState.Error) {
						this.server.Log.Log("[" + this.SessionID + "]: error executing '" + c.GetLogEntry() + "': " + c.Message + "'", this.UserID);

					}

					return "iseexport:" + c.Message;
				}

				// Runs like the export, with a plain, unencrypted "checklimits: " reply.
				if (c.Class.FullName == "sylevo.bookmaker5.command.CheckLimits") {
					this.server.Log.Log("[" + this.SessionID + "]: executing " + c.GetLogEntry(), this.UserID);

					c.Storage = this.Storage.GetNewInstance();
					c.Storage.UserID = this.UserID;
					c.Storage.Language = this.User.Language;

					c.Execute();
					c.ServerNow = DateTime.Now;

					if (c.State == CommandState.Error) {
						this.server.Log.Log("[" + this.SessionID + "]: error executing '" + c.GetLogEntry() + "': " + c.Message + "'", this.UserID);

					}
					return "checklimits: " + c.Message;
				}

				// These refresh the live time, and they start the timer only for that one user
				// type. They reply with ToByteArray, not ToClientByteArray.
				if (c.Class.FullName == "sylevo.bookmaker5.command.UpdateLastLiveUpdate" || c.Class.FullName == "sylevo.bookmaker5.command.GetLiveData") {
					lastLiveRequest = DateTime.Now;
					if (!this.timer.Enabled && this.User.GetType().FullName == "sylevo.bookmaker5.data.User") {
						this.timer.Start();
					}

					this.server.Log.Log("[" + this.SessionID + "]: executing " + c.GetLogEntry(), this.UserID);

					c.Storage = this.Storage.GetNewInstance();
					c.Storage.UserID = this.UserID;
					c.Storage.Language = this.User.Language;

					c.Execute();
					c.ServerNow = DateTime.Now;

					if (c.State == CommandState.Error) {
						this.server.Log.Log("[" + this.SessionID + "]: error executing '" + c.GetLogEntry() + "': " + c.Message + "'", this.UserID);

					}
					return System.Convert.ToBase64String(this.crypto.EncryptBytes(c.ToByteArray("input", "wishtostop", "progress", "progressmax", "anonymousaccess", "storage", "session"), sessionKey));
				}


				// Each of these runs on a new storage and skips the counter and anonymous checks.
				if (c.Class.FullName == "sylevo.bookmaker5.command.GetPlayableGamesOddTV"
					|| c.Class.FullName == "sylevo.bookmaker5.command.GetPlayableGamesLive"
					|| c.Class.FullName == "sylevo.bookmaker5.command.DownloadMemos"
					|| c.Class.FullName == "sylevo.bookmaker5.command.ReloadSettings"
					|| c.Class.FullName == "sylevo.bookmaker5.command.LiveGameUpdater"
					|| c.Class.FullName == "sylevo.bookmaker5.command.ReloadLiveData"
					|| c.Class.FullName == "sylevo.bookmaker5.command.LiveInfoReport"
					|| c.Class.FullName == "sylevo.bookmaker5.command.GetClientLiveData"
					|| c.Class.FullName.StartsWith("sylevo.bookmaker5.command.risk.")
					) {
					this.server.Log.Log("[" + this.SessionID + "]: executing " + c.GetLogEntry(), this.UserID);

					c.Storage = this.Storage.GetNewInstance();
					c.Storage.UserID = this.UserID;
					c.Storage.Language = this.User.Language;

					c.Execute();
					c.ServerNow = DateTime.Now;

					if (c.State == CommandState.Error) {
						this.server.Log.Log("[" + this.SessionID + "]: error executing '" + c.GetLogEntry() + "': " + c.Message + "'", this.UserID);

					}

					return System.Convert.ToBase64String(this.crypto.EncryptBytes(c.ToByteArray("input", "wishtostop", "progress", "progressmax", "anonymousaccess", "storage", "session"), sessionKey));
				}

				// These two only get extra setup and then continue through the general path below.
				if (c.Class.FullName == "sylevo.bookmaker5.command.OddCalculator") {
					c.SetParameter("CalcClassName", this.Server.Config.GetValue("calcoddsclass"));
				}
				else if (c.Class.FullName == "sylevo.bookmaker5.command.SaveLiveObject") {
					lastLiveRequest = DateTime.Now;
					if (!this.timer.Enabled && this.User.GetType().FullName == "sylevo.bookmaker5.data.User") {
						this.timer.Start();
					}
				}

				// The general path runs on the session's shared storage.
				c.Storage = this.storage;

				// check requestID
				if (c.ClientCounter <= this.lastRequestID) {
					c.State = CommandState.Error;
					c.Message = "Illegal request";
					this.server.Log.Log("[" + this.SessionID + "]: illegal request: requestid not accepted", this.UserID);
				} else {
					this.lastRequestID = c.ClientCounter;
					// Commands allowed for anonymous access are refused on an authenticated
					// session.
					if (c.AnonymousAccess) {
						c.State = CommandState.Error;
						c.Message = "Request not allowed";
					} else {
						this.server.Log.Log("[" + this.SessionID + "]: executing " + c.GetLogEntry(), this.UserID);

						c.Execute();
						c.ServerNow = DateTime.Now;

						if (c.State == CommandState.Error) {
							this.server.Log.Log("[" + this.SessionID + "]: error executing '" + c.GetLogEntry() + "': " + c.Message + "'", this.UserID);
						} else if (c.Class.FullName == "sylevo.bookmaker5.command.ReloadSettings") {
							this.outdated = false;
						}
					}
				}

				// Set even when the command failed, so the client learns to reload.
				if (this.outdated) {
					c.ServerError = ServerError.SessionOutdated;
				}

				return System.Convert.ToBase64String(this.crypto.EncryptBytes(c.ToClientByteArray("input", "wishtostop", "progress", "progressmax", "anonymousaccess", "storage", "session"), sessionKey));
			}

			// Reached when deserialization gives null.
			return this.crypto.Encrypt("bad request", sessionKey);
		}
		/// <summary>
		/// The XML variant: the root element name selects the command class, and fields are filled
		/// from the document.
		/// </summary>
		public virtual string ProcessString(string s) {
			// first decrypt string
			string decryptedString;
			try {
				decryptedString = this.Crypto.Decrypt(s, sessionKey);

				this.parser.Xml = decryptedString;
			} catch {
				return this.Crypto.Encrypt("Illegal request");
			}

			this.LastRequestDate = DateTime.Now;

			// generate Command
			Class commandClass = this.Factory.GetClass(this.parser.DocumentElement.Name);
			Command c = commandClass != null ? (Command)commandClass.NewObject() : null;
			if (c != null) {
				c.Class.FillObject(this.parser.DocumentElement, c, "storage");
				this.Server.FillDependencies(c);
				this.Storage.UserID = this.UserID;
				this.Storage.Language = this.User.Language;

				// check wether this is a livegame - running game and if so, save the last request time

				if (c.Class.FullName == "sylevo.bookmaker5.command.report.LiveInfoReport") {
					int gameid = (int)c.GetParameter("GameID");
					if (liveGames.Contains(gameid))
						liveGames.Remove(gameid);

					liveGames.Add(gameid, DateTime.Now);

					if (!timer.Enabled) {
						timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
						timer.Start();
					}
				}

				c.Session = this;

				if (c.Class.FullName == "sylevo.bookmaker5.command.ISEExport") {
					c.Storage = this.Storage.GetNewInstance();
					c.Storage.UserID = this.UserID;
					c.Storage.Language = this.User.Language;

					c.SetParameter("ISEExportID", this.Server.Config.GetValue("iseexportid"));

					this.server.Log.Log("[" + this.SessionID + "]: executing " + c.GetLogEntry());
					c.Execute();
					c.ServerNow = DateTime.Now;

					if (c.State == CommandState.Error) {
						this.server.Log.Log("[" + this.SessionID + "]: error executing '" + c.GetLogEntry() + "': " + c.Message + "'");
					}

					return "iseexport:" + c.Message;
				}
				
				if (c.Class.FullName == "sylevo.bookmaker5.command.CheckLimits") {
					this.server.Log.Log("[" + this.SessionID + "]: executing " + c.GetLogEntry());

					c.Storage = this.Storage.GetNewInstance();
					c.Storage.UserID = this.UserID;
					c.Storage.Language = this.User.Language;

					this.server.Log.Log("[" + this.SessionID + "]: executing " + c.GetLogEntry());

					c.Execute();
					c.ServerNow = DateTime.Now;

					if (c.State == CommandState.Error) {
						this.server.Log.Log("[" + this.SessionID + "]: error executing '" + c.GetLogEntry() + "': " + c.Message + "'");

					}
					return "checklimits: " + c.Message;
				}

				// The checks below match those in ProcessStringNew; on success the run time is
				// also logged.
				c.Storage = this.storage;

				// check requestID
				if (c.ClientCounter <= this.lastRequestID) {
					c.State = CommandState.Error;
					c.Message = "Illegal request";
					this.server.Log.Log("illegal request: requestid not accepted");
				} else {
					this.lastRequestID = c.ClientCounter;
					if (c.AnonymousAccess) {
						c.State = CommandState.Error;
						c.Message = "Request not allowed";
					} else {
						this.server.Log.Log("[" + this.SessionID + "]: executing " + c.GetLogEntry());

						DateTime start = DateTime.Now;

						c.Execute();
						c.ServerNow = DateTime.Now;

						if (c.State == CommandState.Error) {
							this.server.Log.Log("[" + this.SessionID + "]: error executing '" + c.GetLogEntry() + "': " + c.Message + "'");
						} else {
							this.server.Log.Log("[" + this.SessionID + "]: finished '" + c.GetLogEntry() + "';" + (DateTime.Now - start).ToString());
						}
					}
				}

				if (this.outdated) {
					c.ServerError = ServerError.SessionOutdated;
				}

				c.ServerNow = DateTime.Now;
				return this.Crypto.Encrypt(c.ToString("input", "wishtostop", "progress", "progressmax", "anonymousaccess", "storage", "session"), sessionKey);
			}

			return this.crypto.Encrypt("bad request", sessionKey);
		}
	}

	/// <summary>
	/// Serves requests before logon, using the command instances prepared by InitCommands.
	/// </summary>
	public class AnonymousSession: Session {
		protected Session authenticatedSession;

		public bool Authenticated {
			get {
				return (this.authenticatedSession != null);
			}
		}

		public Session AuthenticatedSession {
			get {
				return this.authenticatedSession;
			}
		}

		public AnonymousSession(homegrown.server.Server s) : base(s) {

		}

		public override string ProcessString(string s) {
			// Decryption sits outside the try, so its exceptions reach the caller. Only an XML
			// parse failure returns "Session expired", encrypted without a key, and Client maps
			// that to SessionNotFound.
			string decryptedString = this.Crypto.Decrypt(s, this.SessionKey);

			try {
				this.parser.Xml = decryptedString;
			} catch {
				return this.Crypto.Encrypt("Session expired");
			}

			// The command is looked up by root element name, so InitCommands must have run first.
			Command c = (Command)this.Commands[this.parser.DocumentElement.Name];
			if (c != null) {
				this.Server.FillDependencies(c);
				// Any command that needs login is refused with SessionNotFound, which tells the
				// client to log on again.
				if (!c.AnonymousAccess) {
					c.State = CommandState.Error;
					c.Message = "Request not allowed";
					c.ServerError = ServerError.SessionNotFound;
				} else {
					c.Class.FillObject(this.parser.DocumentElement, c, "storage");
					c.Storage = this.Storage;
					c.Session = this;
					if (c.GetType().FullName == "sylevo.bookmaker5.command.Logon") {
						c.SetParameter("ClientIP", this.IP);
					}

					this.Server.Log.Log(homegrown.server.Server.FormatLogMessage("CMD", "anonymous", 0, this.IP, String.Format("executing {0}", c.GetLogEntry())), "anonymous");

					c.Execute();

					// when we successfully logged on, create an authenticated session for real commands
					if (c.GetType().IsSubclassOf(System.Type.GetType("homegrown.server.LogonCommand")) && (c.State == CommandState.Finished && c.Result.Count > 0)) {
						LogonCommand lc = (LogonCommand)c;
						authenticatedSession = this.Server.NewSession();
						authenticatedSession.UserID = lc.Username;
						authenticatedSession.User = (IUser)lc.Result[0];
						lc.SessionID = authenticatedSession.SessionID;
						lc.SessionKey = authenticatedSession.SessionKey;
						this.Server.Log.Log(homegrown.server.Server.FormatLogMessage("SES", authenticatedSession.SessionID, 0, this.IP, "logged on " + lc.Username), lc.Username);
					}

					if (c.State == CommandState.Error) {
						this.Server.Log.Log(homegrown.server.Server.FormatLogMessage("CMD", "anonymous", 0, this.IP, String.Format("error executing {0}: {1}", c.GetLogEntry(), c.Message)), "anonymous", homegrown.text.LoggerLevel.Error);
					}
				}

				// Encrypted with this anonymous session's key, not with the new session's key.
				return this.Crypto.Encrypt(c.ToString("wishtostop", "progress", "progressmax", "anonymousaccess", "storage"), this.SessionKey);
			}

			return this.Crypto.Encrypt("bad request", this.SessionKey);
		}
	}
}
