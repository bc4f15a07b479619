/*
 * Turns server commands into encrypted round trips to a BM5Server web service, after a
 * dongle-backed handshake has produced a session id and key. Authenticate fills sessionId and
 * sessionKey through BM5CientAuthentication, which sends its messages back through SendRequest.
 * ExecuteCommand then serializes each server command and encrypts it with the session key. It
 * posts the command and decrypts the reply into the same command object. Commands not derived from
 * homegrown.server.Command fall through to the base app. A successful LogonCommand sets User, and
 * GotSession needs both User and the session id.
 */
using System;
using System.Net;
using System.Threading;
using System.Reflection;
using homegrown.app;
using homegrown.app.meta;
using homegrown.command;
using homegrown.cryptography;
using homegrown.data;
using homegrown.server;
using homegrown.util;
using homegrown.globalization;
using homegrown.reflection;
using homegrown.text;
using homegrown.net;
using homegrown.wmi;
using sylevo.bookmaker5.command;
using sylevo.security;
using Command=homegrown.command.Command;
using Object=homegrown.data.Object;

namespace sylevo.bookmaker5.client
{
	public class BM5Client:BaseApp
	{
		#region Members

		/// <summary>
		/// Filled by Authenticate and sent alongside every request by SendRequest.
		/// </summary>
		string sessionId;
		[Config]
		public string Server{get;set;}
		/// <summary>
		/// Base64 of the key from the handshake. Authenticated is simply "this is non-empty", and
		/// every command is encrypted and decrypted with it.
		/// </summary>
		string sessionKey;
		string userAgent;
		/// <summary>
		/// Handed to the handshake. When non-empty it is sent as a GUID asking to take over that
		/// session.
		/// </summary>
		protected string FromSessionId=string.Empty;
		BM5Crypto crypto=new BM5Crypto();
		BM5CientAuthentication authentication;
		/// <summary>
		/// Incremented once per server command and copied into the command's ClientCounter.
		/// </summary>
		int requestCounter;
		/// <summary>
		/// Passed as the proxy Timeout on each SendRequest call.
		/// </summary>
		int commandTimeout=30000;
		/// <summary>
		/// Passed as the timeout to the reachability check in OnCheckServer.
		/// </summary>
		int checkTimeout=3000;
		#endregion


		public BM5Client()
		{
			authentication=new BM5CientAuthentication(this);
		}
		#region Properties
		public int CommandTimeout
		{
			get{return commandTimeout;}
			set{commandTimeout=value;}
		}
		public int CheckTimeout
		{
			get{return checkTimeout;}
			set{checkTimeout=value;}
		}
		protected string SessionId{get{return sessionId;}}

		public string UserAgent
		{
			get
			{
				// Built once and cached. The format is AppTitle/Version, then OS version, service
				// pack and ".net-" framework version joined by "; " in parentheses.
				if(!userAgent.IsEmpty())
				{
					return userAgent;
				}
				return userAgent=string.Format("{0}/{1} ({2})",AppTitle,this.Version,getSysInfoString());
			}
		}

		public string DongleSerial
		{
			get
			{
				return DongleCrypto.DongleSerial();
			}
		}
		/// <summary>
		/// Authenticate alone only sets the session id. User comes from a successful LogonCommand,
		/// so this stays false until logon.
		/// </summary>
		public bool GotSession
		{
			get
			{
				if(sessionId.IsEmpty() || User==null)
				{
					return false;
				}
				return true;
			}
		}
		public bool Authenticated
		{
			get
			{
				return !sessionKey.IsEmpty();
			}
		}
		/// <summary>
		/// Turns any exception from CheckServer into false.
		/// </summary>
		public bool GotConnection
		{
			get
			{
				try
				{
					CheckServer();
					return true;
				}
				catch
				{
					return false;
				}
			}
		}
		protected IUser User
		{
			get;
			set;
		}
		#endregion

