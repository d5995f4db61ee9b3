/*
 * Encrypts a string with a password into a "$"-prefixed hex token, and reverses it. Encode derives
 * a time-based salt, a 3DES-EDE2 key and IV, and an HMAC key from the password. It writes the salt
 * and an encrypted check block, then CBC-encrypts the plaintext with a 20-byte MAC and padding
 * appended. Decode rebuilds the same keys from the stored salt and verifies the check block, then
 * the padding, then the MAC. It returns false at the first mismatch.
 */
using System;
using System.Linq;
using System.Text;

namespace Jallavik.Shared.Common.Crypto
{
    // This class uses helper classes like
    // ECryptoHelper, ECryptoHmac and ECrypto3DES_EDE2

    internal class EDefaultEncryptionWithMAC
    {
        /// <summary>
        /// Always returns true. The token layout is salt (8 bytes), check block (8 bytes), then the
        /// ciphertext blocks. Example: a 5-byte plaintext plus the 20-byte MAC is 25 bytes, padded
        /// by 7 to 32, so the token holds 16+32=48 bytes, which is 96 hex digits after "$".
        /// </summary>
        public static bool Encode(string plaintext, string password, ref string encodeddata)
        {
            // Fetch the required objects.
            UTF8Encoding utf8 = new UTF8Encoding();
            byte[] utf8pass = utf8.GetBytes(password);

            // Generate message data
            byte[] message = utf8.GetBytes(plaintext);
            byte[] plainmessage = message;

            // Generate and prepare key for HMAC
            byte[] hmackey = new byte[16];
            // The HMAC key depends only on the password, so Decode can rebuild it without the
            // salt.
            ECryptoHelper.Mash(utf8pass, ref hmackey, 1);
            ECryptoHmac hmac = new ECryptoHmac();
            hmac.UncheckedSetKey(hmackey);

            // Generate salt
            byte[] saltsource = utf8.GetBytes(DateTime.Now.Ticks.ToString());
            byte[] unencryptedsalt = new byte[utf8pass.Length + saltsource.Length];
            Array.Copy(utf8pass, unencryptedsalt, utf8pass.Length);
            Array.Copy(saltsource, 0, unencryptedsalt, utf8pass.Length, saltsource.Length);
            byte[] salt = new byte[8];
            ECryptoHelper.DefaultHash(unencryptedsalt, ref salt);
            Array.Resize(ref salt, 8);

            // Generate seed
            byte[] seedsource = new byte[8];
            // seedsource holds the hash of the password followed by the salt; Decode recomputes
            // this same value to check the password.
            byte[] saltxorderedpass = new byte[utf8pass.Length + salt.Length];
            ECryptoHelper.CopyBytes(utf8pass, 0, utf8pass.Length, ref saltxorderedpass, 0);
            ECryptoHelper.CopyBytes(salt, 0, salt.Length, ref saltxorderedpass, utf8pass.Length);
            ECryptoHelper.DefaultHash(saltxorderedpass, ref seedsource);

            // Generate key and IV
            byte[] key = new byte[16];
            byte[] iv = new byte[8];
            // Key and IV depend on both password and salt, which is why the salt is stored
            // unencrypted at meta offset 0.
            ECryptoHelper.GenerateKeyIV(utf8pass, salt, ref key, ref iv);

            // Prepare meta block
            byte[] meta = new byte[16];
            ECryptoHelper.CopyBytes(salt, 0, 8, ref meta, 0);

            // Prepare 3-DES cipher
            ECrypto3DES_EDE2 tripledes = new ECrypto3DES_EDE2();
            tripledes.m_dir = CipherDir.ENCRYPTION;
            tripledes.UncheckedSetKey(key);

            // 3-DES in CBC-mode for the meta block
            byte[] special = new byte[8];
            // The check block is the IV xored with the password/salt hash, encrypted and stored at
            // meta offset 8. Its ciphertext also becomes the CBC chaining value for the first
            // message block.
            special = iv;
            byte[] xorin = new byte[8];
            xorin = ECryptoHelper.CopyBytes(seedsource, 0, 8);
            ECryptoHelper.xorbuf(ref special, xorin, 8);
            tripledes.ProcessAndXorBlock(special, null, ref special);
            ECryptoHelper.CopyBytes(special, 0, 8, ref meta, 8);

            // MAC
            hmac.Update(plainmessage);
            byte[] authcode = hmac.TruncatedFinal(20);
            Array.Resize(ref message, message.Length + authcode.Length);
            Array.Copy(authcode, 0, message, message.Length - authcode.Length, authcode.Length);

            // Padding
            byte paddng = (byte)(8 - message.Length % 8);
            Array.Resize(ref message, message.Length + paddng);
            for (byte paddngvalue = 1; paddngvalue <= paddng; paddngvalue++)
                message[message.Length - paddngvalue] = paddng;

            // 3-DES in CBC-mode for the main block
            int i;
            // Each 8-byte block is xored with the previous ciphertext, encrypted and appended.
            // Block i lands at meta offset i*8+8, growing meta by 8 bytes each time.
            for (i = 1; i * 8 <= message.Length; i++)
            {
                xorin = ECryptoHelper.CopyBytes(message, (i - 1) * 8, 8);
                ECryptoHelper.xorbuf(ref special, xorin, 8);
                tripledes.ProcessAndXorBlock(special, null, ref special);
                Array.Resize(ref meta, (i) * 8 + 16);
                ECryptoHelper.CopyBytes(special, 0, 8, ref meta, (i) * 8 + 8);
            }

            // Finishing           
            encodeddata =  "$" + ECryptoHelper.DataToHex(meta);

            return true;
        }

