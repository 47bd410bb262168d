using System;
using System.Security.Cryptography;
using System.Text;

namespace RalsaFen.DB.Utils
{
    /// <summary>
    /// Symmetric cipher of the key file, stored passwords and token claims. The same text always
    /// gives the same base64 cipher text, so stored values can be compared; useHashing picks
    /// whether the key is hashed first.
    /// </summary>
    public static class IwCript
    {
        private const string key = "RalsaFen.IwCript.SymmetricKey.01";

        public static string Encrypt(string text, bool useHashing = true)
        {
            if (text == null) return null;
            using (var aes = Create(useHashing))
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.EncryptEcb(bytes, PaddingMode.PKCS7));
            }
        }

        public static string Decrypt(string text, bool useHashing = true)
        {
            if (text == null) return null;
            using (var aes = Create(useHashing))
            {
                var bytes = aes.DecryptEcb(Convert.FromBase64String(text), PaddingMode.PKCS7);
                return Encoding.UTF8.GetString(bytes);
            }
        }

        private static Aes Create(bool useHashing)
        {
            var aes = Aes.Create();
            var raw = Encoding.UTF8.GetBytes(key);
            aes.Key = useHashing ? SHA256.HashData(raw) : raw;
            return aes;
        }
    }
}