		#region Private methods
		private string getSysInfoString()
		{
			StringList sl=new StringList();
			sl.Add(Machine.OSVersion);
			sl.Add(Machine.OSServicePack);
			sl.Add(".net-"+Machine.GetCurrentFrameworkVersion());
			return sl.ToString("; ");
		}
		private string prepareCommand(homegrown.server.Command cmd)
		{
			string ret;
			try
			{
				// Serializes the command together with the listed property names. The bytes are
				// encrypted with the session key and Base64-encoded, because the service takes
				// text.
				byte[] enc=getSerializer().Serialize(cmd,"Progress","ProgressMax","AnonymousAccess","Message","State","Storage","WishToStop","Result");
				if(enc.IsEmpty())
				{
					throw new BM5ClientException(BM5ClientExceptionType.CommandPreparation,"Serialization result was empty");
				}
				ret=Convert.ToBase64String(getCrypto().EncryptBytes(enc,sessionKey));
			}
			catch(BM5ClientException)
			{
				throw;
			}
			catch(Exception ex)
			{
				throw new BM5ClientException(BM5ClientExceptionType.CommandPreparation,ex);
			}
			return ret;
		}
		private void finalizeCommand(homegrown.server.Command cmd,string response)
		{
			try
			{
				// One-character replies are status codes: "0" means the session expired and "1"
				// means the command is not allowed. Any other single character falls through to
				// Base64 decoding.
				if(response.Length==1)
				{
					if(response=="0")	
					{
						throw new BM5ClientException(BM5ClientExceptionType.SessionExpired);
					}
					else if(response=="1")
					{
						throw new BM5ClientException(BM5ClientExceptionType.CommandNotAllowed);
					}
				}
				byte[] enc=Convert.FromBase64String(response);
				if(enc.IsEmpty())
				{
					throw new BM5ClientException(BM5ClientExceptionType.CommandFinalization,"Empty response");
				}
				// Deserializes into the caller's command object, so its State, Message and Result
				// are overwritten with the server's values.
				getSerializer().DeSerialize(getCrypto().DecryptBytes(enc,sessionKey),cmd);
			}
			catch(BM5ClientException)
			{
				throw;
			}
			catch(Exception ex)
			{
				throw new BM5ClientException(BM5ClientExceptionType.CommandFinalization,ex);
			}
		}
		private byte[] encryptBytes(byte[] b)
		{
			return crypto.EncryptBytes(b,sessionKey);
		}
		private byte[] decryptBytes(byte[] b)
		{
			return crypto.DecryptBytes(b,sessionKey);
		}
		/// <summary>
		/// Checks that "url/serviceName.asmx" answers within the timeout. On failure it throws a
		/// Network exception with the helper's error text, or returns null when throwException is
		/// false.
		/// </summary>
		protected string CheckWebResource(string url,string serviceName,int timeout,bool throwException)
		{
			string errorMessage=string.Empty;
			if(!HttpUtil.CheckWebResource(string.Format("{0}/{1}.asmx",url,serviceName),timeout,false,out errorMessage))
			{
				if(throwException)
				{
					throw new BM5ClientException(BM5ClientExceptionType.Network,errorMessage);
				}
				return null;
			}
			return errorMessage;
		}

		protected string CheckWebResource(string url,string serviceName,int timeout)
		{
			return CheckWebResource(url,serviceName,timeout,true);
		}
		#endregion
		#region Methods
		protected virtual void OnAuthenticationSuccess()
		{

		}

		/// <summary>
		/// By default a failed handshake throws. Overrides can replace this with other handling.
		/// </summary>
		protected virtual void OnAuthenticationFail()
		{
			throw new BM5ClientException(BM5ClientExceptionType.AuthenticationFailed);
		}

		protected virtual void UserChanged()
		{
		}

		protected virtual void OnCheckSettings()
		{
			if(Server.IsEmpty())
			{
				Logger.DefaultLogger.Log("CheckSettings: Server not configured");
				throw new BM5ClientException(BM5ClientExceptionType.ServerNotConfigured,"Please select a valid BM5-Server");
			}
		}


