using System;
using System.Security.Cryptography;
using Jallavik.Shared.Common.Crypto;
using Xunit;

namespace EAranesReplicator.Tests
{
    public class CryptoTests
    {
        // Two-key triple DES on single blocks matches the framework's TripleDES (ECB, no padding).
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TripleDesBlockMatchesFramework(bool encrypt)
        {
            CipherDir dir = encrypt ? CipherDir.ENCRYPTION : CipherDir.DECRYPTION;
            var rnd = new Random(46);
            for (int n = 0; n < 20; n++)
            {
                byte[] key = new byte[16], block = new byte[8], output = new byte[8];
                rnd.NextBytes(key);
                rnd.NextBytes(block);
                var ede = new ECrypto3DES_EDE2 { m_dir = dir };
                ede.UncheckedSetKey(key);
                ede.ProcessAndXorBlock(block, null, ref output);

                using (var tdes = TripleDES.Create())
                {
                    tdes.Mode = CipherMode.ECB;
                    tdes.Padding = PaddingMode.None;
                    tdes.Key = key;
                    using (var t = encrypt ? tdes.CreateEncryptor() : tdes.CreateDecryptor())
                        Assert.Equal(t.TransformFinalBlock(block, 0, 8), output);
                }
            }
        }

        [Fact]
        public void EncryptedStringDecryptsOnlyWithItsKey()
        {
            string text = "Pässwort 123, a little longer than one block";
            string enc = ECryptoManager.EncryptString(text, "<decryption-key>");
            Assert.StartsWith("$", enc);
            Assert.Equal(text, ECryptoManager.DecryptString(enc, "<decryption-key>"));
            // Decode answers false on a wrong key and ECryptoManager then returns its empty start value.
            Assert.Equal("", ECryptoManager.DecryptString(enc, "another-key"));
            // A changed ciphertext block fails the MAC check, and no text of it comes out.
            string altered = enc.Substring(0, 33) + (enc[33] == '0' ? '1' : '0') + enc.Substring(34);
            Assert.Equal("", ECryptoManager.DecryptString(altered, "<decryption-key>"));
        }
    }
}
