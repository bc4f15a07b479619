/*
 * Makes WebClient requests use a configurable timeout in milliseconds, 1000 by default, set on
 * every request the base class creates.
 */
using System;
using System.Net;

namespace homegrown.net {
	public class TimeoutWebClient : WebClient {
		private int timeout = 1000;

		public int Timeout {
			get { return this.timeout; }
			set { this.timeout = value; }
		}

		protected override WebRequest GetWebRequest(Uri address) {
			WebRequest webRequest = base.GetWebRequest(address);
			webRequest.Timeout = this.timeout;
			return webRequest;
		}
	}
}