		protected virtual void OnCheckServer()
		{
			try
			{
				CheckWebResource(Server,"BM5Server",checkTimeout);
			}
			catch(BM5ClientException)
			{
				throw;
			}
			catch(WebException ex)
			{
				Logger.DefaultLogger.Log($"CheckServer: Error while connecting to {Server}",ex);
				throw new BM5ClientException(BM5ClientExceptionType.Network,ex);
			}
			catch(Exception ex)
			{
				Logger.DefaultLogger.Log($"CheckServer: Error while connecting to {Server}",ex);
				throw new BM5ClientException(BM5ClientExceptionType.Generic,ex);
			}
		}


		/// <summary>
		/// Proves the session still works by sending a NullCommand round trip. BM5ClientExceptions
		/// are logged and rethrown; anything else is wrapped as Generic.
		/// </summary>
		protected virtual void OnCheckSession()
		{
			if(!GotSession)
			{
				throw new BM5ClientException(BM5ClientExceptionType.NotAuthenticated);
			}
			try
			{
				NullCommand cmd=new NullCommand();
				ExecuteCommand(cmd);
			}
			catch(BM5ClientException ex)
			{
				Logger.DefaultLogger.Log($"CheckSession: Error while connecting to {Server}",ex);
				throw;
			}
			catch(Exception ex)
			{
				Logger.DefaultLogger.Log($"CheckSession: Error while connecting to {Server}",ex);
				throw new BM5ClientException(BM5ClientExceptionType.Generic,ex);
			}
		}

		protected virtual void OnSetUserLanguage(string newLanguage)
		{
			SetUserLanguage cmd=new SetUserLanguage();
			cmd.TargetLanguage=newLanguage;
			cmd.Persist=true;
			ExecuteCommand(cmd);
		}

		public void SetUserLanguage(string newLanguage)
		{
			// Only sends the command when a user is logged on and the language actually changes.
			// Persist asks the server to keep it.
			if(User!=null && !User.Language.Equals(newLanguage))
			{
				OnSetUserLanguage(newLanguage);
			}
		}

		public void CheckSettings()
		{
			OnCheckSettings();
		}
		public void CheckServer()
		{
			OnCheckServer();
		}

		public void CheckSession()
		{
			OnCheckSession();
		}

		internal string SendRequest(string request)
		{
			try
			{
				BM5Server server=new BM5Server();
				server.Timeout=commandTimeout;
				server.Url=string.Format("http://{0}/BM5Server.asmx",Server);
				return server.ClientRequest(sessionId,request);
			}
			catch(WebException ex)
			{
				Logger.DefaultLogger.Log("SendRequest",ex);
				throw new BM5ClientException(BM5ClientExceptionType.Network,ex);
			}
			catch(Exception ex)
			{
				Logger.DefaultLogger.Log("SendRequest",ex);
				throw new BM5ClientException(BM5ClientExceptionType.Generic,ex);
			}
		}

		public void Authenticate()
		{
			// Clears the user, session id and key first, so a failed handshake leaves the client
			// unauthenticated rather than holding stale credentials.
			User=null;
			sessionId=string.Empty;
			sessionKey=string.Empty;
			byte[] encKey;
			if(authentication.GetAuthenticationInfo(out sessionId,out encKey,FromSessionId))
			{
				sessionKey=Convert.ToBase64String(encKey);
				OnAuthenticationSuccess();
			}
			else
			{
				OnAuthenticationFail();
			}
		}
		