        /// <summary>
        /// Returns false, leaving plaintext unchanged, on an odd hex length, a size that is not a
        /// multiple of 8, a wrong password, bad padding or a MAC mismatch. The leading "$" is
        /// optional.
        /// </summary>
        public static bool Decode(string encodeddata, string password, ref string plaintext)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            byte[] utf8pass = utf8.GetBytes(password);
            byte[] hmackey = new byte[16];
            ECryptoHelper.Mash(utf8pass, ref hmackey, 1);
            ECryptoHmac hmac = new ECryptoHmac();
            hmac.UncheckedSetKey(hmackey);

            // Process format
            if (encodeddata.StartsWith("$", StringComparison.Ordinal))
                encodeddata = encodeddata.Substring(1);

            if (encodeddata.Length % 2 != 0)
                return false;

            byte[] meta = ECryptoHelper.HexToData(encodeddata);

            // Together with the size check below it, the smallest accepted input is 40 bytes:
            // salt, check block and 24 bytes. That is the size an empty plaintext produces (0
            // bytes + 20 MAC + 4 padding).
            if (meta.Length % 8 != 0)
                return false;

            // check block size
            if (meta.Length < 36)
                return false;

            // Generate key and IV from meta block
            byte[] salt = new byte[8];
            salt = ECryptoHelper.CopyBytes(meta, 0, 8);
            byte[] key = new byte[16];
            byte[] iv = new byte[8];
            ECryptoHelper.GenerateKeyIV(utf8pass, salt, ref key, ref iv);

            // Prepare 3-DES cipher
            ECrypto3DES_EDE2 tripledes = new ECrypto3DES_EDE2();
            tripledes.m_dir = CipherDir.DECRYPTION;
            tripledes.UncheckedSetKey(key);

            // Validate user key in CBC-mode
            byte[] lastblock = new byte[8];
            lastblock = iv;
            byte[] special = new byte[8];
            byte[] special2 = new byte[8];
            byte[] plainblock = new byte[8];
            special2 = ECryptoHelper.CopyBytes(meta, 8, 8);
            // Decrypting the check block against the IV must reproduce the first 8 bytes of the
            // password/salt hash. A wrong password fails here, before any message block is
            // decrypted.
            tripledes.ProcessAndXorBlock(special2, lastblock, ref plainblock);
            lastblock = special2;
            byte[] checksalt = new byte[8];
            byte[] saltsource = new byte[utf8pass.Length + salt.Length];
            ECryptoHelper.CopyBytes(utf8pass, 0, utf8pass.Length, ref saltsource, 0);
            ECryptoHelper.CopyBytes(salt, 0, salt.Length, ref saltsource, utf8pass.Length);
            ECryptoHelper.DefaultHash(saltsource, ref checksalt);
            Array.Resize(ref checksalt, 8);
            if (ECryptoHelper.ArraysEqual(checksalt, plainblock) == false)
                return false;

            // 3-DES in CBC-mode for the main block
            byte[] mesgature = new byte[meta.Length - 16];
            int i;
            // Blocks from offset 16 are decrypted in CBC order, each xored with the preceding
            // ciphertext, starting with the check block's ciphertext.
            for (i = 2; i * 8 < meta.Length; i++)
            {
                special2 = ECryptoHelper.CopyBytes(meta, i * 8, 8);
                tripledes.ProcessAndXorBlock(special2, lastblock, ref special);
                lastblock = special2;
                Array.Copy(special, 0, mesgature, (i - 2) * 8, 8);
            }

            // Verify and remove padding
            byte padding = mesgature[mesgature.Length - 1];
            // The last byte gives the pad length, which must be 1 to 8 and repeated in every
            // padding byte.
            if (padding < 1 || padding > 8)
                return false;
            for (int cnt = 0; cnt < padding; cnt++)
                if (mesgature[mesgature.Length - 1 - cnt] != padding)
                    return false;
            // After the padding is removed, at least 20 bytes must remain for the MAC; everything
            // before them is the message.
            Array.Resize(ref mesgature, mesgature.Length - padding);

            // Check block size
            if (mesgature.Length < 20)
                return false;

            // Generate message output
            byte[] message = new byte[mesgature.Length - 20];
            Array.Copy(mesgature, message, mesgature.Length - 20);

            // Verify MAC
            byte[] authcode = new byte[20];
            Array.Copy(mesgature, mesgature.Length - 20, authcode, 0, 20);
            // The MAC is recomputed over the recovered message with the password-derived key and
            // compared with the stored one before the text is decoded as UTF-8.
            hmac.Update(message);
            byte[] testead = hmac.TruncatedFinal(20);
            if (ECryptoHelper.ArraysEqual(testead, authcode) == false)
                return false;
            UTF8Encoding utf8decode = new UTF8Encoding();
            plaintext = utf8decode.GetString(message);

            // Output
            return true;
        }
    }
}
