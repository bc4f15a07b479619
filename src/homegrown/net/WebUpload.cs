/*
 * Uploads Content to UploadUrl as a single HTTP PUT, reporting pending, started, progress,
 * finished and error through the Command events. Content must be set before Execute. It is copied
 * into a memory stream, then written to the request stream in 2048-byte chunks. Any exception,
 * such as a null Content or a non-HTTP URL, becomes an error event rather than being thrown.
 */
using System;
using System.IO;
using System.Net;

using homegrown.command;

namespace homegrown.net {
	public class WebUpload : Command {
		private string fileName;
		private string uploadUrl = "";

		private CookieContainer cookies;
		private ICredentials credentials;

		private HttpWebResponse response;

		private byte[] content;

		public byte[] Content {
			get { return this.content; }
			set { this.content = value; }
		}

		public string FileName {
			get { return this.fileName; }
			set { this.fileName = value; }
		}

		public string UploadUrl {
			get { return this.uploadUrl; }
			set { this.uploadUrl = value; }
		}

		public override void Stop() {
		}

		public override void Execute() {
			try {
				this.RaisePendingEvent("Preparing data...");
				HttpWebRequest req = WebRequest.Create(this.uploadUrl) as System.Net.HttpWebRequest;
				if(this.cookies != null) {
					req.CookieContainer = this.cookies;
				}
				if(this.credentials != null) {
					req.Credentials = this.credentials;
				}
				req.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
				req.ContentType = "multipart/form-data; boundary=" + Guid.NewGuid().ToString().Replace("-", "");
				req.Method = "PUT";

				MemoryStream buffer = new MemoryStream();
				StreamWriter writer = new StreamWriter(buffer);

				buffer.Write(this.content, 0, this.content.Length);
				writer.Flush();

				// A value of -1 means the request never times out.
				req.Timeout = -1;
				req.ContentLength = buffer.Length;

				this.RaiseStartedEvent(Convert.ToInt32(buffer.Length), "Uploading...");

				Stream requestStream = req.GetRequestStream();

				byte[] tmpBytes = new byte[2048];

				buffer.Position = 0;

				int bytesRead = buffer.Read(tmpBytes, 0, tmpBytes.GetLength(0));
				int totalBytes = 0;

				while(bytesRead > 0) {
					totalBytes = totalBytes + bytesRead;
					requestStream.Write(tmpBytes, 0, bytesRead);
					// Reports the running total; for 5000 bytes this gives 2048, 4096, then 5000.
					this.RaiseProgressedEvent(totalBytes);
					bytesRead = buffer.Read(tmpBytes, 0, tmpBytes.GetLength(0));
				}
				this.RaiseFinishedEvent();

				buffer.Close();
				requestStream.Close();

				// For an error status, HttpWebRequest.GetResponse throws WebException, which is
				// reported through RaiseErrorEvent.
				this.response = req.GetResponse() as HttpWebResponse;
				if (this.response != null)
					this.response.Close();

			} catch(Exception x) {
				this.RaiseErrorEvent(x);
			}
		}

	}
}
