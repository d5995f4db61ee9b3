/*
 * Gives the byte-level helpers that the crypto classes share: SHA-1 based key stretching, rounding
 * arithmetic, hex conversion, copying, XOR and comparison. GenerateKeyIV joins the passphrase and
 * salt and calls Mash. Mash sizes its buffers with RoundUpToMultipleOf and checks the output
 * length with BytePrecision.
 */
using System;
using System.Security.Cryptography;

namespace Jallavik.Shared.Common.Crypto
{
    internal class ECryptoHelper
    {
        /// <summary>
        /// Fills byout with SHA-1 blocks of a 2-byte big-endian counter followed by the input,
        /// where the counter is the byte offset of the block. For 24 output bytes the buffer rounds
        /// up to 40, and two hashes are taken with counters 0 and 20. Each further iteration
        /// rehashes the whole previous 40-byte buffer the same way, and only the first byout.Length
        /// bytes are returned.
        /// </summary>
        public static void Mash(byte[] byin, ref byte[] byout, int iterations)
        {
            // Lengths of 65536 or more need three bytes and are rejected; lengths up to 65535
            // pass.
            if (BytePrecision(byout.Length) > 2u)
            {
                throw new Exception("Mash: output legnth too large");
            }
            int iDigestSize = 20;
            int iBufSize = RoundUpToMultipleOf(byout.Length, iDigestSize);
            byte[] byPrev = new byte[iBufSize];
            // The scratch buffer holds the counter plus the input, so the input may be at most
            // five times the rounded size minus 2 bytes: 198 bytes for a 24-byte output.
            byte[] byHashInput = new byte[iBufSize * 5];
            byte[] byBuf = new byte[iBufSize];
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            for (int i = 0; i < byout.Length; i += iDigestSize)
            {
                byHashInput[0] = (byte)(i >> 8);
                byHashInput[1] = (byte)(i);
                for (int j = 0; j < byin.Length; j++)
                {
                    byHashInput[j + 2] = byin[j];
                }
                byte[] byHash = sha1.ComputeHash(byHashInput, 0, 2 + byin.Length);
                for (int k = 0; k < byHash.Length; k++)
                {
                    byBuf[i + k] = byHash[k];
                }
            }
            // With iterations of 1 or less, only the first pass runs.
            while (iterations-- > 1)
            {
                byPrev = CopyBytes(byBuf, 0, iBufSize);
                for (int i = 0; i < iBufSize; i += iDigestSize)
                {
                    byHashInput[0] = (byte)(i >> 8);
                    byHashInput[1] = (byte)(i);
                    for (int j = 0; j < byPrev.Length; j++)
                    {
                        byHashInput[j + 2] = byPrev[j];
                    }
                    byte[] byHash = sha1.ComputeHash(byHashInput, 0, 2 + byPrev.Length);
                    for (int k = 0; k < byHash.Length; k++)
                    {
                        byBuf[i + k] = byHash[k];
                    }
                }
            }
            for (int i = 0; i < byout.Length; i++)
            {
                byout[i] = byBuf[i];
            }
        }

        /// <summary>
        /// Binary search for how many bytes ival needs: 255 returns 1, 256 returns 2, 65536 returns
        /// 3, and 0 returns 0.
        /// </summary>
        public static uint BytePrecision(int ival)
        {
            if (ival == 0)
            {
                return 0u;
            }
            uint uiLow = 0u;
            uint uiHigh = 32u;
            while (uiHigh - uiLow > 8u)
            {
                uint uiMid = (uiLow + uiHigh) / 2u;
                if (ival >> (int)uiMid != 0)
                {
                    uiLow = uiMid;
                }
                else
                {
                    uiHigh = uiMid;
                }
            }
            return uiHigh / 8u;
        }

        public static bool IsPowerOf2(int num)
        {
            return num > 0 && (num & num - 1) == 0;
        }

        /// <summary>
        /// Correct only when b is a power of two, which RoundDownToMultipleOf checks first.
        /// </summary>
        public static int ModPowerOf2(int a, int b)
        {
            return a & (b - 1);
        }

