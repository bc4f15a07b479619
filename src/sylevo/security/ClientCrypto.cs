/*
 * Encrypts with Rijndael in CBC mode and a fixed IV. It derives a 256-bit key from the password
 * through PasswordDeriveBytes with SHA1, two iterations and a fixed salt, so the same input and
 * password always give the same ciphertext. The byte methods compress before encrypting and
 * decompress after decrypting with the base class's byte helpers, and they return null for null or
 * empty input. The string methods repeat the same cipher setup but use the base class's Compress
 * and DeCompress plus Base64, not the byte methods, so each pair must be used together.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace sylevo.security
{
    public class ClientCrypto : homegrown.cryptography.Crypto
    {
		/// <summary>
		/// Salt shared by all four methods; changing it leaves earlier ciphertext undecryptable.
		/// </summary>
		private const string saltValue = "SALT_PLACEHOLDER";
		// This constant is used to determine the hash algorithm.
		private const string hashAlgorithm = "SHA1";
		/// <summary>
		/// Key length in bits; keySize / 8 asks PasswordDeriveBytes for 32 key bytes.
		/// </summary>
		private const int keySize = 256;
		// This constant determines the number of iterations for the password bytes generation function.
		private const int passwordIterations = 2;
		/// <summary>
		/// Its ASCII bytes become the IV, so it must stay 16 characters to match Rijndael's default
		/// 128-bit block.
		/// </summary>
		private const string initVector = "IV_PLACEHOLDER16";

        public override byte[] DecryptBytes(byte[] b, string p)
        {

            // Null or empty data yields null instead of an exception.
            if ((b == null) || (b.Length == 0)) return null;

            byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);
            byte[] cipherTextBytes = b;

            // Must be built with the same salt, hash and iteration count as in EncryptBytes to
            // reproduce the same key.
            PasswordDeriveBytes password = new PasswordDeriveBytes(p, saltValueBytes, hashAlgorithm, passwordIterations);

            byte[] keyBytes = password.GetBytes(keySize / 8);

            RijndaelManaged symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(cipherTextBytes);
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            // Sized to the ciphertext, which padding makes at least as long as the plaintext;
            // bytes past the decrypted data stay zero and are handed to DeCompressBytes along with
            // it.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];

            cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();

            return this.DeCompressBytes(plainTextBytes);
        }

        public override byte[] EncryptBytes(byte[] b, string p)
        {
            if ((b == null) || (b.Length == 0)) return null;

            // Compressed before encryption; DecryptBytes decompresses as its last step.
            byte[] bStrInbytes = this.CompressBytes(b);
            byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);
            byte[] plainTextBytes = bStrInbytes;

            PasswordDeriveBytes password = new PasswordDeriveBytes(p, saltValueBytes, hashAlgorithm, passwordIterations);

            byte[] keyBytes = password.GetBytes(keySize / 8);

            RijndaelManaged symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            // FlushFinalBlock writes the last, padded block before ToArray runs; with the default
            // PKCS7 padding, 20 compressed bytes become 32 bytes of ciphertext.
            cryptoStream.FlushFinalBlock();

            byte[] cipherTextBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();

            return cipherTextBytes;
        }

        public override string Encrypt(string s, string p)
        {
            byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);
            // Compress takes the string directly, so this output must be undone by Decrypt with
            // DeCompress rather than by DecryptBytes.
            byte[] plainTextBytes = this.Compress(s);

            PasswordDeriveBytes password = new PasswordDeriveBytes(p, saltValueBytes, hashAlgorithm, passwordIterations);

            byte[] keyBytes = password.GetBytes(keySize / 8);

            RijndaelManaged symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            cryptoStream.FlushFinalBlock();

            byte[] cipherTextBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();

            string cipherText = Convert.ToBase64String(cipherTextBytes);

            return cipherText;
        }

        public override string Decrypt(string s, string p)
        {
            byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);
            // Input that is not valid Base64 makes FromBase64String throw a FormatException.
            byte[] cipherTextBytes = Convert.FromBase64String(s);

            PasswordDeriveBytes password = new PasswordDeriveBytes(p, saltValueBytes, hashAlgorithm, passwordIterations);

            byte[] keyBytes = password.GetBytes(keySize / 8);

            RijndaelManaged symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(cipherTextBytes);
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor,CryptoStreamMode.Read);

            byte[] plainTextBytes = new byte[cipherTextBytes.Length];

            cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();

            return this.DeCompress(plainTextBytes);
        }
    }

}
