/*
 * Sends URL-encoded form data by HTTP POST and reads back either the status code or the body, and
 * checks whether a URL answers 200 OK. SendPostRequest writes the body and returns the request
 * without reading any reply; the two *_PostRequest methods call it, then call GetResponse and
 * close the response in finally.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Web;

namespace homegrown.net
{
#region class "HttpUtil"
	public class HttpUtil
	{
		public static HttpWebRequest SendPostRequest(string url, string urlEncodedData)
		{
			HttpWebRequest request = null;
			Stream stream = null;
			
			try
			{
				// create request
				request = WebRequest.Create(url) as HttpWebRequest;
				request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
				request.ContentType = "application/x-www-form-urlencoded";
				request.Method = "POST";
				
				// write data to request buffer
				byte[] sendData = Encoding.UTF8.GetBytes(urlEncodedData);
				// This is set before GetRequestStream because it goes out as a header, and it
				// counts UTF-8 bytes rather than characters, so "a=é" gives 4.
				request.ContentLength = sendData.Length;
				stream = request.GetRequestStream();
				stream.Write(sendData, 0, sendData.Length);
			}
			catch
			{
				throw;
			}
			finally
			{
				if (stream != null) stream.Close();
			}
			
			return request;
		}
		
		/// <summary>
		/// Returns Unused when no response arrives at all. A 4xx or 5xx reply comes as a
		/// WebException whose Response still carries the code, so that code is returned instead of
		/// thrown. Any other exception propagates.
		/// </summary>
		public static HttpStatusCode GetHttpStatusCode_PostRequest(string url, string urlEncodedData)
		{
			HttpStatusCode status = HttpStatusCode.Unused;
			HttpWebResponse response = null;
			
			try
			{
				HttpWebRequest request = SendPostRequest(url, urlEncodedData);
				
				// receive response
				response = request.GetResponse() as HttpWebResponse;
			
				if (response != null)
				{
					status = response.StatusCode;
				}
			}
			catch (WebException e)
			{
				response = e.Response as HttpWebResponse;
			
				if (response != null)
				{
					status = response.StatusCode;
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				if (response != null) response.Close();
			}
			
			return status;
		}

		/// <summary>
		/// Decodes the body as UTF-8 whatever charset the server names, appending 256-character
		/// chunks until Read returns 0; an empty body gives "". Error statuses propagate as
		/// WebException.
		/// </summary>
		public static string ReceiveData_PostRequest(string url, string urlEncodedData)
		{
			string result = "";
			HttpWebResponse response = null;
			
			try
			{
				HttpWebRequest request = SendPostRequest(url, urlEncodedData);

				// receive response
				response = request.GetResponse() as HttpWebResponse;
				Stream dataStream = response.GetResponseStream();
				StreamReader reader = new StreamReader(dataStream, Encoding.UTF8);
				
				char[] readBuffer = new char[256];
				int nReceived = reader.Read(readBuffer, 0, 256);
				StringBuilder builder = new StringBuilder();
				
				while ( nReceived > 0 )
				{
					builder.Append(new string(readBuffer, 0, nReceived));
					nReceived = reader.Read(readBuffer, 0, 256);
				}
				
				result = builder.ToString();
			}
			catch
			{
				throw;
			}
			finally
			{
				if (response != null) response.Close();
			}

			return result;
		}
		
		public static string GetDomainName(string url)
		{
			
			string domainName = url.IndexOf("://") > -1?url.Substring(url.IndexOf("://") + 3):url;
			string[] names = domainName.Split('/');
			return names[0];
		}
		
		public static string FormatUrl(string url, bool ssl)
		{
			StringBuilder builder = new StringBuilder();
			
			if (!url.ToLower().StartsWith("http://") && !url.ToLower().StartsWith("https://"))
			{
				builder.Append(ssl?"https://":"http://");
			}
			
			int index = url.LastIndexOf('/');
			
			if (index > -1 && index < url.Length - 1)
			{
				builder.Append(url.Substring(0, index));
				builder.Append("/");
				builder.Append(HttpUtility.UrlEncode(url.Substring(index + 1)));
			}
			else
			{
				builder.Append(url);
			}
			
			return builder.ToString();
		}
		
		/// <summary>
		/// Redirects are not followed, so a 3xx answer counts as failure, and timeout is in
		/// milliseconds. On true, result holds the formatted URL; on false, it holds the status
		/// name or the exception message.
		/// </summary>
		public static bool CheckWebResource(string url, int timeout, bool ssl, out string result)
		{
			try
			{
				string text = FormatUrl(url, ssl);
				
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(text);
				req.AllowAutoRedirect = false;
				req.Timeout = timeout;
				HttpWebResponse hwr = (HttpWebResponse)req.GetResponse();
			
				HttpStatusCode statusCode = hwr.StatusCode;
				hwr.Close();
				
				if (statusCode == HttpStatusCode.OK)
				{
					result = text;
					return true;
				}

				result = statusCode.ToString();
				return false;
			}
			catch (Exception e)
			{
				result = e.Message;
				return false;
			}
		}
	}
#endregion
}
