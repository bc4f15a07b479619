/*
 * Runs a client-side Diffie-Hellman key agreement with an authentication server in two round
 * trips, leaving transport to subclasses through DoAuthenticationRequest. GetAuthenticationInfo
 * sends a first request as UTF-8 XML that is zipped and Base64-encoded, decodes the reply the
 * reverse way, and stores the session id, prime, generator and server public key in the protected
 * fields. It then derives the shared secret and sends the client public key with the session id.
 * The session id and secret are returned only if the second reply's param1 reads OK. Log must be
 * assigned first, since the logging paths call it without a null check.
 */
using System;
using System.Text;
using System.Security.Cryptography;

using Mono.Security.Cryptography;

using homegrown.text;
using homegrown.xml;
using homegrown.util;

namespace sylevo.security.client
{
	/// <summary> Basisklasse für Client-Authentifizierung
	/// </summary>
	abstract public class BaseClientAuthentication
	{
		/// <summary>
		/// Filled by ProcessServerPublicResponse from the first reply and read when building the
		/// second request and, in subclasses, when verifying hashes.
		/// </summary>
		protected string   DHSessionId    = string.Empty;
		protected byte[]   ServerP        = new byte[0];
		protected byte[]   ServerG        = new byte[0];
		protected byte[]   ServerPublicKey= new byte[0];

		private   Logger   log;

		/// <summary>
		/// Sends one encoded request string and returns the server's raw reply; exceptions from it
		/// are caught and logged by GetAuthenticationInfo.
		/// </summary>
		abstract protected string DoAuthenticationRequest(string data);

		public Logger Log
		{
			set {log = value;}
			get {return log;}
		}

		virtual protected Document GetServerResponse(string response, out string errorId)
		{
			errorId = string.Empty;
			// Replies shorter than ten characters count as empty and are logged as errors; errorId
			// stays empty in that case.
			if (response == null || response.Length < 10)
			{
				log.Log("Empty authentication server response for server public request", LoggerLevel.Error);
				return null;
			}
			try
			{
				// Reverses the request encoding: Base64 decode, unzip the entry named
				// serverresponse, then parse the UTF-8 text as XML.
				return Document.LoadText(
					Encoding.UTF8.GetString(
					ByteUtil.UnZip("serverresponse", 
					Convert.FromBase64String(response))));
			}
			catch
			{
				// A reply that cannot be decoded or parsed is taken as a plain-text error code and
				// is passed back whole in errorId.
				errorId = response;
				return null;
			}
		}

