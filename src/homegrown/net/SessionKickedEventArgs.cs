/*
 * Event data naming the user whose session was kicked and the reason; both are set by the
 * constructor and exposed read-only.
 */
using System;
using System.Web;

namespace homegrown.net
{
	public class SessionKickedEventArgs : EventArgs
	{
		public SessionKickedEventArgs(int userId, string reason)
		{
			this.userId = userId;
			this.reason = reason;
		}
		
		public int UserId
		{
			get { return userId; }
		}
		
		public string Reason
		{
			get { return reason; }
		}
				
		private int userId;
		private string reason;
	}
}
