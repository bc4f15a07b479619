/*
 * Deflate compression and decompression, for raw bytes and for UTF-8 strings, plus virtual encrypt
 * and decrypt methods that in this class only store the passphrase and return their input
 * unchanged. The one-argument Encrypt and Decrypt reuse the stored passphrase, so they depend on
 * the constructor or an earlier call having set it.
 */
using System.IO;
using System.Text;

using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace homegrown.cryptography
{
	public class Crypto
	{
		protected byte[] CompressBytes(byte[] b)
		{
			try
			{
				MemoryStream ms = new MemoryStream();

				Stream s = new DeflaterOutputStream(ms);
				s.Write(b, 0, b.Length);
				// Close flushes the deflater's final block into ms; calling ToArray before this
				// would give truncated output, and ToArray still works on the closed MemoryStream.
				s.Close();
				
				byte[] compressedBytes = ms.ToArray();
				return compressedBytes;
			} 
			catch
			{
				// Any failure comes back as null instead of an exception, so callers must check
				// for null.
				return null;
			}
		}

		protected byte[] DeCompressBytes(byte[] b)
		{
			byte[] tempBuffer = new byte[4096];

			MemoryStream memoryStream = new MemoryStream();

			// A null array throws here, outside the try, rather than returning null.
			Stream inputStream = new InflaterInputStream(new MemoryStream(b));
			
			try
			{
				while(true)
				{
					int num = inputStream.Read(tempBuffer, 0, tempBuffer.Length);
					// Read returns 0 once the inflated data is exhausted, so output is gathered in
					// 4096-byte chunks until then.
					if(num <= 0) break;
					memoryStream.Write(tempBuffer, 0, num);
				}

				inputStream.Close();

				b = memoryStream.ToArray();

				return b;
			}
				
			catch{ return null; }
		}

		/// <summary>
		/// Unlike CompressBytes, there is no try here, so errors propagate to the caller.
		/// </summary>
		protected byte[] Compress(string strInput)
		{
			byte[] bytInput = System.Text.Encoding.UTF8.GetBytes(strInput);

            MemoryStream ms = new MemoryStream();
			Stream s = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.DeflaterOutputStream(ms);
            s.Write(bytInput, 0, bytInput.Length);
            s.Close();
            
			byte[] bytOutput = ms.ToArray();

           return bytOutput;
     }

      /// <summary>
      /// Decomperss the byte array input and return the decompressed string
      /// </summary>
      /// <param name="bytInput"></param>
      /// <returns></returns>
	  protected string DeCompress(byte[] bytInput)
      {
            string decompressed = "";
			int num = 0;
			byte[] buff = new byte[4096];
			MemoryStream decompressedBytes = new MemoryStream();
 			Stream s = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.InflaterInputStream(new MemoryStream(bytInput));

            try
			{
            
				while(true)
				{
					int len = s.Read(buff, 0, buff.Length);
					if(len <= 0) break;
					num += len;
					decompressedBytes.Write(buff, 0, len);
				}
 
				s.Close();

				decompressed = System.Text.Encoding.UTF8.GetString(decompressedBytes.ToArray());
				
                return decompressed;
			}
				
			catch{return null;}

     }

		#region commands

		//only sub classes will support password protection
		//by storing and using this passphrase as the default pass phrase
		protected string passPhrase;

		/// <summary>
		/// Each base version records p as the new passPhrase and returns its input unchanged.
		/// </summary>
		public virtual string Encrypt(string s, string p){passPhrase = p;return s;}
		public virtual string Decrypt(string s, string p){passPhrase = p;return s;}

		public virtual byte[] EncryptBytes(byte[] b, string p){passPhrase = p;return b;}
		public virtual byte[] DecryptBytes(byte[] b, string p){passPhrase = p;return b;}

		/// <summary>
		/// Uses whatever passPhrase is stored, which stays null after the parameterless constructor
		/// until a two-argument call sets it.
		/// </summary>
		public string Encrypt(string s){return Encrypt(s, passPhrase);}
		public string Decrypt(string s){return Decrypt(s, passPhrase);}

		public Crypto(){}
		public Crypto(string p){passPhrase = p;}

		#endregion

	}
}