		protected override void OnInitializeCommand(Command command)
		{
			// Resolves the command's class metadata from the global factory by full type name, and
			// fails with CommandClassNotFound if the factory does not know the type.
			if(command.Class==null)
				command.Class=Factory.GlobalFactory.GetClass(command.GetType().FullName);
			if(command.Class==null)
			{
				throw new BM5ClientException(BM5ClientExceptionType.CommandClassNotFound,"ClassName="+command.GetType().FullName);
			}
			base.OnInitializeCommand(command);
		}
		public override void ExecuteCommand(Command command, IProgressConsumer host)
		{
			ExecuteCommand(command,command.Message,host);
		}
		/// <summary>
		/// The order matters: the authentication check, the message override and class
		/// initialization all come before the request is sent. Result is cleared before the round
		/// trip so that finalizeCommand fills an empty list.
		/// </summary>
		protected void ExecuteCommand(Command command,string message, IProgressConsumer appHost)
		{
			if(command is homegrown.server.Command)
			{
				if(!Authenticated)
				{
					throw new BM5ClientException(BM5ClientExceptionType.NotAuthenticated);
				}
				homegrown.server.Command cmd=(homegrown.server.Command)command;
				if(!message.IsEmpty())
				{
					cmd.Message=message;
				}
				OnInitializeCommand(cmd);
				if(appHost!=null)
				{
					// Reports -1 before sending and 100 after success. The text is the command
					// message, or "Executing" plus the class name.
					ReportProgress(appHost,-1,cmd.Message.IsEmpty()?"Executing "+cmd.Class.Name:cmd.Message);
				}
				Interlocked.Increment(ref requestCounter);
				cmd.ClientCounter=requestCounter;
				cmd.Result.Clear();
				finalizeCommand(cmd,SendRequest(prepareCommand(cmd)));
				if(cmd is LogonCommand)
				{
					LogonCommand logon=(LogonCommand)cmd;
					// Logon counts as successful only when the command finished and its first
					// result is an IUser. That user's language then becomes the translator and
					// factory language. Otherwise User is cleared and a Logon exception carries
					// the server's message.
					if(logon.State==CommandState.Finished && logon.Result.Count>0 && logon.Result[0] is IUser)
					{
						User=(IUser)logon.Result[0];
						Translator.CurrentLanguage=User.Language;
						Factory.GlobalFactory.Language=User.Language;
						UserChanged();
					}
					else
					{
						User=null;
						UserChanged();
						throw new BM5ClientException(BM5ClientExceptionType.Logon,logon.Message);
					}
				}
				if(appHost!=null)
				{
					ReportProgress(appHost,100);
				}
			}
			else
			{
				base.ExecuteCommand(command,appHost);
			}
		}
		#region Data manipulation

		#region Select Object

		public TObject SelectObject<TObject>(Query query) 
			where TObject:Object
		{
			return SelectObject<TObject>(query,null);
		}
		public TObject SelectObject<TObject>(Query query,IProgressConsumer host)
			where TObject:Object
		{
			// Returns the first match cast to TObject, or null when nothing matched. A result of
			// another type makes the cast throw.
			ObjectList li=SelectObjects(query,host);
			if(li.Count<=0)
			{
				return null;
			}
			return (TObject)li[0];
		}
		public ObjectList SelectObjects(Query query)
		{
			return SelectObjects(query,null);
		}
		public ObjectList SelectObjects(Query query,IProgressConsumer host)
		{
			// The class is looked up only to name it in the progress message. An unknown class
			// falls back to the query's ObjectName.
			Class cls=Factory.GlobalFactory.GetClass(query.ObjectName);		
			SelectObject cmd=(SelectObject)Factory.GlobalFactory.GetClass(typeof(SelectObject)).NewObject();
			cmd.Input.Clear();
			cmd.Input.Add(query);
			cmd.Message=string.Format(Translator.GetValue(typeof(BM5Client),"SelectObjectMessage"),cls==null?query.ObjectName:cls.Name);
			ExecuteCommand(cmd,host);
			return cmd.Result;
		}
		#endregion

		#region Select Property

		public ObjectList SelectProperty(Object o, string propertyName,bool fillObject)
		{
			return SelectProperty(o,propertyName,fillObject,null);
		}
		public ObjectList SelectProperty(Object o, string propertyName,bool fillObject,IProgressConsumer host)
		{
			if(o.Class==null)
			{
				o.Class=Factory.GlobalFactory.GetClass(o.GetType().FullName);
			}
			SelectProperty cmd=(SelectProperty)Factory.GlobalFactory.GetClass(typeof(SelectProperty)).NewObject();
			cmd.ObjectID=(int)o.ID;
			cmd.PropertyName=propertyName;
			cmd.ObjectName=o.Class.FullName;
			ExecuteCommand(cmd,host);
			// The result is written into o only when fillObject is set and the command finished. A
			// class-typed property gets the first result or null. A list property is cleared and
			// refilled. An unknown property name leaves o unchanged.
			if(cmd.State==CommandState.Finished)
			{
				if(fillObject)
				{
					Property prop=o.Class.Properties[propertyName];
					if(prop==null)
					{
						return cmd.Result;
					}
					if(prop.IsClass)
					{
						prop.SetValue(o,cmd.Result.Count>0?cmd.Result[0]:null);
					}
					else if(prop.IsList)
					{
						System.Collections.IList list=(System.Collections.IList)prop.GetValue(o);
						list.Clear();
						foreach(Object to in cmd.Result)
						{
							list.Add(to);
						}
					}
				}
			}
			return cmd.Result;
		}
		#endregion

