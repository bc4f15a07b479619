using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Web;
using homegrown.command;
using homegrown.text;
using homegrown.util;

namespace homegrown.net
{
	/// <summary>
	/// Background command that posts AdditionalFields, plus Content as a file part when present, to
	/// UploadUrl, and keeps the server's reply as text.
	/// </summary>
	public class HttpPost : Command
	{

		string fileName;
		string fieldName;
		string uploadUrl="";
		NamedStringList additionalFields=new NamedStringList();
		bool useExpect100Continue=true;
		string referer;
		CookieContainer cookies;
		ICredentials credentials;
		HttpWebResponse response;

		string requestText="";

		string res;
		byte[] content;
		public string Referer
		{
			get
			{
				return referer;
			}
			set
			{
				referer=value;
			}
		}

		public bool UseExpect100Continue
		{
			get
			{
				return useExpect100Continue;
			}
			set
			{
				useExpect100Continue=value;
			}
		}

		/// <summary>
		/// key-value pair of fields that will be uploaded. This is needed when you want to upload a
		/// file and some other fields.
		/// </summary>
		public NamedStringList AdditionalFields
		{
			get
			{
				return additionalFields;
			}
		}


		public string Response
		{
			get
			{
				return res;
			}
			set
			{
				res=value;
			}
		}
	
		/// <summary>
		/// Specifies the content of the file to be uploaded.
		/// </summary>
		public byte[] Content
		{
			get
			{
				return content;
			}
			set
			{
				content=value;
			}
		}

		/// <summary>
		/// Specifies name of the dynamic field that will contain the uploaded file's content or value.
		/// The field 'name' attribute used when uploading a file and fields with the upload control
		/// 
		/// You can write something like
		/// 
		/// <input type=file name=yourname>
		/// 
		/// then you should set FieldName=yourname
		/// </summary>
		public string FieldName
		{
			get
			{
				return fieldName;
			}
			set
			{
				this.fieldName=value;
			}
		}

		/// <summary>
		/// Specifies the name of the file that is stored remotely. Filename is the actual name of the file when 
		/// uploading a file through an <input type=file name=yourname>. It is the name of the file when you
		/// are browsing for a file to upload.
		/// </summary>
		public string FileName
		{
			get
			{
				return fileName;
			}
			set
			{
				this.fileName=value;
			}
		}

		/// <summary>
		/// Specifies the URL that this will target for Posting
		/// </summary>
		public string UploadUrl
		{
			get
			{
				return uploadUrl;
			}
			set
			{
				this.uploadUrl=value;
			}
		}

		public override void Stop()
		{
		}

		/// <summary>
		/// Returns the status code sent by the server
		/// </summary>
		/// <returns></returns>
		public HttpStatusCode GetResponseStatusCode()
		{
			// Before Execute or after a failed request there is no response, so BadRequest stands
			// in as the status.
			if(response==null)
				return HttpStatusCode.BadRequest;
			return response.StatusCode;
		}

		/// <summary>
		/// Returns the content type of the resulting response from the server.
		/// </summary>
		/// <returns></returns>
		public string GetResponseContentType()
		{
			if(response==null)
				return null;
			return response.ContentType;
		}

		public string PostData
		{
			get
			{
				return requestText;
			}
		}