		virtual protected Document CreateServerPublicRequest()
		{
			Document result = new Document("serverrequest");
			// param1 gets 16 characters drawn from upper and lower case letters and digits.
			result.Root.SetAttribute("param1", Randomizer.GetString("abcdefghijklmnopqrstuvwxyz" + 
				"ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 16));
			return result;
		}


		private bool checkResponseAttribute(Document response, string attribute)
		{
			// A missing attribute and an empty one are treated the same.
			return response.Root.HasAttribute(attribute) && !StringUtil.IsEmpty(response.Root.GetAttribute(attribute));
		}

		virtual protected bool ProcessServerPublicResponse(Document response)
		{
			try
			{
				// param1 to param4 carry session id, prime, generator and server public key, in
				// that order.
				if (!checkResponseAttribute(response, "param1") || !checkResponseAttribute(response, "param2") ||
					!checkResponseAttribute(response, "param3") || !checkResponseAttribute(response, "param4"))
				{
					return false;
				}
				DHSessionId   = response.Root.GetAttribute("param1");

				ServerP		  = Convert.FromBase64String(response.Root.GetAttribute("param2"));
				ServerG       = Convert.FromBase64String(response.Root.GetAttribute("param3"));
				ServerPublicKey = Convert.FromBase64String(response.Root.GetAttribute("param4"));
				// Public keys shorter than 128 bytes, that is 1024 bits, are rejected.
				if (ServerPublicKey == null || ServerPublicKey.Length < 128)
				{
					log.Log("Invalid DH-server public key: " + (ServerPublicKey == null? "null": "L=" + ServerPublicKey.Length));
					return false;
				}
				return true;
			}
			catch
			{
				// Bad Base64 or any other exception makes the response invalid instead of
				// propagating.
				return false;
			}
		}

		virtual protected Document CreateClientPublicRequest(byte[] clientPublicKey)
		{
			Document request = new Document("serverrequest");
			request.Root.SetAttribute("param1", DHSessionId);
			request.Root.SetAttribute("param2", Convert.ToBase64String(clientPublicKey));
			return request;
		}

		private string getRequestString(Document doc)
		{
			// A null document gives a null request string, which is still handed to
			// DoAuthenticationRequest.
			if (doc == null)
			{
				return null;
			}
			byte[] plainBytes         = Encoding.UTF8.GetBytes(doc.Xml);
			// Requests use the zip entry name serverrequest, while replies are unzipped under
			// serverresponse.
			byte[] zipedBytes         = ByteUtil.Zip("serverrequest", plainBytes);
			string result             = Convert.ToBase64String(zipedBytes);
			return result;
		}

		public bool GetAuthenticationInfo(out string sessionID, out byte[] key)
		{
			string          errorId;
			// Discards the error id sent by the server.
			return GetAuthenticationInfo(out sessionID, out key,   out errorId);
		}

		private byte[] getBytesFromXmlAttribute(Element xmlElement, string attributeName)
		{
			// Returns null for a missing or empty attribute; malformed Base64 throws
			// FormatException.
			string base64Attribute = xmlElement.GetAttribute(attributeName);
			byte[] resultBytes = null;
			if(base64Attribute != null && base64Attribute.Length > 0)
			{
				resultBytes = Convert.FromBase64String(base64Attribute);
			}
		
			return resultBytes;	
		}

		private string createClientPublicRequest(string dhSessionID,
            byte[] clientPublic, byte[] random3, byte[] hash) 
        {
            Document request         = new Document("serverrequest");
            Element  root            = request.Root;
            root.SetAttribute("param1", dhSessionID);
			string clientPublicBase64= Convert.ToBase64String(clientPublic);
			root.SetAttribute("param2", clientPublicBase64);	
			string random3Base64     = Convert.ToBase64String(random3);
			root.SetAttribute("param3", random3Base64);
			string hashBase64        = Convert.ToBase64String(hash);
			root.SetAttribute("param4", hashBase64);
			string result = Convert.ToBase64String(ByteUtil.Zip("serverrequest",
				Encoding.UTF8.GetBytes(request.Xml)));
			return result;
        }

		 /// <summary>
		 /// Parses the raw reply on its own and succeeds only if a serverresponse root has param1
		 /// equal to OK, ignoring case.
		 /// </summary>
		 private  bool  checkServerResponseOK(string serverResponse) 
        {
            string errorId;
            Document  response = GetServerResponse(serverResponse, out errorId);
            if (response == null) 
            {
                return false;
            }

            Element root = response.SelectElement("/serverresponse");
            if (root == null) 
            {
                return false;
            }
            string resultCode = root.GetAttribute("param1");
            if (!resultCode.ToUpper().Equals("OK")) 
            {
                return false;
            }
            return true;
        }

		/// <summary>Holt die AuthentificationInfo vom Server
		/// </summary>
		/// <param name="sessionID">SessionID für die Forefahren</param>
		/// <param name="key">für die Session benutzte Schlüssel</param>
		/// <param name="errorId">wird vom Authentifizierungsserver geschickt bevor es eine
		/// Verbindung mit diesem gibt</param>
		/// <returns>true, falls alles ok, sonst false</returns>
		public bool GetAuthenticationInfo(out string sessionID, out byte[] key, out string errorId)
		{
			// Outputs start empty so every failure path returns false with an empty session id and
			// key.
			sessionID = string.Empty;
			key       = new byte[0];
			errorId   = string.Empty;
			string serverResponse = string.Empty;
			// 1. Issue: request Server public data (1)
			try
			{
				serverResponse      = DoAuthenticationRequest(getRequestString(CreateServerPublicRequest()));
			}
			catch (Exception ex)
			{
				log.Log("Error requesting server public info: " + ex, LoggerLevel.Error);
				return false;
			}
			Document response = GetServerResponse(serverResponse,   out errorId);
			if (response == null) 
			{
				return false;
			}
			// Cleared after the first reply parses, so a rejected response cannot leave values
			// from an earlier call.
			DHSessionId = string.Empty;
			ServerP     = new byte[0];
			ServerG     = new byte[0];
			ServerPublicKey = new byte[0];
			if(!ProcessServerPublicResponse(response)) 
			{
				log.Log("Invalid server public response");
				return false;
			}
			byte[] clientPublic, shared;
			DiffieHellman dh;
			try
			{
				// 2. Issue: calculate shared key
				dh            = new DiffieHellmanManaged(ServerP, ServerG, 160);
				// CreateKeyExchange must run first, since DecryptKeyExchange combines the server
				// public key with the private key created there to give the shared secret.
				clientPublic  = dh.CreateKeyExchange();
				shared        = dh.DecryptKeyExchange(ServerPublicKey);
			}
			catch(Exception ex)
			{
				log.Log("Exception creating Diffie Hellman key: " + ex);
				return false;
			}
			// 3. Send client public data to server

			string         request = getRequestString(CreateClientPublicRequest(clientPublic));
            try
            {
				serverResponse        = DoAuthenticationRequest(request);
			}catch(Exception ex)
			{
				log.Log("Error sending client public info: " + ex);
				return false;
      
			}
			// The reply is parsed here and again inside checkServerResponseOK; both must succeed.
			response = GetServerResponse(serverResponse, out errorId);
			if (response == null || !checkServerResponseOK(serverResponse))
			{
				log.Log("Empty authentication server response for client public request");
				return false;
			}			
			// Reached only after the server accepted the client key; the session id comes from the
			// first reply.
			sessionID = DHSessionId;
			key       = shared;
			return true;
		}

	}
}
