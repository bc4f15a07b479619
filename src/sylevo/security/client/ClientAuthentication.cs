/*
 * Adapts the base key exchange to a hardware dongle and a SOAP service, sending every request
 * through AuthenticationService.Authenticate. The first request is built only when the configured
 * serial, the user code and the attached dongle agree. random1 travels encrypted inside the dongle
 * info. The server's random is added to it to check an MD5 hash over the server's public
 * parameters, and a fresh random3 is added to it to hash the client public key. validDongle and
 * random1 are shared across the overridden steps, so those steps depend on the order in which the
 * base GetAuthenticationInfo calls them.
 */
using System;
using System.Security.Cryptography;
using System.Text;

using homegrown.text;
using homegrown.xml;

namespace sylevo.security.client
{
    /// <summary> Clientseitige Authentifizierung
    /// </summary>
    public class ClientAuthentication : BaseClientAuthentication
    {
		/// <summary>
		/// Separate from the base Log; only the four-argument constructor sets both, and the
		/// overrides write through the base property.
		/// </summary>
		private Logger				log;

		private string				dongleSerial     = string.Empty;
        private int                 dongleUserCode   = 101;
        private bool                validDongle      = true;

		private byte[]				random1;

		private RNGCryptoServiceProvider	rng    = new RNGCryptoServiceProvider();
		private MD5CryptoServiceProvider	md5Hasher    = new MD5CryptoServiceProvider();
		private UTF8Encoding        encoder      = new UTF8Encoding();

        private AuthenticationService authenticationService;

        /// <summary>
        /// This constructor leaves the base Log unset, so Log must be assigned before
        /// authenticating.
        /// </summary>
        public ClientAuthentication(string currentDongleSerial, AuthenticationService authService, int userCode)
        {
            dongleSerial   = currentDongleSerial;
            authenticationService = authService;
            dongleUserCode = userCode;
        }

        public ClientAuthentication(string currentDongleSerial, AuthenticationService authService,
			int userCode, Logger logger)
        {
            dongleSerial   = currentDongleSerial;
            authenticationService = authService;
            dongleUserCode = userCode;
			log = logger;
			Log = logger;
        }

		override protected string DoAuthenticationRequest(string data)
		{
			return authenticationService.Authenticate(data);
		}

		override protected Document CreateServerPublicRequest()
		{
			// Reset on each attempt so a failed check from an earlier call does not persist.
			validDongle = true;
			// Serials shorter than six characters are rejected, as is a missing service.
			if (dongleSerial == null || dongleSerial.Length < 6 || authenticationService == null)
			{
				Log.Log("Invalid or missing dongle serial or webservice not set");
				validDongle = false;
				return null;
			}

			if (!DongleCrypto.HasDongleWithUserCode(dongleUserCode))
			{
				Log.Log("UserCode " + dongleUserCode + " not set on dongle");
				validDongle = false;
				return null;
			}

			// A serial mismatch is accepted only when the attached dongle is both a server dongle
			// and a multi-vendor payment dongle.
			if (!DongleCrypto.DongleSerial().Equals(dongleSerial))
			{
				if (!DongleCrypto.HasServerDongle() || !DongleCrypto.HasMultiVendorPaymentDongle())
				{
					Log.Log("Invalid dongle serial '" + dongleSerial + "'.");
					validDongle = false;
					return null;
				}
			}

			// The base random param1 is overwritten below with the encrypted dongle info.
			Document request = base.CreateServerPublicRequest(); 
			// random1 is kept in the field because both later hashes use it.
			random1          = getRandom(8);
			string dongleInfo= createDongleInfo(dongleSerial, random1);
			if (dongleInfo == null || dongleInfo.Equals(string.Empty)) 
			{
				Log.Log("Could not create crypted dongle info");
				return null;
			}
			request.Root.SetAttribute("param1", dongleInfo);
			return request;
		}

