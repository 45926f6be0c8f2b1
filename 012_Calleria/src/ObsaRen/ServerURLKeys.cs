/*
 * Pairs a random GUID, made once per process, with its encrypted form, and validates a key pair by
 * decrypting its second part and comparing it with the first.
 */
using System;
using Calleria.Activation;

namespace ObsaRen
{
    public static class ServerURLKeys
    {
        private static Guid entryGId = Guid.NewGuid();
        /// <summary>
        /// Depends on entryGId being declared above, since static fields initialize in textual
        /// order.
        /// </summary>
        public static Tuple<string, string> Keys = Tuple.Create<string, string>(entryGId.ToString(), CryptoEngineForLicense.Encrypt(entryGId.ToString()));
        public static void Validate(string EntryKey, string PassKey)
        {
            var decryptedKey = CryptoEngineForLicense.Decrypt(PassKey);
            // Comparison is exact and case-sensitive; any mismatch throws.
            if (!decryptedKey.Equals(EntryKey))
            {
                throw new Exception("Failed Key Validation");
            }
        }
    }
}