        /// <summary>
        /// For example, 43 rounded down to a multiple of 20 is 40.
        /// </summary>
        public static int RoundDownToMultipleOf(int n, int m)
        {
            if (IsPowerOf2(m))
            {
                return n - ModPowerOf2(n, m);
            }
            return n - n % m;
        }

        public static int RoundUpToMultipleOf(int n, int m)
        {
            // In unchecked arithmetic the sum wraps to a negative value when n is near
            // int.MaxValue, and that is how overflow is detected. Otherwise 24 and 20 give 43,
            // which rounds down to 40.
            if (n + m - 1 < n)
            {
                throw new Exception("RoundUpToMultipleOf: integer overflow");
            }
            return RoundDownToMultipleOf(n + m - 1, m);
        }

        public static int StaticGetValidKeyLength(int n)
        {
            if (n < 0)
            {
                return 0;
            }
            return n;
        }

        /// <summary>
        /// The caller must allocate key with at least 16 bytes and IV with at least 8; they are
        /// filled, not replaced. The 24 stretched bytes split as bytes 0 to 15 for the key and 16
        /// to 23 for the IV.
        /// </summary>
        public static void GenerateKeyIV(byte[] passphrase, byte[] salt, ref byte[] key, ref byte[] IV)
        {
            byte[] byPassSalt = new byte[passphrase.Length + salt.Length];
            for (int i = 0; i < passphrase.Length; i++)
            {
                byPassSalt[i] = passphrase[i];
            }
            for (int i = 0; i < salt.Length; i++)
            {
                byPassSalt[i + passphrase.Length] = salt[i];
            }
            byte[] byKeyIV = new byte[24];
            Mash(byPassSalt, ref byKeyIV, 200);
            for (int i = 0; i < 16; i++)
            {
                key[i] = byKeyIV[i];
            }
            for (int i = 0; i < 8; i++)
            {
                IV[i] = byKeyIV[i + 16];
            }
        }

        public static void DefaultHash(byte[] byIn, ref byte[] byOut)
        {
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            // byOut is replaced by a new 20-byte digest; its old contents and size are ignored.
            byOut = sha1.ComputeHash(byIn, 0, byIn.Length);
        }

        public static string DataToHex(byte[] bytes)
        {
            // Each byte becomes two uppercase hex digits, so bytes 10 and 255 give 0AFF.
            string text = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                text += bytes[i].ToString("X2");
            }
            return text;
        }

        public static byte[] HexToData(string hexString)
        {
            if (hexString == null)
            {
                return null;
            }
            // An odd-length string gets a leading zero, so ABC gives bytes 10 and 188. A pair that
            // is not hex makes Convert.ToByte throw.
            if (hexString.Length % 2 == 1)
            {
                hexString = "0" + hexString;
            }
            byte[] data = new byte[hexString.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return data;
        }

        public static byte[] CopyBytes(byte[] byIn, int iOffset, int iCount)
        {
            byte[] byOut = new byte[iCount];
            for (int i = 0; i < iCount; i++)
            {
                byOut[i] = byIn[i + iOffset];
            }
            return byOut;
        }

        public static void CopyBytes(byte[] byIn, int iOffset, int iCount, ref byte[] byOut, int iOutOffset)
        {
            for (int i = 0; i < iCount; i++)
            {
                byOut[i + iOutOffset] = byIn[i + iOffset];
            }
        }

        /// <summary>
        /// XORs the first count bytes of buf with mask in place; both arrays must hold at least
        /// count bytes.
        /// </summary>
        public static void xorbuf(ref byte[] buf, byte[] mask, uint count)
        {
            uint i = 0u;
            while (i < count)
            {
                buf[i] ^= mask[i]; i += 1;
            }
        }

        public static bool ArraysEqual(byte[] a1, byte[] a2)
        {
            // The same reference, including two nulls, counts as equal.
            if (a1 == a2)
            {
                return true;
            }
            if (a1 == null || a2 == null)
            {
                return false;
            }
            if (a1.Length != a2.Length)
            {
                return false;
            }
            for (int i = 0; i < a1.Length; i++)
            {
                if (a1[i] != a2[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