		#region Save Object
		protected virtual void OnSavingObject(Object o)
		{
		}

		public void SaveObject(Object o,bool saveChildren)
		{
			SaveObject(o,saveChildren,null);
		}
		public void SaveObject(Object o,bool saveChildren,IProgressConsumer host)
		{
			if(o.Class==null)
			{
				o.Class=Factory.GlobalFactory.GetClass(o.GetType().FullName);
			}
			OnSavingObject(o);
			SaveObject cmd=(SaveObject)Factory.GlobalFactory.GetClass(typeof(SaveObject)).NewObject();
			cmd.Input.Add(o);
			cmd.SaveChildren=saveChildren;
			cmd.Message="Saving "+o.Class.DisplayName;
			ExecuteCommand(cmd,host);
			// Copies the first result's ID back into o, so the caller's object carries the ID the
			// server returned.
			if(cmd.Result.Count>0)
			{
				o.ID=cmd.Result[0].ID;
			}
		}
		#endregion

		#region Delete
		public void DeleteObject(Object o,IProgressConsumer host)
		{
			if(o.Class==null)
			{
				o.Class=Factory.GlobalFactory.GetClass(o.GetType().FullName);
			}
			DeleteObject cmd=(DeleteObject)Factory.GlobalFactory.GetClass(typeof(DeleteObject)).NewObject();
			cmd.Input.Add(o);
			cmd.Message="Deleting "+o.Class.DisplayName;
			ExecuteCommand(cmd,host);
		}
		public void DeleteObject(Object o)
		{
			DeleteObject(o,null);
		}
		#endregion

		#region Clear Property
		public void ClearProperty(Object o,string propertyName)
		{
			ClearProperty(o,propertyName,null);
		}
		public void ClearProperty(Object o,string propertyName,IProgressConsumer host)
		{
			if(o.Class==null)
			{
				o.Class=Factory.GlobalFactory.GetClass(o.GetType().FullName);
			}
			ClearProperty cmd=(ClearProperty)Factory.GlobalFactory.GetClass(typeof(ClearProperty)).NewObject();
			cmd.Input.Add(o);
			cmd.PropertyName=propertyName;
			ExecuteCommand(cmd,host);
		}
		#endregion
		#endregion
		/// <summary>
		/// Registers the command assembly with the factory, so GetClass can resolve SelectObject
		/// and the other commands, and registers this type's translations.
		/// </summary>
		protected override void OnLoadLibraries()
		{
			base.OnLoadLibraries();
			Factory.GlobalFactory.LoadAssembly(typeof(SelectObject).Assembly);
			Translator.RegisterType(typeof(BM5Client));
		}
		/// <summary>
		/// Creates a new serializer per call, with the global factory as its Reflector.
		/// </summary>
		private BinSkipSerializer getSerializer()
		{
			BinSkipSerializer ser=new BinSkipSerializer();
			ser.Reflector=Factory.GlobalFactory;
			return ser;
		}
		private BM5Crypto getCrypto()
		{
			return new BM5Crypto();
		}

		protected override void OnStarted()
		{
			base.OnStarted();
			authentication.Log=Logger.DefaultLogger;
			// The app refuses to start without a dongle that passes the user-code check, the same
			// test the handshake repeats.
			if(!DongleCrypto.HasDongleWithUserCode(101))
			{
				Logger.DefaultLogger.Log("No valid dongle found");
				throw new BM5ClientException(BM5ClientExceptionType.DongleNotFound);
			}
			Logger.DefaultLogger.Log(string.Format("Starting {0} [{1}]",UserAgent,DongleSerial),LoggerLevel.Verbose);
		}
		#endregion
	}
}
