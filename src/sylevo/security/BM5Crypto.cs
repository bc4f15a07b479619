/*
 * Encrypts and decrypts data with Rijndael under a key derived from the caller's password and the
 * class salt. It compresses with the base class before encrypting and decompresses after
 * decrypting. EncryptBytes puts a 4-byte IV length and the IV itself in front of its output, and
 * DecryptBytes reads that header back to rebuild the cipher, so the two methods must keep that
 * layout in step. Encrypt and Decrypt only add UTF-8 and Base64 around the byte methods.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using homegrown.util;

namespace sylevo.security
{
	public class BM5Crypto : homegrown.cryptography.Crypto
	{		
		public override byte[] EncryptBytes(byte[] b,string p)
		{
            // When the data or the password is reported empty, both byte methods throw
            // ArgumentNullException rather than returning null.
            if (ByteUtil.IsEmpty(b))
                throw new ArgumentNullException("b");
            if (StringUtil.IsEmpty(p))
                throw new ArgumentNullException("p");
            
            byte[] StreamOutput = null;
            // Compression happens before encryption, so DecryptBytes must decompress only after it
            // has decrypted.
            byte[] StreamInput = base.CompressBytes(b);

            RijndaelManaged RijndaelKey = null;
            try
            {
                PasswordDeriveBytes PasswordKey = new PasswordDeriveBytes(p, this.salt);

                RijndaelKey = new RijndaelManaged();

                // Setup the encryptor and the key
                RijndaelKey.Key = PasswordKey.GetBytes(RijndaelKey.KeySize / 8);
                // The IV is the one this new RijndaelManaged instance generated itself, so it
                // differs on each call and has to travel with the ciphertext.
                ICryptoTransform icryptoTransform = RijndaelKey.CreateEncryptor(RijndaelKey.Key, RijndaelKey.IV);

                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                {
                    // Header layout: with the default 128-bit block the IV is 16 bytes, so the
                    // output starts with the 4-byte value 16 and then those 16 IV bytes, 20 bytes
                    // in all before the ciphertext.
                    memoryStream.Write(BitConverter.GetBytes(RijndaelKey.IV.Length), 0, 4);
                    memoryStream.Write(RijndaelKey.IV, 0, RijndaelKey.IV.Length);

                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, icryptoTransform, CryptoStreamMode.Write))
                    {
                        using (System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(cryptoStream))
                        {
                            binaryWriter.Write(StreamInput);
                        }
                    }
                    // ToArray runs after the CryptoStream is disposed, and disposing it writes the
                    // final padded block; a MemoryStream still returns its contents after it is
                    // closed.
                    StreamOutput = memoryStream.ToArray();
                }
            }
            finally
            {
                if (RijndaelKey != null)
                    RijndaelKey.Clear();
            }
            return StreamOutput;         
		}

		public override byte[] DecryptBytes(byte[] b, string p)
		{
            RijndaelManaged RijndaelKey = null;
            byte[] StreamOutput = null;

            if (ByteUtil.IsEmpty(b))
                throw new ArgumentNullException("b");
            if (StringUtil.IsEmpty(p))
                throw new ArgumentNullException("p");


            try
            {
                PasswordDeriveBytes PasswordKey = new PasswordDeriveBytes(p, this.salt);

                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(b))
                {
                    RijndaelKey = new RijndaelManaged();

                    // Setup the decryptor and the key
                    RijndaelKey.Key = PasswordKey.GetBytes(RijndaelKey.KeySize / 8);
                    byte[] iv_len = new byte[4];
                    // Reads the length prefix in the machine's byte order, the order BitConverter
                    // used when EncryptBytes wrote it.
                    memoryStream.Read(iv_len, 0, 4);
                    int iv_length = BitConverter.ToInt32(iv_len, 0);
                    byte[] iv_data = new byte[iv_length];
                    memoryStream.Read(iv_data, 0, iv_length);
                    RijndaelKey.IV = iv_data;
                    ICryptoTransform icryptoTransform = RijndaelKey.CreateDecryptor(RijndaelKey.Key, RijndaelKey.IV);

                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, icryptoTransform, CryptoStreamMode.Read))
                    {
                        using (System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(cryptoStream))
                        {
                            // Asks for at most the ciphertext length, so for a 68-byte input with
                            // a 16-byte IV it asks for 68 - 4 - 16 = 48 bytes; padding makes the
                            // plaintext shorter, so ReadBytes returns only what decrypts.
                            StreamOutput = binaryReader.ReadBytes(b.Length - 4 - iv_length);
                        }
                    }
                }
            }
            finally
            {
                if (RijndaelKey != null)
                    RijndaelKey.Clear();
            }
            return DeCompressBytes(StreamOutput);
		}
        
        public override string Encrypt(string s, string p)
        {
            byte[] bStrIn = System.Text.Encoding.UTF8.GetBytes(s);

            return Convert.ToBase64String(this.EncryptBytes(bStrIn, p));
        }

        public override string Decrypt(string s, string p)
        {
            byte[] bStrIn = Convert.FromBase64String(s);

            return System.Text.Encoding.UTF8.GetString(this.DecryptBytes(bStrIn, p));
        }               

		/// <summary>
		/// Fixed salt for key derivation, shared by both directions; changing it makes earlier
		/// output undecryptable.
		/// </summary>
		private byte[] salt = System.Text.Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
	}
}
