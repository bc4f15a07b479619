/*
 * Downloads DownloadUrl synchronously on the calling thread through WebDownload. It passes
 * progress to ProgressCallback and the resulting bytes to CompleteCallback.
 */
using System;

namespace homegrown.net
{
	public class DownloadThread
	{
		public event DownloadCompleteHandler	CompleteCallback;
		public event DownloadProgressHandler	ProgressCallback;

		private String downloadUrl = "";
		public String DownloadUrl
		{
			get{return downloadUrl;}
			set{downloadUrl = value;}
		}

		public DownloadThread(){}

		public void Download()
		{
			// Nothing is downloaded unless a completion handler is attached and the URL is not
			// empty.
			if(CompleteCallback != null && DownloadUrl != "")
			{
				WebDownload w = new WebDownload();
				byte[] b = w.Download(DownloadUrl, ProgressCallback);
				CompleteCallback(b);
			}
		}

	}
}
