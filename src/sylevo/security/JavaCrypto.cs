/*
 * Encrypts UTF-8 text with AES-128 in CBC mode with PKCS7 padding and returns Base64. The key is
 * the first 16 UTF-8 bytes of the password, padded with zeros, and the same 16 bytes also serve as
 * the IV. Each method builds its own cipher, so the two share no state; the byte methods are
 * inherited unchanged.
 */
using System;
using System.Text;
using homegrown.cryptography;
using System.Security.Cryptography;

namespace sylevo.security
{
    public class JavaCrypto : Crypto
    {
        public override string Encrypt(string s, string p)
        {
            RijndaelManaged cipher = new RijndaelManaged();

            cipher.Mode = CipherMode.CBC;
            cipher.Padding = PaddingMode.PKCS7;
            cipher.KeySize = 128;
            cipher.BlockSize = 128;

            byte[] rBytes = Encoding.UTF8.GetBytes(p);
            // Starts as zeros, so the password "ab" gives the bytes 61 62 followed by 14 zero
            // bytes.
            byte[] key = new Byte[16];

            int len = rBytes.Length;

            // Longer passwords are cut off, so a 20-byte password uses only its first 16 bytes.
            if (len > key.Length)
            {
                len = key.Length;
            }

            Array.Copy(rBytes, key, len);

            cipher.Key = key;
            // Since the IV equals the key, the same text and password always produce the same
            // ciphertext.
            cipher.IV = key;

            ICryptoTransform encryptor = cipher.CreateEncryptor();

            byte[] btIn = Encoding.UTF8.GetBytes(s);
            byte[] btBuff = encryptor.TransformFinalBlock(btIn, 0, btIn.Length);

            return Convert.ToBase64String(btBuff);
        }

        public override string Decrypt(string s, string p)
        {
            RijndaelManaged cipher = new RijndaelManaged();

            cipher.Mode = CipherMode.CBC;
            cipher.Padding = PaddingMode.PKCS7;
            cipher.KeySize = 128;
            cipher.BlockSize = 128;

            byte[] btIn = Convert.FromBase64String(s);

            byte[] rBytes = Encoding.UTF8.GetBytes(p);
            byte[] key = new Byte[16];

            int len = rBytes.Length;

            if (len > key.Length)
            {
                len = key.Length;
            }

            Array.Copy(rBytes, key, len);

            cipher.Key = key;
            cipher.IV = key;

            ICryptoTransform decryptor = cipher.CreateDecryptor();

            // If the padding does not check out, for example under a wrong password,
            // TransformFinalBlock throws instead of returning text.
            byte[] btBuff = decryptor.TransformFinalBlock(btIn, 0, btIn.Length);

            return Encoding.UTF8.GetString(btBuff);
        }
    }
}
