using System;
using System.Security.Cryptography;
using System.Text;

namespace Installer.Helpers
{
    /// <summary>
    /// Reads the user's encrypted data files: Base64 text of AES-CBC (PKCS7) data whose key is the
    /// SHA-256 and whose IV is the MD5 of the key string.
    /// </summary>
    public static class CryptHelper
    {
        public static string Decrypt(string text, string key = "<user-settings-key>")
        {
            var keyBytes = Encoding.UTF8.GetBytes(key);
            var data = Convert.FromBase64String(text.Trim());

            using (var sha256 = SHA256.Create())
            using (var md5 = MD5.Create())
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(sha256.ComputeHash(keyBytes), md5.ComputeHash(keyBytes)))
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
