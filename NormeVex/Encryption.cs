using System.Security.Cryptography;

namespace NormeVex
{
    /// <summary>
    /// AES (CBC, PKCS7) with the given key and initialisation vector.
    /// </summary>
    public class Encryption
    {
        private readonly byte[] key;
        private readonly byte[] iv;

        public Encryption(byte[] key, byte[] iv)
        {
            this.key = key;
            this.iv = iv;
        }

        public byte[] Encrypt(byte[] data)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(key, iv))
                return encryptor.TransformFinalBlock(data, 0, data.Length);
        }

        /// <summary>
        /// With quiet set, data that does not decrypt gives null instead of an exception.
        /// </summary>
        public byte[] Decrypt(byte[] data, bool quiet)
        {
            try
            {
                using (var aes = Aes.Create())
                using (var decryptor = aes.CreateDecryptor(key, iv))
                    return decryptor.TransformFinalBlock(data, 0, data.Length);
            }
            catch (CryptographicException) when (quiet)
            {
                return null;
            }
        }
    }
}
