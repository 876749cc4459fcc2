using System;
using System.Security.Cryptography;
using System.Text;

namespace ChromiumConcept.Util
{
    /// <summary>
    /// TripleDES (ECB, PKCS7) encryption of text, as used by the licence file and the trial start
    /// date; the encrypted text is Base64.
    /// </summary>
    public static class EncDec
    {
        public static string Encrypt(string toEncrypt, bool useHashing, string key)
        {
            byte[] data = Encoding.UTF8.GetBytes(toEncrypt);
            using (var tripleDes = Create(useHashing, key))
            using (var transform = tripleDes.CreateEncryptor())
            {
                return Convert.ToBase64String(transform.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decrypt(string cipherString, bool useHashing, string key)
        {
            byte[] data = Convert.FromBase64String(cipherString);
            using (var tripleDes = Create(useHashing, key))
            using (var transform = tripleDes.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(transform.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// The key is the MD5 hash of the key text when useHashing, else the key text itself.
        /// </summary>
        private static TripleDESCryptoServiceProvider Create(bool useHashing, string key)
        {
            byte[] keyBytes;
            if (useHashing)
            {
                using (var md5 = new MD5CryptoServiceProvider())
                {
                    keyBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                }
            }
            else
            {
                keyBytes = Encoding.UTF8.GetBytes(key);
            }
            return new TripleDESCryptoServiceProvider { Key = keyBytes, Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 };
        }
    }
}
