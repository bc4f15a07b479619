/*
 * Command base that carries the logon input (username and password) and the resulting session ID
 * and key as public properties. The session fields and the Type value are protected, so subclasses
 * can set them directly.
 */
#region Using directives

using System;
using homegrown.data;

#endregion

namespace homegrown.server {

	public abstract class LogonCommand : Command {
		string username;
		string password;
		protected string sessionID;
		protected string sessionKey;
		protected object type;
		
		#region :: Properties ::

		public virtual object Type {
			get {return this.type;}
			set {this.type = value;}
		}

		public string Username {
			get { return this.username; }
			set { this.username = value; }
		}

		public string Password {
			get { return this.password; }
			set { this.password = value; }
		}

		public string SessionID {
			get { return this.sessionID; }
			set { this.sessionID = value; }
		}

		public string SessionKey {
			get { return this.sessionKey; }
			set { this.sessionKey = value; }
		}

		#endregion
	}
}
