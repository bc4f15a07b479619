/*
 * Runs one command at a time against a server and writes the server's reply back into the same
 * command object. ExecuteCommand serializes the command, encrypts it with the session key through
 * the subclass's GetCrypto, and sends it through the abstract SendCommand. It then decrypts the
 * reply and parses it into the command. A finished logon command leaves the session id, session
 * key and user behind, and every later request is encrypted with that key. The working flag turns
 * away a second call while one is still running.
 */
using System;
using homegrown.command;
using homegrown.cryptography;
using homegrown.reflection;
using homegrown.text;
using homegrown.xml;

namespace homegrown.server {
	public abstract class Client {
		protected string sessionID;

		protected string sessionKey;

		/// <summary>
		/// Both GetCommand and InitCommands resolve classes through this factory, which starts out
		/// as the global one.
		/// </summary>
		private Factory factory = Factory.GlobalFactory;

		private CommandList commands = new CommandList();

		/// <summary>
		/// Raised once per sent command and copied into ClientCounter; Session rejects any counter
		/// not greater than the last one it accepted.
		/// </summary>
		protected int requestCount;

		/// <summary>
		/// Set while a request is in flight and cleared on each return path after that.
		/// </summary>
		protected bool working;

		private IUser user;

		protected Logger log;

		public homegrown.text.Logger Logger {
			get {
				return this.log;
			}
			set {
				this.log = value;
			}
		}

		public virtual void Log(string message) {
			// Without a logger that has a non-empty file name, the message is dropped.
			if (this.log != null && this.log.FileName != null && this.log.FileName.Length > 0) {
				if (user != null) {
					this.log.Log(message, user.ID.ToString());
				} else {
					this.log.Log(message);
				}
			}
		}

		protected Client() {
		}

		public CommandList Commands {
			get {
				return this.commands;
			}
		}

		public IUser User {
			get {
				return user;
			}
			set {
				this.user = value;
			}
		}

		protected abstract Crypto GetCrypto();

		public abstract string SendCommand(string s);

		/// <summary>
		/// Returns null for a name the factory does not know; a known class that is not a Command
		/// fails the cast.
		/// </summary>
		public Command GetCommand(string name) {
			Class c = this.factory.GetClass(name);
			if (c != null) {
				return (Command)c.NewObject();
			}

			return null;
		}

		public Factory Factory {
			get {
				return factory;
			}
			set {
				this.factory = value;
			}
		}

		/// <summary>
		/// Each class flagged as a server command in any library of the factory adds one fresh
		/// instance to the list.
		/// </summary>
		public void InitCommands() {
			// first clear it
			this.commands.Clear();

			// now fill it with overwritten commands
			for (int l = 0; l < this.factory.Libraries.Count; l++) {
				for (int c = 0; c < this.factory.Libraries[l].Classes.Count; c++) {
					if (this.factory.Libraries[l].Classes[c].IsServerCommand) {
						Command cmd = (Command)this.factory.Libraries[l].Classes[c].NewObject();
						this.commands.Add(cmd);
					}
				}
			}
		}

		public virtual void ExecuteCommand(Command c) {
			if (this.working) {
				c.State = homegrown.command.CommandState.Error;
				c.Message = "Es wird bereits eine Anfrage bearbeitet";

				return;
			}

			this.working = true;

			this.requestCount++;
			c.ClientCounter = this.requestCount;
			c.State = CommandState.Pending;

			DateTime start = DateTime.Now;

			string s = c.ToString("Progress", "ProgressMax", "AnonymousAccess", "Message", "State", "Storage", "WishToStop", "Result");
			Document t = new Document();

			// Before a logon the session key is still null.
			s = this.GetCrypto().Encrypt(s, this.sessionKey);

			string response = "";

			// A send exception is only logged and leaves the response empty, so the caller sees
			// the empty-reply error below.
			try {
				response = this.SendCommand(s);
			} catch (Exception ex) {
				if (this.log != null) {
					this.log.Log("Error while logging on", ex);
				}
			}

			if (StringConverter.IsEmpty(response)) {
				c.State = homegrown.command.CommandState.Error;
				c.Message = "Leere Antwort vom Server";
				this.working = false;
				return;
			}

			try {
				start = DateTime.Now;

				string decrypted = this.GetCrypto().Decrypt(response, this.sessionKey);

				c.Parse(decrypted);

				TimeSpan decryptTime = DateTime.Now - start;

			} catch (System.Security.Cryptography.CryptographicException) {
				// if this fails as well
				try {
					this.sessionKey = null;
					this.sessionID = null;
					string decrypted = this.GetCrypto().Decrypt(response, null);
					c.State = CommandState.Error;
					c.Message = decrypted;
					switch (decrypted) {
						case "Session expired":
							c.ServerError = ServerError.SessionNotFound;
							break;
					}
					this.working = false;
				} catch {
					c.State = CommandState.Error;
					c.Message = "Ungültiges Format";
					this.working = false;
					return;
				}
			} catch (Exception) {
				c.State = CommandState.Error;
				c.Message = "Ungültiges Format";
				this.working = false;
				return;
			}

			// save sessionid and -key when we logged on
			if (c.GetType().IsSubclassOf(System.Type.GetType("homegrown.server.LogonCommand")) && (c.State == CommandState.Finished)) {
				LogonCommand lc = (LogonCommand)c;
				this.sessionID = lc.SessionID;
				this.sessionKey = lc.SessionKey;
				this.User = (IUser)lc.Result[0];
			}

			this.working = false;
		}
	}
}
