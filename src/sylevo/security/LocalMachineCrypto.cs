/*
 * Protects data with Windows DPAPI in the local-machine scope and uses a fixed salt as extra
 * entropy, so any account on the same machine can unprotect it. The password argument is ignored,
 * and the string methods add UTF-8 and Base64 around the byte methods.
 */
using System;
using System.Text;
using homegrown.cryptography;
using System.Security.Cryptography;

namespace sylevo.security
{
    public class LocalMachineCrypto : Crypto
    {
        /// <summary>
        /// Passed as entropy on both calls; Unprotect fails unless it matches what Protect used.
        /// </summary>
        private byte[] salt = UTF8Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

        public override byte[] EncryptBytes(byte[] b, string p)
        {
            return ProtectedData.Protect(b, salt, DataProtectionScope.LocalMachine);
        }

        public override byte[] DecryptBytes(byte[] b, string p)
        {
            return ProtectedData.Unprotect(b, salt, DataProtectionScope.LocalMachine);
        }

        public override string Encrypt(string s, string p)
        {
            return Convert.ToBase64String(EncryptBytes(UTF8Encoding.UTF8.GetBytes(s), p));
        }

        public override string Decrypt(string s, string p)
        {
            return UTF8Encoding.UTF8.GetString(DecryptBytes(Convert.FromBase64String(s), p));
        }
    }
}
