/*
 * Drives one application update from check to install. CheckCredentials reads the module's update
 * descriptor, asks the SOAP service for the update state and records a download URL. Download
 * saves the package through an HttpGet command, and that command's Finished handler unpacks the
 * zip in verifyUpdate, which also builds an UpdateScript from update.xml. Install stops two named
 * processes and runs that script against a target folder. The steps share downloadUrl, tempFolder
 * and updateScript, so they must run in this order on one instance, and every state change and
 * step is reported through Progressed.
 */
using System;
using System.IO;
using System.Security.Cryptography;

using homegrown.data;
using homegrown.exceptionframework;
using homegrown.io;
using homegrown.net;
using static homegrown.reflection.Factory;
using homegrown.text;
using homegrown.util;
using homegrown.xml;
using ICSharpCode.SharpZipLib.Zip;

namespace sylevo.update.client
{

	#region public types
	public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
	
	public enum UpdateClientState{Waiting, CheckingCredentials, GotUpdate, Downloading, UpToDate, Installing, Error}
	#endregion
	
	public class UpdateClient
	{
		
		#region fields

		/// <summary>
		/// Shared by all instances: loaded descriptors keyed by lower-cased file path, reused or
		/// dropped by getUpdateApplication.
		/// </summary>
		private static System.Collections.Hashtable checkedFiles = new System.Collections.Hashtable();
		
		private UpdateClientState state;
		
		/// <summary>
		/// Built by verifyUpdate from the package's update.xml and run by Install, so Install needs
		/// an unpacked package that contained update.xml.
		/// </summary>
		private command.UpdateScript updateScript;
		
		private global::UpdateService updateService = new global::UpdateService();
		
		/// <summary>
		/// Download command; its events are wired once in the constructor, and its Finished event
		/// starts the unpack step.
		/// </summary>
		private HttpGet getUpdate = new HttpGet();
		
		private Document credentials;
		
		/// <summary>
		/// Set by CheckCredentials when the reply has a url; used by the parameterless Download.
		/// </summary>
		private string downloadUrl;
		
		/// <summary>
		/// Holds the download folder first; verifyUpdate then reassigns it to the extraction folder
		/// that Install passes to the script.
		/// </summary>
		private string tempFolder;
		
		private string targetFolder;
		
		private string updateServerUrl;
		
		///<summary> event-handler for <c>ProgressEventHandler Progress</c></summary>
		public event ProgressEventHandler Progressed;

		#endregion fields

		#region ctor
		
		public UpdateClient()
		{
			// since xml serializer needs to recognize the namespaces...
			GlobalFactory.LoadAssembly(typeof(sylevo.update.UpdateApplication).Assembly);
			GlobalFactory.LoadAssembly(this.GetType().Assembly);
			
			getUpdate.Started += new homegrown.command.CommandEventHandler(getUpdate_Started);
			getUpdate.Error += new homegrown.command.CommandEventHandler(getUpdate_Error);
			getUpdate.Finished += new homegrown.command.CommandEventHandler(getUpdate_Finished);
			getUpdate.Progressed += new homegrown.command.CommandEventHandler(getUpdate_Progressed);
		}
		
		#endregion ctor


		#region public properties
		
		/// <summary> Folder the update should be downloaded and extracted to.</summary>
		public string TempFolder
		{
			get	{return this.tempFolder;}
			set	{this.tempFolder = value;}
		}
		
		public UpdateClientState State
		{
			get	{return state;}
		}
		
		#endregion public properties

		#region event_firing

		/// <summary> raises the <see cref="Progressed"/> event.</summary>
		protected virtual void OnProgressed(ProgressEventArgs e)
		{
			if (this.Progressed != null)
			{
				this.Progressed(this, e);
			}
		}
		
		/// <summary> raises the <see cref="Progressed"/> event.</summary>
		protected virtual void OnProgressed(int progress, int progressMax, string message)
		{
			this.OnProgressed(new ProgressEventArgs(progress, progressMax, message));
		}

