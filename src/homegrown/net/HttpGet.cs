/*
 * Downloads a URL with HttpWebRequest as a command and streams the body in 4096-byte chunks. The
 * bytes go to the file named by SaveAs, or else to memory, from where they are copied into
 * Response. Progress is reported against the Content-Length header when it has a positive value;
 * otherwise only a pending state is raised. Web errors are wrapped in a NetException with a coarse
 * state, and every error raised is also kept in the Exception property.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;


using homegrown.command;
using homegrown.util;

namespace homegrown.net
{
	public class HttpGet : Command
	{

		
		/// <summary>
		/// -1 leaves the request's default redirect limit untouched; Execute applies any other
		/// value.
		/// </summary>
		private int maximumRedirects = -1;
		/// <summary>
		/// In seconds: Execute multiplies it by 1000, so the default 30 becomes a 30000 ms request
		/// timeout.
		/// </summary>
		private int timeout = 30;

		private string url;
		private string downloadingMessage = "Loading data...";

		private byte[] response;
		private Exception exception;

		/// <summary>
		/// specify this the file name you want the webfile to be saved as. if do not specify, Response will have
		/// the data downloaded.
		/// </summary>
		private string saveAs;

		public HttpGet():base(){}

		public string SaveAs
		{
			get
			{
				return saveAs;
			}
			set
			{
				saveAs=value;
			}
		}

		/// <summary>
		/// this message will be displayed through the CommandProgress UI if the downloadin time
		/// is not known. otherwise a progressbar will be displayed.
		/// </summary>
		public string DownloadingMessage
		{
			get
			{
				return downloadingMessage;
			}
			set
			{
				downloadingMessage=value;
			}
		}

		public byte[] Response
		{
			get
			{
				return response;
			}
			set
			{
				response=value;
			}
		}
		
		public string Url
		{
			get
			{
				return url;
			}
			set
			{
				url=value;
			}
		}

		public int MaximumRedirects
		{
			get
			{
				return maximumRedirects;
			}
			set
			{
				maximumRedirects=value;
			}
		}

		public int Timeout
		{
			get
			{
				return timeout;
			}
			set
			{
				timeout=value;
			}
		}

		public Exception Exception
		{
			get
			{
				return exception;
			}
			set
			{
				exception=value;
			}
		}

		
		
		/// <summary>
		/// A non-empty SaveAs creates or overwrites that file; otherwise a MemoryStream buffers the
		/// body until it is copied into Response.
		/// </summary>
		private Stream getTargetStream()
		{
			if(!homegrown.util.StringUtil.IsEmpty(saveAs))
				return new FileStream(saveAs,FileMode.Create);
			else 
				return new MemoryStream();
		}

		/// <summary>
		/// Loads a Url.
		/// </summary>
		public override void Execute() {
			HttpWebResponse response = null;
			Stream stream = null;
			Stream target = null;
			try{
				RaisePendingEvent(downloadingMessage);
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.UserAgent="Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";

		
				string delimString = Guid.NewGuid().ToString().Replace("-","");
			
				request.Method= "GET" ;
				request.Timeout=Timeout*1000;
				if(maximumRedirects!=-1)
					request.MaximumAutomaticRedirections=maximumRedirects;

				response = (HttpWebResponse)request.GetResponse();
				stream  = response.GetResponseStream();
		
				string contentlen=response.Headers["Content-Length"];
				// With -1 the size is treated as unknown: only the pending event is raised, and
				// the length>0 checks below suppress every progress event.
				int length= homegrown.util.StringUtil.ToInt32(response.Headers["Content-Length"],-1);
				if(length==-1)
				{
					RaisePendingEvent();
				}
				else
					progressMax=length;
				byte[] Buffer = new byte[4096];
				

				int len = stream.Read(Buffer,0,4096);			
		
				// i is the running byte total. Assuming full reads, a 10000-byte body reports
				// 4096, 8192 and 10000, then 10000 again after the final zero-length read.
				int i=len;
				if(length>0)
					RaiseProgressedEvent(i);
				target=getTargetStream();
				while(len > 0)
				{
					target.Write(Buffer,0,len);
					len = stream.Read(Buffer,0,4096);
					i+=len;
					if(length>0)
						RaiseProgressedEvent(i);
				}
				stream.Close();
				if(stream!=null)
					stream.Dispose();
				if(homegrown.util.StringUtil.IsEmpty(saveAs))
				{
					// Only the in-memory case copies the buffered bytes into Response, and it
					// rewinds first because writing left the position at the end.
					this.response=new byte[target.Length];
					target.Position=0;
					target.Read(this.response,0,this.response.Length);
				}
				target.Close();
				if(target!=null)
					target.Dispose();
				

				RaiseFinishedEvent();
			}
			catch(WebException e)
			{
				// Statuses other than receive failure, send failure and timeout stay Unknown.
				NetExceptionState state= NetExceptionState.Unknown;
				switch(e.Status)
				{
					
					case WebExceptionStatus.ReceiveFailure:
						state=NetExceptionState.RecieveFailure;
						break;
					case WebExceptionStatus.SendFailure:
						state=NetExceptionState.SendFailure;
						break;
					case WebExceptionStatus.Timeout:
						state=NetExceptionState.Timeout;
						break;

				}
				RaiseErrorEvent(new NetException(e.Message,state,e));

			}
				
			catch(Exception e)
			{
				RaiseErrorEvent(e);
			}
			finally
			{
				if(target!=null)
					target.Close();
				if(stream!=null)
					stream.Close();
				if(response!=null)
					response.Close();
			}
			

		}
		public override  void Stop()
		{

		}
		

		protected override void RaiseErrorEvent(Exception e)
		{
			base.RaiseErrorEvent(e);
			exception=e;
		}
	}

}