		/// <summary>
		/// Post some data to a url.
		/// </summary>
		public override void Execute()
		{

			// Expect100Continue is a process-wide setting; it is saved here and restored after the
			// try/catch so other requests keep their behaviour.
			bool oldExpectVal=ServicePointManager.Expect100Continue;

			try
			{
				ServicePointManager.Expect100Continue=this.useExpect100Continue;

				RaisePendingEvent("Preparing data...");

				HttpWebRequest fileReq = (HttpWebRequest) WebRequest.Create(uploadUrl);

				if(this.cookies!=null)
					fileReq.CookieContainer=cookies;

				if(this.credentials!=null)
					fileReq.Credentials=this.credentials;

				fileReq.UserAgent="Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
		
				string delimString = Guid.NewGuid().ToString().Replace("-","");
				
				// An empty or null Content sends a urlencoded form; any bytes switch to multipart.
				bool isFile = (content!=null && content.Length>0);

				// The boundary is a dash-free GUID, 32 hex characters, written between the parts
				// below.
				fileReq.ContentType=isFile?"multipart/form-data; boundary=" + delimString:"application/x-www-form-urlencoded";
				
				fileReq.Method= "POST" ;
				if(!StringUtil.IsEmpty(referer))
					fileReq.Referer=referer;

				string delimiter="\r\n";
				MemoryStream memStream = new MemoryStream();
				StreamWriter sw = new StreamWriter(memStream);			
				//Add fields to the form request
				int i;
				if(additionalFields!=null && additionalFields.Count>0)
				{
					for(i=0;i<additionalFields.Count;i++)
					{
						if(isFile)
						{
							sw.Write("--" + delimString + delimiter);
							sw.Write(string.Format("Content-Disposition: form-data; name=\"{0}\"{1}{1}",additionalFields.GetName(i),delimiter));
							sw.Write(additionalFields[this.additionalFields.GetName(i)] + delimiter);
						}
						else
						{
							sw.Write(HttpUtility.UrlEncode(additionalFields.GetName(i)));
							sw.Write("=");
							sw.Write(HttpUtility.UrlEncode(additionalFields[this.additionalFields.GetName(i)]));
							// Pairs are joined by '&' with none after the last; names and values
							// are URL-encoded.
							if(i+1<additionalFields.Count)
							{
								sw.Write("&");
							}
						}
					}
				}
				if(isFile)
				{
					//serialize file to the form
					sw.Write("--" + delimString + delimiter);
					sw.Write("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"{2}",this.fieldName,this.fileName,delimiter);
					sw.Write("Content-Type: application/octet-stream" + delimiter + delimiter);
					// Flush the writer before writing raw bytes to the same stream, otherwise
					// buffered header text would land after the file content.
					sw.Flush();
					
					memStream.Write(this.content ,0,this.content.Length);
					sw.Write(delimiter);
					// The closing boundary carries a trailing "--" to end the multipart body.
					sw.Write("--{0}--{1}",delimString,delimiter);
				}
				sw.Flush();

				//Set the http request header fields
				fileReq.ContentLength = memStream.Length;
				
				// The total byte count sets the progress maximum; Convert.ToInt32 throws if the
				// body is larger than int.MaxValue.
				RaiseStartedEvent(Convert.ToInt32(memStream.Length),"Uploading...");
				
				Stream requestStream = fileReq.GetRequestStream();
				byte[] fileData = new byte[2048];

				// Rewind the in-memory body before copying it to the request in 2048-byte chunks.
				memStream.Position = 0;
				int bytesRead = memStream.Read(fileData, 0,fileData.GetLength(0));
								
				int j=0;
				while (bytesRead > 0)
				{
					j+=bytesRead;
					//Read and deliver file piecewise
					requestStream.Write(fileData, 0, bytesRead);
					RaiseProgressedEvent(j);
					bytesRead = memStream.Read(fileData, 0,fileData.GetLength(0));
				}
				// This first finished event marks the end of the upload; the second, below,
				// carries the server reply.
				RaiseFinishedEvent();
				memStream.Close();
				requestStream.Close();


				response = (HttpWebResponse) fileReq.GetResponse();

				Stream responseStream =  response.GetResponseStream();

				// The reply is decoded as UTF-8, whatever charset the server declares.
				StreamReader responseStreamReader= new StreamReader(responseStream, Encoding.UTF8);
				char[] buffer = new char[256];
				int count= responseStreamReader.Read(buffer, 0, 256);
				StringBuilder sb = new StringBuilder();
				while (count > 0)
				{
					sb.Append(new string(buffer, 0, count));
					count= responseStreamReader.Read(buffer, 0, 256);

				}
				responseStreamReader.Close();
				res = sb.ToString();
				RaiseFinishedEvent(res);
			}
			catch(Exception e)
			{
				RaiseErrorEvent(e);
			}

			ServicePointManager.Expect100Continue=oldExpectVal;
		}

	}
}
