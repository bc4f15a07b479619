/*
 * Encrypts and decrypts strings and byte arrays with Rijndael in CBC mode. The key comes from the
 * caller's pass phrase and a fixed salt through PasswordDeriveBytes, and the initialization vector
 * is fixed. The string pair carries ciphertext as Base64 text. The byte pair compresses after
 * encrypting and decompresses before decrypting, so EncryptBytes output can only be read back by
 * DecryptBytes. Each call builds its own key and transform from the shared constants.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Microsoft.Win32;

namespace homegrown.cryptography
{
	/// <summary>
	/// http://www.codeproject.com/csharp/Encryption.asp
	/// http://www.csharphelp.com/archives/archive329.html
	/// </summary>
	public class RijandelCrypto : Crypto 
	{
		#region enryption
		/// <summary>
		/// The same pass phrase and the fixed IV give the same ciphertext for the same text on
		/// every call; the text's UTF-8 bytes are encrypted and returned as Base64.
		/// </summary>
		public override string Encrypt(string s, string p)
		{
			passPhrase = p;
			byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
			byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

			byte[] plainText = Encoding.UTF8.GetBytes(s);

			PasswordDeriveBytes password = new PasswordDeriveBytes(p, saltValueBytes, hashAlgorithm, passwordIterations);

			// 256 / 8 = 32, so 32 key bytes are requested, a valid Rijndael key length.
			byte[] keyBytes = password.GetBytes(keySize/8);

			RijndaelManaged symmetricKey = new RijndaelManaged();

			symmetricKey.Mode = CipherMode.CBC;

            ICryptoTransform encryptor= symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

			MemoryStream memoryStream = new MemoryStream();

			CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

			cryptoStream.Write(plainText, 0, plainText.Length);

			// FlushFinalBlock writes the padded last block; calling ToArray before it would lose
			// up to one 16-byte block.
			cryptoStream.FlushFinalBlock();

			byte[] cryptedBytes = memoryStream.ToArray();

			memoryStream.Close();
			cryptoStream.Close();

			string cryptText = Convert.ToBase64String(cryptedBytes);
    
            return cryptText;
		}

		/// <summary>
		/// Reverses Encrypt by turning the Base64 text back into bytes and decrypting them with the
		/// key re-derived from p; malformed Base64 throws FormatException.
		/// </summary>
		public override string Decrypt(string s, string p)
		{
			passPhrase = p;
			byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
			byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

			byte[] cryptedBytes = Convert.FromBase64String(s);

			PasswordDeriveBytes password = new PasswordDeriveBytes(p, saltValueBytes, hashAlgorithm, passwordIterations);

			byte[] keyBytes = password.GetBytes(keySize/8);

			RijndaelManaged symmetricKey = new RijndaelManaged();

			symmetricKey.Mode = CipherMode.CBC;

            ICryptoTransform decryptor= symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

			MemoryStream memoryStream = new MemoryStream(cryptedBytes);

			CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

			// Padding means the plaintext is never longer than the ciphertext, so this buffer fits
			// it; decryptedCount marks how much of it the UTF-8 decoding uses.
			byte[] plainText = new byte[cryptedBytes.Length];

			int decryptedCount = cryptoStream.Read(plainText, 0, plainText.Length);

			memoryStream.Close();
			cryptoStream.Close();

			string decryptedText = Encoding.UTF8.GetString(plainText, 0, decryptedCount);
    
            return decryptedText;
		}

		#region byte level

		/// <summary>
		/// Deflates b into a new array; any exception gives null, which EncryptBytes passes on as
		/// its result.
		/// </summary>
		byte[] CompressBytes(byte[] b)
		{
			try
			{
				MemoryStream ms = new MemoryStream();

				Stream s = new DeflaterOutputStream(ms);
				s.Write(b, 0, b.Length);
				s.Close();
				
				byte[] compressedBytes = ms.ToArray();
				return compressedBytes;
			} 
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Inflates b 4096 bytes at a time until Read returns 0; an exception inside the loop gives
		/// null.
		/// </summary>
		byte[] DeCompressBytes(byte[] b)
		{
			byte[] tempBuffer = new byte[4096];

			MemoryStream memoryStream = new MemoryStream();

			Stream inputStream = new InflaterInputStream(new MemoryStream(b));
			
			try
			{
				while(true)
				{
					int num = inputStream.Read(tempBuffer, 0, tempBuffer.Length);
					if(num <= 0) break;
					memoryStream.Write(tempBuffer, 0, num);
				}

				inputStream.Close();

				return memoryStream.ToArray();
			}
				
			catch{ return null; }
		}

		public RijandelCrypto()	{}

		/// <summary>
		/// The input must be EncryptBytes output, because it is inflated first and then decrypted.
		/// Null or empty input returns null, and so does a decompression that fails or yields
		/// nothing.
		/// </summary>
		public override byte[] DecryptBytes(byte[] cryptedBytes, string passwordString)
		{
			passPhrase = passwordString;
			if(cryptedBytes == null || cryptedBytes.Length == 0) return null;

			byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
			byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

			byte[] plainText = DeCompressBytes(cryptedBytes);

			if(plainText == null || plainText.Length == 0) return null;

			PasswordDeriveBytes password = new PasswordDeriveBytes(passwordString, saltValueBytes, hashAlgorithm, passwordIterations);

			byte[] keyBytes = password.GetBytes(keySize/8);

			RijndaelManaged symmetricKey = new RijndaelManaged();

			symmetricKey.Mode = CipherMode.CBC;

            ICryptoTransform decryptor= symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

			MemoryStream memoryStream = new MemoryStream(plainText);

			CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

			byte[] result = new byte[plainText.Length];

			// Shrinks result to the count Read reports, dropping the slack left by padding.
			Array.Resize(ref result, cryptoStream.Read(result, 0, result.Length));

			memoryStream.Close();
			cryptoStream.Close();

			return result;
		}

		/// <summary>
		/// Null or empty input returns null before any key work. Otherwise the bytes are encrypted
		/// as in Encrypt and then deflated.
		/// </summary>
		public override byte[] EncryptBytes(byte[] plainBytes, string passwordString)
		{
			passPhrase = passwordString;

			if(plainBytes == null || plainBytes.Length == 0) return null;

			byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
			byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

			byte[] plainBytes2 = plainBytes;

			PasswordDeriveBytes password = new PasswordDeriveBytes(passwordString, saltValueBytes, hashAlgorithm, passwordIterations);

			byte[] keyBytes = password.GetBytes(keySize/8);

			RijndaelManaged symmetricKey = new RijndaelManaged();

			symmetricKey.Mode = CipherMode.CBC;

            ICryptoTransform encryptor= symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

			MemoryStream memoryStream = new MemoryStream();

			CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

			cryptoStream.Write(plainBytes2, 0, plainBytes2.Length);

			cryptoStream.FlushFinalBlock();

			byte[] cryptedBytes = memoryStream.ToArray();

			memoryStream.Close();
			cryptoStream.Close();

			return CompressBytes(cryptedBytes);
		}

		#endregion
		#endregion

		#region private field data

		/// <summary>
		/// All four public methods share these constants, so changing one makes previously written
		/// data unreadable.
		/// </summary>
		private const string initVector = "@1B2c3D4e5F6g7H8";
		private const string saltValue = "s@1t";
		private const string hashAlgorithm = "SHA1"; //can be SHA1, MD5
		private const int keySize = 256;
		private const int passwordIterations = 2;

		#endregion

	}
}