		/// <summary> raises the <see cref="Progressed"/> event.</summary>
		protected virtual void OnProgressed(string message)
		{
			this.OnProgressed(0, 100, message);
		}

		#endregion event_firing
		
		///<summary> sets the UpdateClient's state and creates a ProgressedEvent</summary>
		///<param name="newState">the new <see cref="UpdateClientState"/></param>
		private void SetState(UpdateClientState newState)
		{
			// Repeating the current state raises nothing; a real change sends the state's name,
			// e.g. "Downloading", as the message.
			if (this.state != newState)
			{
				this.state = newState;
				this.OnProgressed(this.state.ToString());
			}
		}

		/// <summary>
		/// Reuses a cached descriptor while the file's LastWriteTime equals its LastModified;
		/// otherwise the entry is dropped and the file reloaded. Returns null for a missing file or
		/// a descriptor with an empty ApplicationKey, and such descriptors are not cached.
		/// </summary>
		private UpdateApplication getUpdateApplication(string fileName)
		{
			FileInfo file = new FileInfo(fileName);
			
			if (file.Exists)
			{
				if (checkedFiles.Contains(fileName.ToLower()))
				{
					UpdateApplication checkedApp = (UpdateApplication) checkedFiles[fileName.ToLower()];
					if (file.LastWriteTime == checkedApp.LastModified)
					{
						return checkedApp;
					}
					else
					{
						checkedFiles.Remove(fileName.ToLower());
					}
				}
				
				UpdateApplication app = new UpdateApplication();
				app.Load(fileName);
				
				if (!StringUtil.IsEmpty(app.ApplicationKey))
				{
					checkedFiles.Add(fileName.ToLower(), app);
					return app;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Uses its own proxy pointed at UpdateServerUrl, i.e. the normalised .asmx address, and
		/// creates one UpdateApplication through the factory per updateapplication element anywhere
		/// in the reply.
		/// </summary>
		public ObjectList GetApps(string dongleSerial, string customerId)
		{
			global::UpdateService appListService = new global::UpdateService();
			appListService.Url = this.UpdateServerUrl;
			ObjectList apps = new ObjectList();
			Document doc = Document.LoadText(appListService.GetAppList(dongleSerial, customerId, 0));
			homegrown.xml.ElementList list = doc.Root.SelectElements("//updateapplication");
			foreach(Element element in list)
			{
				apps.Add((homegrown.data.Object)(GlobalFactory.GetClass("sylevo.update.UpdateApplication").NewObject(element.XmlElement)));
			}
			return apps;
		}
		
		protected virtual ObjectList GetApps()
		{
			return this.GetApps(sylevo.security.DongleCrypto.DongleSerial(), "");
		}

		
		/// <summary> Asks the updateserver if there is a newer version of the application avaiable </summary>
		public string CheckCredentials(string modulePath)
		{
			// A missing module throws before any state change, so State keeps its previous value.
			if (!File.Exists(modulePath))
			{
				throw new FileNotFoundException("could not find assembly", modulePath);
			}
			
			
			this.SetState(UpdateClientState.CheckingCredentials);
			UpdateApplication app = getUpdateApplication(modulePath);
			// An unusable descriptor ends in Error with a progress message and a null result
			// rather than an exception.
			if (app == null)
			{
				this.SetState(UpdateClientState.Error);
				this.OnProgressed("Application is not updateable");
				return null;
			}

			this.credentials = Document.LoadText(updateService.GetCredentials(sylevo.security.DongleCrypto.DongleSerial(), app.ApplicationKey, app.Version.VersionString));
			// The state attribute must name an UpdateState member exactly, case included;
			// Enum.Parse throws for anything else and that exception leaves this method.
			UpdateState us = (UpdateState) Enum.Parse(typeof(UpdateState), credentials.Root.GetAttribute("state"), false);
			switch (us)
			{
				case UpdateState.AppNotFound :
				case UpdateState.BadKey :
				case UpdateState.DongleNotFound :
				case UpdateState.EvaluationPeriodEnded :
				case UpdateState.TrialLicenseExpired :
					this.SetState(UpdateClientState.Error);
					if (!StringUtil.IsEmpty(credentials.Root.GetAttribute("message")))
					{
						// State is already Error here, so the text reads "Detail for Error: ..."
						// followed by the server message.
						this.OnProgressed(string.Format("Detail for {0}: {1}", state.ToString(), credentials.Root.GetAttribute("message")));
					}
					break;
				case UpdateState.GotUpdate :
					if (!StringUtil.IsEmpty(credentials.Root.SelectText("url")))
					{
						if (StringUtil.IsEmpty(credentials.Root.SelectText("host")))
						{
							this.downloadUrl = this.UpdateServerUrl.Substring(0, this.UpdateServerUrl.LastIndexOf("/")+1)+ credentials.Root.SelectText("url");
						}
						else
						{
							this.downloadUrl = credentials.Root.SelectText("host") + "/" + credentials.Root.SelectText("url");
						}
					}

					this.SetState(UpdateClientState.GotUpdate);
					break;
				case UpdateState.UpToDate :
					// An up-to-date reply may still carry a url; it is resolved against the
					// service address only, without looking at host.
					if (!StringUtil.IsEmpty(credentials.Root.SelectText("url")))
					{
						this.downloadUrl = this.UpdateServerUrl.Substring(0, this.UpdateServerUrl.LastIndexOf("/")+1)+ credentials.Root.SelectText("url");
					}
					
					this.SetState(UpdateClientState.UpToDate);
					break;
				default :

					this.SetState(UpdateClientState.Waiting);
					break;

			}
			
			// The key is returned for every reply state, so callers must read State to learn the
			// outcome.
			return app.ApplicationKey;
		}
		
		/// <summary> Downloads the update to the local system.</summary>
		public void Download(string url, string temp)
		{
			// State is set before the url check so the exception carries Downloading.
			this.SetState(UpdateClientState.Downloading);
			if (StringUtil.IsEmpty(url))
			{
				throw new UpdateClientException(this.state, "Empty download url");
			}
			// Folder precedence: the temp argument, then the current TempFolder, then
			// sylevo.update under the system temp path, whose value already ends with a separator.
			if (!StringUtil.IsEmpty(temp))
			{
				this.tempFolder = temp;
			}
			
			if (StringUtil.IsEmpty(this.tempFolder))
			{
				this.tempFolder = string.Format("{0}sylevo.update", Path.GetTempPath());
			}
			Logger.DefaultLogger.Log("update: removing temp-folder " + this.tempFolder, LoggerLevel.Warning);
			// Emptying the folder keeps files of an earlier download apart from the new package.
			FileUtil.EmptyDirectory(this.tempFolder);
			getUpdate.SaveAs = string.Format("{0}\\{1}", this.tempFolder, url.Substring(url.LastIndexOf("/")+1));
			getUpdate.Url = url;
			Logger.DefaultLogger.Log(String.Format("update: starting download from {0} to {1}", url, getUpdate.SaveAs), LoggerLevel.Warning);
			this.getUpdate.Execute();
		}
		
		public void Download()
		{
			// Uses the URL from the last CheckCredentials; if none was found it is empty and
			// Download throws.
			this.Download(this.downloadUrl, this.tempFolder);
		}
		

		
		#region updateService

		public string UpdateServerUrl
		{
			set
			{ 
				this.updateServerUrl = value; 
				if (!StringUtil.IsEmpty(value))
				{		
					this.updateService.Url = value.ToLower().EndsWith("/updateservice.asmx") 
						? value 
						: string.Format("{0}/UpdateService.asmx", value);
				}
			}
			get	{return this.updateService.Url;}
		}


		#endregion
		
		private void getUpdate_Started(object sender, homegrown.command.CommandEventArgs e)
		{
			this.OnProgressed(0, 100, "Download starting...");
		}
		
		private void getUpdate_Error(object sender, homegrown.command.CommandEventArgs e)
		{	
			this.SetState(UpdateClientState.Error);
			Logger.DefaultLogger.Log("update: error while downloading: " + e.Command.Message, LoggerLevel.Error);
			this.OnProgressed(0, 100, String.Format("Error while downloading: {0}", e.Command.Message));
			// Thrown from inside the handler after the state, log and message are updated, so it
			// reaches whoever raised the Error event.
			throw new UpdateClientException(this.state, e.Command.Message);
		}
		private void getUpdate_Finished(object sender, homegrown.command.CommandEventArgs e)
		{			
			this.OnProgressed(100, 100, "Download finished");
			Logger.DefaultLogger.Log("update: download finished", LoggerLevel.Warning);
			
			// Any unpack failure only sets Error; no exception leaves this handler.
			try
			{
				this.verifyUpdate(string.Format("{0}\\{1}", this.tempFolder, getUpdate.Url.Substring(getUpdate.Url.LastIndexOf("/")+1)));
			}
			catch(Exception)
			{
				this.SetState(UpdateClientState.Error);
			}
		}
		
		/// <summary>
		/// Unpacks the downloaded zip into a folder derived from its path, builds updateScript from
		/// update.xml and writes every other file entry below that folder. Any failure is rethrown
		/// as UpdateClientException with the current state.
		/// </summary>
		private void verifyUpdate(string fileName)
		{
			this.OnProgressed(0, 100, "Verifying update...");
			Logger.DefaultLogger.Log("update: verifying update", LoggerLevel.Warning);
			Stream aStream = null;
			
			try
			{
				ZipFile aFile = new ZipFile(fileName);
				// The extraction folder is the package path minus its last seven characters; a
				// 30-character path yields its first 23 characters.
				this.tempFolder = fileName.Substring(0, fileName.Length-7);
				FileUtil.EmptyDirectory(tempFolder);
				System.Threading.Thread.Sleep(100);
				
				int total = 0;
				int installed = 0;
				
				// A first pass only counts entries so progress can be reported as installed of
				// total.
				foreach (ZipEntry entry in aFile)
				{
					total ++;
				}
				
				foreach (ZipEntry zipEntry in aFile)
				{
					Logger.DefaultLogger.Log("update: found " + zipEntry.Name, LoggerLevel.Warning);
					aStream = aFile.GetInputStream(zipEntry);
					// Only an entry named update.xml at the archive root, in any case, becomes the
					// script; it is not written to disk.
					if (zipEntry.Name.ToLower().Equals("update.xml"))
					{
						Logger.DefaultLogger.Log("update: creating update-script", LoggerLevel.Warning);
						updateScript = new command.UpdateScript();
						updateScript.LoadFromXmlElement(Document.LoadStream(aStream).Root.SelectElement("updatescript"));
						updateScript.UpdateFolder = this.tempFolder;
						
						updateScript.Started += new homegrown.command.CommandEventHandler(this.updateScript_Started);
						updateScript.Progressed += new homegrown.command.CommandEventHandler(this.updateScript_Progressed);
						updateScript.Pending += new homegrown.command.CommandEventHandler(this.updateScript_Pending);
						updateScript.Finished += new homegrown.command.CommandEventHandler(this.updateScript_Finished);
						updateScript.Error += new homegrown.command.CommandEventHandler(this.updateScript_Error);
					}
					else if (!zipEntry.IsDirectory)
					{
						string name = zipEntry.Name;

						// An entry whose resolved path leaves the extraction folder, such as
						// ..\x.dll, stops unpacking with an exception.
						if (!isInsideFolder(this.tempFolder, this.tempFolder + "\\" + name))
						{
							throw new UpdateClientException(this.state, String.Format("Invalid entry name in update package: {0}", zipEntry.Name));
						}

						// Names may use either separator; they are turned into backslashes and the
						// parent folders created, so bin/x.dll is written as bin\x.dll. Indexing
						// the original name is valid because the replacement keeps the length.
						if (name.IndexOf("\\") > -1 || name.IndexOf("/") > -1)
						{
							char replaceWith = (name.IndexOf("/") > -1) ? '/' : '\\';
							name = name.Replace(replaceWith, '\\');
							string dirname = name.Substring(0, zipEntry.Name.LastIndexOfAny("/\\".ToCharArray()));
							if (!Directory.Exists(this.tempFolder + "\\" + dirname))
							{
								Directory.CreateDirectory(tempFolder + "\\" + dirname);
							}
						}
						
						// FileMode.Create overwrites an existing file of the same name; data is
						// copied in 2048-byte chunks.
						FileStream fStream = new FileStream(tempFolder + "\\" + name, FileMode.Create);
						byte[] aBuffer = new byte[2048];
						int aBytesRead = 0;
						while((aBytesRead = aStream.Read(aBuffer, 0, aBuffer.Length)) > 0)
						{
							fStream.Write(aBuffer, 0, aBytesRead);
						}
						fStream.Close();
					}
					
					installed ++;
					
					this.OnProgressed(installed, total, "Verifying update...");
				}
				
			}
			catch (Exception ex)
			{
				throw new UpdateClientException(this.state, ex);
			}
			finally
			{
				if (aStream != null)
				{
					aStream.Close();
				}
			}
		}

		private static bool isInsideFolder(string folder, string path)
		{
			// The base ends with a separator so a sibling like C:\tmp\pkg2\a is not taken as
			// inside C:\tmp\pkg; case is ignored.
			string baseFull = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Sets Installing, stops the two named processes, then runs the script with the given
		/// target and the extraction folder as source; script failures surface through
		/// updateScript_Error.
		/// </summary>
		public void Install(string targetFolder)
		{
			this.SetState(UpdateClientState.Installing);
			Logger.DefaultLogger.Log("update: stopping oddtv-instances", LoggerLevel.Warning);
			command.StopProcess stopProcess = new command.StopProcess("sylevo.bookmaker5.OddsTV2");
			stopProcess.Execute();
			stopProcess = new command.StopProcess("OddTV");
			stopProcess.Execute();

			updateScript.TargetFolder = targetFolder;
			updateScript.UpdateFolder = this.tempFolder;

			Logger.DefaultLogger.Log(string.Format("update starting update-script (source={0}, target={1})", tempFolder, targetFolder), LoggerLevel.Warning);
			updateScript.Execute();			
		}

		private void getUpdate_Progressed(object sender, homegrown.command.CommandEventArgs e)
		{
			OnProgressed(e.Command.Progress, e.Command.ProgressMax, String.Format("Downloading...", new object[]{}));
		}
		
		private void updateScript_Started(object sender, homegrown.command.CommandEventArgs e)
		{
			OnProgressed(e.Command.Progress, e.Command.ProgressMax, String.Format("Installing: {0}", e.Command.Message));
		}
		private void updateScript_Progressed(object sender, homegrown.command.CommandEventArgs e)
		{
			OnProgressed(e.Command.Progress, e.Command.ProgressMax, String.Format("Installing: {0}", e.Command.Message));
		}
		private void updateScript_Pending(object sender, homegrown.command.CommandEventArgs e)
		{
			// Pending messages use a fixed maximum of 100 instead of the command's ProgressMax.
			OnProgressed(e.Command.Progress, 100, String.Format("Installing: {0}", e.Command.Message));
		}
		private void updateScript_Finished(object sender, homegrown.command.CommandEventArgs e)
		{
			OnProgressed(e.Command.Progress, e.Command.ProgressMax, "");
		}
		
		private void updateScript_Error(object sender, homegrown.command.CommandEventArgs e)
		{			
			OnProgressed(e.Command.Progress, e.Command.ProgressMax, String.Format("Error while installing: {0}", e.Command.Message));
			// Thrown from the handler after the message, like download errors, but without
			// changing State.
			throw new UpdateClientException(this.state, e.Command.Message);
		}
	}
}
