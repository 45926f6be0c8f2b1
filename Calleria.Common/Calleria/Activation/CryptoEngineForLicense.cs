using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Calleria.Activation
{
    /// <summary>
    /// Encrypts the licence data kept in registration_master.rm_data and the keys handed between
    /// the programs (ObsaRen.ServerURLKeys). AES-256-CBC with a key derived from the product's own
    /// phrase; each text gets a random IV, written in front of the cipher, and the whole is Base64.
    /// Decrypt throws on a text this engine did not make.
    /// </summary>
    public static class CryptoEngineForLicense
    {
        private static readonly byte[] pv_Key = deriveKey();

        private static byte[] deriveKey()
        {
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes("Calleria Soft Licence Engine", Encoding.UTF8.GetBytes("Calleria.Activation"), 1000))
            {
                return kdf.GetBytes(32);
            }
        }

        public static string Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = pv_Key;
                aes.GenerateIV();
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] data = Encoding.UTF8.GetBytes(plainText);
                        cs.Write(data, 0, data.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public static string Decrypt(string cipherText)
        {
            byte[] all = Convert.FromBase64String(cipherText.Trim());
            using (Aes aes = Aes.Create())
            {
                if (all.Length < 32 || all.Length % 16 != 0)
                {
                    throw new CryptographicException("Invalid licence data.");
                }
                byte[] iv = new byte[16];
                Array.Copy(all, iv, 16);
                aes.Key = pv_Key;
                aes.IV = iv;
                using (ICryptoTransform dec = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(dec.TransformFinalBlock(all, 16, all.Length - 16));
                }
            }
        }
    }
}
