/*
 * Turns a string into Base64 text and back with Triple DES in ECB mode with PKCS7 padding. The key
 * comes from a constant in the class, used as it is or MD5-hashed. Encrypt and Decrypt must get
 * the same useHashing flag, or decryption fails or yields other text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace FenviBex.Utils
{
    /// <summary>
    /// Reversible encryption of the values kept in the settings file (saved login, options):
    /// Triple DES, the key hashed with MD5 when useHashing is set, Base64 text.
    /// </summary>
    public static class CryptorEngine
    {
        private const string SecurityKey = "FenviBexCryptorEngineKey";

        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            // Null is encrypted like the empty string, so it decrypts to "" rather than null.
            byte[] data = Encoding.UTF8.GetBytes(toEncrypt ?? string.Empty);
            using (ICryptoTransform transform = CreateProvider(useHashing).CreateEncryptor())
            {
                byte[] result = transform.TransformFinalBlock(data, 0, data.Length);
                return Convert.ToBase64String(result);
            }
        }

        // An absent value ("") decrypts to "".
        public static string Decrypt(string cipherString, bool useHashing)
        {
            if (string.IsNullOrEmpty(cipherString))
                return string.Empty;
            // Text that is not valid Base64 throws here, and nothing is caught.
            byte[] data = Convert.FromBase64String(cipherString);
            using (ICryptoTransform transform = CreateProvider(useHashing).CreateDecryptor())
            {
                byte[] result = transform.TransformFinalBlock(data, 0, data.Length);
                return Encoding.UTF8.GetString(result);
            }
        }

        private static TripleDES CreateProvider(bool useHashing)
        {
            // Without hashing, the UTF-8 bytes must form a valid Triple DES key length of 16 or 24
            // bytes; MD5 always gives 16.
            byte[] key = Encoding.UTF8.GetBytes(SecurityKey);
            if (useHashing)
            {
                using (MD5 md5 = MD5.Create())
                {
                    key = md5.ComputeHash(key);
                }
            }
            // No IV is set, since ECB does not use one, and each call builds a fresh provider.
            TripleDES tdes = TripleDES.Create();
            tdes.Key = key;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            return tdes;
        }
    }
}
