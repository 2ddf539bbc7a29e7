using System;
using System.Security.Cryptography;

namespace GenericHid
{
    /// <summary>
    /// Encryption of code files with a password. An encrypted file holds a random salt, the
    /// AES-CBC cipher text and an HMAC-SHA256 over both; the keys are derived from the password
    /// and the salt. Decrypt throws CryptographicException for a wrong password or a file that is
    /// not an encrypted code file.
    /// </summary>
    internal static class EncDec
    {
        /// <summary>
        /// Changing any of these three constants makes files encrypted before the change impossible
        /// to decrypt.
        /// </summary>
        private const int SaltSize = 16;
        private const int MacSize = 32;
        private const int Iterations = 10000;

        public static byte[] Encrypt(byte[] data, string password)
        {
            byte[] salt = new byte[SaltSize];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);

            byte[] macKey;
            byte[] cipher;
            using (Aes aes = CreateAes(password, salt, out macKey))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
            }

            // Layout is salt (16) | cipher text | MAC (32). A 17-byte input pads to 32 bytes of
            // cipher text, giving 16 + 32 + 32 = 80 bytes.
            byte[] result = new byte[SaltSize + cipher.Length + MacSize];
            Buffer.BlockCopy(salt, 0, result, 0, SaltSize);
            Buffer.BlockCopy(cipher, 0, result, SaltSize, cipher.Length);
            using (HMACSHA256 hmac = new HMACSHA256(macKey))
            {
                // The MAC covers the salt as well as the cipher text, so a changed salt also fails
                // the check.
                byte[] mac = hmac.ComputeHash(result, 0, SaltSize + cipher.Length);
                Buffer.BlockCopy(mac, 0, result, SaltSize + cipher.Length, MacSize);
            }
            return result;
        }

        public static byte[] Decrypt(byte[] data, string password)
        {
            // Fewer than 48 bytes cannot hold a salt and a MAC.
            if (data.Length < SaltSize + MacSize)
                throw new CryptographicException("The file is not an encrypted code file.");

            byte[] salt = new byte[SaltSize];
            Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
            int cipherLength = data.Length - SaltSize - MacSize;

            byte[] macKey;
            using (Aes aes = CreateAes(password, salt, out macKey))
            {
                using (HMACSHA256 hmac = new HMACSHA256(macKey))
                {
                    byte[] mac = hmac.ComputeHash(data, 0, SaltSize + cipherLength);
                    int difference = 0;
                    // All 32 bytes are compared without stopping early, so the time taken does not
                    // depend on where the first difference lies.
                    for (int i = 0; i < MacSize; i++) difference |= mac[i] ^ data[SaltSize + cipherLength + i];
                    if (difference != 0)
                        throw new CryptographicException("Wrong password or wrong code file.");
                }
                // Decryption runs only after the MAC matched, so a wrong password is reported by
                // the MAC check, never by a padding error.
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, SaltSize, cipherLength);
                }
            }
        }

        private static Aes CreateAes(string password, byte[] salt, out byte[] macKey)
        {
            // A null password derives the same keys as an empty one.
            using (Rfc2898DeriveBytes keys = new Rfc2898DeriveBytes(password ?? "", salt, Iterations))
            {
                Aes aes = Aes.Create();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                // 80 bytes come from one PBKDF2 stream: 32 for the AES key, 16 for the IV, 32 for
                // the MAC key. Encrypt and Decrypt depend on this order.
                aes.Key = keys.GetBytes(32);
                aes.IV = keys.GetBytes(16);
                macKey = keys.GetBytes(32);
                return aes;
            }
        }
    }
}
