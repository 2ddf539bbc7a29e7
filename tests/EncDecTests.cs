/*
 * Round-trip tests of EncDec. Decrypting with the same password returns the input. Decrypt throws
 * a CryptographicException for a password that differs only in case, for an unencrypted buffer and
 * for 100 zero bytes.
 */
using System.Security.Cryptography;
using Xunit;

namespace GenericHid.Tests
{
    public class EncDecTests
    {
        private static readonly byte[] Plain = { 0, 1, 2, 3, 250, 251, 252, 253, 254, 255, 7, 8, 9, 10, 11, 12, 13 };

        [Fact]
        public void DecryptWithTheSamePasswordGivesTheSameBytes()
        {
            // Passes a clone so that the shared Plain array is compared unmodified, whatever
            // Encrypt does with its input.
            byte[] encrypted = EncDec.Encrypt((byte[])Plain.Clone(), "secret");

            Assert.NotEqual(Plain, encrypted);
            Assert.Equal(Plain, EncDec.Decrypt(encrypted, "secret"));
        }

        [Fact]
        public void DecryptThrowsForAWrongPasswordOrAPlainFile()
        {
            byte[] encrypted = EncDec.Encrypt(Plain, "secret");

            Assert.ThrowsAny<CryptographicException>(() => EncDec.Decrypt(encrypted, "Secret"));
            Assert.ThrowsAny<CryptographicException>(() => EncDec.Decrypt(Plain, "secret"));
            Assert.ThrowsAny<CryptographicException>(() => EncDec.Decrypt(new byte[100], "secret"));
        }
    }
}
