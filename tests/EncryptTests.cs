/*
 * Checks two string ciphers for a round trip: EncryptHelper with an explicit or built-in key, and
 * DataHelper with a password. Each ciphertext must differ from its input. Decrypting a keyed
 * cipher with any other key must throw. MD5Encrypt is checked against a fixed digest.
 */
using K3CloudAssistant.Common;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class EncryptTests
    {
        [Fact]
        public void EncryptWithAKeyRoundTripsAndNeedsThatKey()
        {
            string sCipher = EncryptHelper.EEncrypt("口令 pass", "k3key");
            Assert.NotEqual("口令 pass", sCipher);
            Assert.Equal("口令 pass", EncryptHelper.Decrypt(sCipher, "k3key"));
            Assert.ThrowsAny<System.Exception>(() => EncryptHelper.Decrypt(sCipher, "other"));
        }

        [Fact]
        public void EncryptWithoutAKeyRoundTripsWithTheBuiltInKey()
        {
            string sCipher = EncryptHelper.EEncrypt("口令 pass");
            Assert.NotEqual("口令 pass", sCipher);
            Assert.Equal("口令 pass", EncryptHelper.Decrypt(sCipher));
            // An empty string decrypts to an empty string instead of throwing.
            Assert.Equal("", EncryptHelper.Decrypt(""));
        }

        [Fact]
        public void DataHelperEncryptRoundTripsWithItsPassword()
        {
            string sCipher = DataHelper.Encrypt("口令 pass", "cfgkey");
            Assert.NotEqual("口令 pass", sCipher);
            Assert.Equal("口令 pass", DataHelper.Decrypt(sCipher, "cfgkey"));
            Assert.ThrowsAny<System.Exception>(() => DataHelper.Decrypt(sCipher, "other"));
        }

        [Fact]
        public void MD5EncryptGivesTheUpperCaseHexDigest()
        {
            // "abc" is the common MD5 check value, and the helper must return its digest as 32
            // upper-case hex digits.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", EncryptHelper.MD5Encrypt("abc"));
        }
    }
}
