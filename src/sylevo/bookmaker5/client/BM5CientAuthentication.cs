/*
 * Runs the client side of a dongle-bound key exchange on top of BaseClientAuthentication,
 * supplying its hooks and sending each request through BM5Client.SendRequest. Building the
 * server-public request stores 8 random bytes (random1), and processing the response stores the
 * server's test string (testString). Building the client-public request reads both fields. So the
 * request must be built before the response is processed, and both before the client request.
 * fromSessionId must be set through the three-argument GetAuthenticationInfo before the request is
 * built.
 */
using System;
using System.Text;
using homegrown.cryptography;
using homegrown.net;
using homegrown.text;
using homegrown.util;
using homegrown.wmi;
using homegrown.xml;
using sylevo.security;
using sylevo.security.client;

namespace sylevo.bookmaker5.client
{
	public class BM5CientAuthentication : BaseClientAuthentication
	{
		#region Members
		DongleCrypto dongleCrypto=new DongleCrypto();
		BM5Client client;
		string dongleSerial;
		byte[] random1;
		string testString;
		string fromSessionId;
		#endregion

		public BM5CientAuthentication(BM5Client client)
		{
			this.client=client;
		}

		/// <summary>
		/// Fails with AuthenticationFailed unless the dongle passes the user-code check. param1
		/// carries random1, then the dongle-encrypted serial, then a SHA1 hash of those bytes.
		/// </summary>
		protected override Document CreateServerPublicRequest()
		{
			if(!DongleCrypto.HasDongleWithUserCode(101))
			{
				Log.Log("UserCode 101 not set on dongle");
				throw new BM5ClientException(BM5ClientExceptionType.AuthenticationFailed,"Dongle not valid");
			}
			dongleSerial=DongleCrypto.DongleSerial();
			Document doc=base.CreateServerPublicRequest();
			random1=Randomizer.GetBytes(8); 
			byte[] serial=random1.AppendBytes(Convert.FromBase64String(dongleCrypto.Encrypt(dongleSerial)));
			serial=serial.AppendBytes(serial.CreateSHA1Hash());
			doc.Root.SetAttribute("param1",Convert.ToBase64String(serial));
			// A session to take over is sent as the raw 16 bytes of its GUID in Base64. A string
			// that is not a GUID is logged, and null is returned instead of a request.
			if(!fromSessionId.IsEmpty())
			{
				try
				{
					doc.Root.SetAttribute("param3",Convert.ToBase64String(new Guid(fromSessionId).ToByteArray()));
				}
				catch(Exception ex)
				{
					Log.Log("Could takeover session "+fromSessionId,ex);
					return null;
				}
			}
			return doc;
		}

		/// <summary>
		/// True only when the attribute exists and holds a non-empty value.
		/// </summary>
		private bool checkAttribute(Document doc,string name)
		{
			if(!doc.Root.HasAttribute(name))
			{
				return false;
			}
			return !doc.Root.GetAttribute(name).IsEmpty();
		}
		
		/// <summary>
		/// Any exception here counts as a failed check, so a malformed or forged response yields
		/// false rather than an exception.
		/// </summary>
		protected override bool ProcessServerPublicResponse(Document response)
		{
			try
			{
				if(!base.ProcessServerPublicResponse(response)) 
				{
					return false;
				}
				if(response.Root==null ||
					!checkAttribute(response,"param5") ||
					!checkAttribute(response,"param6") ||
					!checkAttribute(response,"param7"))
				{
					return false;
				}
				testString=response.Root.GetAttribute("param6");
				if(testString.IsEmpty())
				{
					return false;
				}
				// Rebuilds the server's proof and compares it with param7. It is a SHA1 hash over
				// the session id as UTF-8, P, G, the server public key, random1 combined with
				// param5 via AddBytes, and the test string.
				byte[] hash=Convert.FromBase64String(response.Root.GetAttribute("param7"));
				byte[] p=random1.AddBytes(Convert.FromBase64String(response.Root.GetAttribute("param5")));
				byte[] test=Encoding.UTF8.GetBytes(DHSessionId).AppendBytes(ServerP);
				test=test.AppendBytes(ServerG);
				test=test.AppendBytes(ServerPublicKey);
				test=test.AppendBytes(p);
				test=test.AppendBytes(Encoding.UTF8.GetBytes(testString));
				test=test.CreateSHA1Hash();
				if(!hash.AreEqual(test))
				{
					return false;
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Stores the session to take over so that CreateServerPublicRequest can add it, then runs
		/// the base handshake.
		/// </summary>
		public bool GetAuthenticationInfo(out string sessionID,out byte[] key,string fromSessionId)
		{
			this.fromSessionId=fromSessionId;
			return GetAuthenticationInfo(out sessionID,out key);
		}

		protected override Document CreateClientPublicRequest(byte[] clientPublicKey)
		{
			Document doc=base.CreateClientPublicRequest(clientPublicKey);
			if(doc==null)
			{
				return null;
			}
			// Answers with fresh random bytes p (param3). param4 is a hash over random1 combined
			// with p, the client public key and the dongle-encrypted test string.
			byte[] p=Randomizer.GetBytes(8);
			byte[] hashTest=random1.AddBytes(p).AppendBytes(clientPublicKey);
			string encData=dongleCrypto.Encrypt(testString);
			hashTest=hashTest.AppendBytes(Convert.FromBase64String(encData));
			doc.Root.SetAttribute("param3",Convert.ToBase64String(p));
			doc.Root.SetAttribute("param4",Convert.ToBase64String(hashTest.CreateSHA1Hash()));
			return doc;
		}

		protected override string DoAuthenticationRequest(string data)
		{
			return client.SendRequest(data);
		}
	}
}
