using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CYVARO.RPA.Core.Common
{
    /// <summary>
    /// Encrypt and Decrypt are a pair (token.json is written by one and read back by the other):
    /// AES-256-CBC with a fixed key, a random IV before the cipher text, all in Base64.
    /// </summary>
    public static class SercurityUtils
    {
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("CYVARO.RPA.Core.Common.SercurityUtils"));

        public static string Encrypt(string text)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(text);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
                }
            }
        }

        public static string Decrypt(string text)
        {
            var data = Convert.FromBase64String(text);
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                aes.IV = data.Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
                }
            }
        }
    }
}
