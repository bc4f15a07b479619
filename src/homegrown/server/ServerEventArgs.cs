/*
 * Carries the text message that Server.RaiseServerEvent passes to ServerEvent handlers; the
 * message can still be changed after construction.
 */
#region Using directives

using System;

#endregion

namespace homegrown.server {

	public class ServerEventArgs : System.EventArgs {
		private string message;

		public string Message {
			get { return this.message; }
			set { this.message = value; }
		}

		public ServerEventArgs(string m) {
			this.message = m;
		}
	}
}
