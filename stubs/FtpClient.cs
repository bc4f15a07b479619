// Stand-in for the FTP client library that FtpUpload was written against, which no registry
// serves: only the members FtpUpload calls, handing the transfer to System.Net's FtpWebRequest.
using System.IO;
using System.Net;

namespace homegrown.net
{
	public class FtpClient
	{
		public string Server { get; set; }

		public string RemotePath { get; set; }

		public string Username { get; set; }

		public string Password { get; set; }

		/// <summary>
		/// Stores the stream as fileName in RemotePath on Server; binary selects the transfer type.
		/// </summary>
		public void Upload(Stream content, string fileName, bool binary)
		{
			string path = string.IsNullOrEmpty(RemotePath) ? "" : RemotePath.Trim('/') + "/";
			FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + Server + "/" + path + fileName);
			request.Method = WebRequestMethods.Ftp.UploadFile;
			request.UseBinary = binary;
			request.Credentials = new NetworkCredential(Username, Password);
			using (Stream target = request.GetRequestStream())
			{
				content.CopyTo(target);
			}
			using (request.GetResponse())
			{
			}
		}
	}
}