		override protected bool ProcessServerPublicResponse(Document response)
		{
			try
			{
				if (!base.ProcessServerPublicResponse(response))
				{
					return false;
				}
				Element root = response.SelectElement("/serverresponse");
				if (root == null)
				{
					return false;
				}
				if (!root.HasAttribute("param5") || !root.HasAttribute("param6"))
				{
					return false;
				}
				byte[] serverHash = getBytesFromXmlAttribute(root, "param6");
				if (serverHash == null)   
				{
					return false;
				}
				byte[] serverRandom = getBytesFromXmlAttribute(root, "param5");
				if(serverRandom == null)
				{
					return false;
				}
				// Adds each byte of random1 to the matching server byte modulo 256, so 200 plus
				// 100 gives 44; a server random shorter than eight bytes throws, and the catch
				// turns that into false.
				byte[] bothRandoms = addBytes(random1, serverRandom);
    
				// Hash input order is UTF-8 session id, prime, generator, server public key, then
				// the combined randoms; the param6 hash must have been made over the same order.
				byte[] first = mergeByteArrays(getUTF8Bytes(DHSessionId), ServerP);
				byte[] second = mergeByteArrays(first, ServerG);
				byte[] third = mergeByteArrays(second, ServerPublicKey);
				byte[] input = mergeByteArrays(third, bothRandoms);
				byte[] hashOutput = getMD5Hash(input);
				if (!byteArraysEqual(serverHash, hashOutput))
				{
					return false;
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		override protected Document GetServerResponse(string response, out string errorId)
		{
			return base.GetServerResponse(response, out errorId);
		}

		override protected Document CreateClientPublicRequest(byte[] clientPublicKey)
		{
			Document request = base.CreateClientPublicRequest(clientPublicKey);
			if (request == null)
			{
				return null;
			}
			// random2 is random1 plus random3 bytewise; only random3 and the MD5 of random2
			// followed by the client public key are sent, as param3 and param4.
			byte[] random3    = getRandom(8);
			byte[] random2    = addBytes(random1, random3);
			byte[] buffer     = mergeByteArrays(random2, clientPublicKey);
			byte[] hash       = getMD5Hash(buffer);
			request.Root.SetAttribute("param3", Convert.ToBase64String(random3));
			request.Root.SetAttribute("param4", Convert.ToBase64String(hash));
			return request;
		}

		/// <summary>Holt die AuthentificationInfo vom Server
		/// </summary>
		/// <param name="sessionID">SessionID für die Forefahren</param>
		/// <param name="key">für die Session benutzte Schlüssel</param>
		/// <param name="isValidDongle">true, falls der Dongle gültig ist</param>
		/// <returns>immer true</returns>

		public bool	  GetAuthenticationInfo(out string sessionID, out byte[] key, out bool isValidDongle)
		{
			string		errorId;
			base.GetAuthenticationInfo(out sessionID, out key, out errorId);
			// The dongle counts as valid unless a local check failed or the server answered with
			// the INVALID_DONGLE_SERIAL code; success of the exchange shows in a non-empty key.
			isValidDongle = validDongle && errorId != "INVALID_DONGLE_SERIAL";
			return true;
		}		

		private bool byteArraysEqual(byte[] first, byte[] second) 
		{
			// Compares lengths first, then each byte, stopping at the first difference.
			if (first.Length != second.Length) 
			{
				return false;
			}

			for (int i = 0; i < first.Length; i++) 
			{
				if (first[i] != second[i]) 
				{
					return false;
				}
			}

			return true;
		}

		private byte[] getBytesFromXmlAttribute(Element xmlElement, string attributeName)
		{
			string base64Attribute = xmlElement.GetAttribute(attributeName);
			byte[] resultBytes = null;
			if(base64Attribute != null && base64Attribute.Length > 0)
			{
				resultBytes = Convert.FromBase64String(base64Attribute);
			}
		
			return resultBytes;	
		}


		private byte[] getMD5Hash(byte[] plainText) 
		{
			return md5Hasher.ComputeHash(plainText);

		}

		private byte[] getRandom(int bytesCount) 
		{
			byte[] result = new byte[bytesCount];
			rng.GetBytes(result);
			return result;
		}

		private byte[] getUTF8Bytes(string input) 
		{

			return encoder.GetBytes(input);
		}

		private string getUTF8String(byte[] input, int bytesCount) 
		{
			return encoder.GetString(input, 0, bytesCount);
		}

		private byte[] addBytes(byte[] first, byte[] second) 
		{
			// Result length follows the first array, so the second must be at least as long.
			byte[] result = new byte[first.Length];
			for (int i = 0; i < first.Length; i++) 
			{

				// The cast keeps the low eight bits, so sums above 255 wrap.
				result[i] = (byte)(first[i] + second[i]); 
			}
			return result;
		}

		private byte[] mergeByteArrays(byte[] first, byte[] second) 
		{
			// Concatenates, first array then second, into a new array.
			byte[] result = new byte[first.Length + second.Length];
			first.CopyTo(result, 0);
			second.CopyTo(result, first.Length);
			return result;
		}

    
		/// <summary>
		/// Plaintext is the serial bytes, then the random, then the MD5 of those two; the whole is
		/// Base64-encoded and encrypted by DongleCrypto under the user code.
		/// </summary>
		private string createDongleInfo(string dongleSerial, byte[] random) 
		{
			byte[] dongleSerialBytes   = getUTF8Bytes(dongleSerial);
			byte[] toBeHashedBytes     = mergeByteArrays(dongleSerialBytes, random); 
			byte[] dongleHashBytes     = getMD5Hash(toBeHashedBytes);
			byte[] toBeEncryptedBytes  = mergeByteArrays(toBeHashedBytes, dongleHashBytes);
			string toBeEncrypted       = Convert.ToBase64String(toBeEncryptedBytes);
			DongleCrypto encrypt       = new DongleCrypto();
			string result              = encrypt.Encrypt(toBeEncrypted, "notused", dongleUserCode);
			return result;    
		}
	}
}
