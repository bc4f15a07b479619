/*
 * Uploads an in-memory byte array to an FTP server as a command. The caller sets the host, remote
 * path, credentials, content and file name first; Execute then passes them to FtpClient and
 * reports success or any exception through the command's events.
 */
using System;
using System.IO;
using homegrown.command;

namespace homegrown.net
{
	public class FtpUpload : Command
	{
		private string host,path,user,pass;
		private byte[] content;
		private string fileName;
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

		public string FileName
		{
			get
			{ 
				return fileName;
			}
			set
			{
				fileName=value;
			}
		}
		public string Host
		{
			get
			{ 
				return host;
			}
			set
			{
				host=value;
			}
		}

		public string Path
		{
			get
			{ 
				return path;
			}
			set
			{
				path=value;
			}
		}

		public string User
		{
			get
			{ 
				return user;
			}
			set
			{
				user=value;
			}
		}

		public string Pass
		{
			get
			{ 
				return pass;
			}
			set
			{
				pass=value;
			}
		}
		

		public override void Execute()
		{
			try
			{
				FtpClient client= new FtpClient();

				client.Server=host;
				client.RemotePath=path;
				client.Username=user;
				client.Password=pass;
				MemoryStream str=new MemoryStream(content);
				str.Seek(0,SeekOrigin.Begin);
				// The length is taken before the upload so that the finished message can report
				// how many bytes of Content were sent.
				long length=str.Length;
				
				client.Upload(str , fileName  ,true);
				RaiseFinishedEvent(string.Format("File {0} ({1} bytes) uploaded to {2}",fileName,length,host));
			}
			catch(Exception e)
			{
				// Any failure is raised as an error event instead of being thrown, including the
				// one from a null Content, which MemoryStream rejects.
				RaiseErrorEvent(e);
			}

		}
		public override  void Stop()
		{

		}
		

	}
}
