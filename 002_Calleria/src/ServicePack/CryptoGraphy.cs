/*
 * Turns a Base64 string back into UTF-8 text. The decoded bytes go through AES-256 in CBC mode
 * with PKCS7 padding, and both the key and the IV come from one PBKDF2 stream over a fixed pass
 * phrase and salt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CalleriaSoft.Common
{
    /// <summary>
    /// Decrypts the registry values the setup stores encrypted (InstallProcess): Base64 text of
    /// AES-256-CBC cipher bytes, key and IV derived from the product's pass phrase.
    /// </summary>
    public static class CryptoGraphy
    {
        private const string PassPhrase = "CalleriaSoft";
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("CalleriaSoftSetup");

        public static string DecryptText(string cipherText)
        {
            // Malformed Base64 throws FormatException here, and this method catches nothing.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);

            using (Rfc2898DeriveBytes keyBytes = new Rfc2898DeriveBytes(PassPhrase, Salt, 1000))
            using (Aes aes = Aes.Create())
            {
                // The key takes the first 32 derived bytes and the IV the next 16, so swapping
                // these two calls would change both.
                aes.Key = keyBytes.GetBytes(32);
                aes.IV = keyBytes.GetBytes(16);
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                using (MemoryStream ms = new MemoryStream(cipherBytes))
                using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (StreamReader sr = new StreamReader(cs, Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
        }
    }
}
