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
            int num = 20;
            int num2 = RoundUpToMultipleOf(byout.Length, num);
            byte[] array2 = new byte[num2];
            // The scratch buffer holds the counter plus the input, so the input may be at most
            // five times the rounded size minus 2 bytes: 198 bytes for a 24-byte output.
            byte[] array3 = new byte[num2 * 5];
            byte[] array4 = new byte[num2];
            SHA1CryptoServiceProvider sHA1CryptoServiceProvider = new SHA1CryptoServiceProvider();
            for (int i = 0; i < byout.Length; i += num)
            {
                array3[0] = (byte)(i >> 8);
                array3[1] = (byte)(i);
                for (int j = 0; j < byin.Length; j++)
                {
                    array3[j + 2] = byin[j];
                }
                byte[] array5 = sHA1CryptoServiceProvider.ComputeHash(array3, 0, 2 + byin.Length);
                for (int k = 0; k < array5.Length; k++)
                {
                    array4[i + k] = array5[k];
                }
            }
            // With iterations of 1 or less, only the first pass runs.
            while (iterations-- > 1)
            {
                array2 = CopyBytes(array4, 0, num2);
                for (int i = 0; i < num2; i += num)
                {
                    array3[0] = (byte)(i >> 8);
                    array3[1] = (byte)(i);
                    for (int j = 0; j < array2.Length; j++)
                    {
                        array3[j + 2] = array2[j];
                    }
                    byte[] array6 = sHA1CryptoServiceProvider.ComputeHash(array3, 0, 2 + array2.Length);
                    for (int k = 0; k < array6.Length; k++)
                    {
                        array4[i + k] = array6[k];
                    }
                }
            }
            for (int i = 0; i < byout.Length; i++)
            {
                byout[i] = array4[i];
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
            uint num = 0u;
            uint num2 = 32u;
            while (num2 - num > 8u)
            {
                uint num3 = (num + num2) / 2u;
                if (ival >> (int)((byte)num3) != 0)
                {
                    num = num3;
                }
                else
                {
                    num2 = num3;
                }
            }
            return num2 / 8u;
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
            byte[] array = new byte[passphrase.Length + salt.Length];
            for (int i = 0; i < passphrase.Length; i++)
            {
                array[i] = passphrase[i];
            }
            for (int i = 0; i < salt.Length; i++)
            {
                array[i + passphrase.Length] = salt[i];
            }
            byte[] array2 = new byte[24];
            Mash(array, ref array2, 200);
            for (int i = 0; i < 16; i++)
            {
                key[i] = array2[i];
            }
            for (int i = 0; i < 8; i++)
            {
                IV[i] = array2[i + 16];
            }
        }

        public static void DefaultHash(byte[] byIn, ref byte[] byOut)
        {
            SHA1CryptoServiceProvider sHA1CryptoServiceProvider = new SHA1CryptoServiceProvider();
            // byOut is replaced by a new 20-byte digest; its old contents and size are ignored.
            byOut = sHA1CryptoServiceProvider.ComputeHash(byIn, 0, byIn.Length);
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
            byte[] array = new byte[hexString.Length / 2];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return array;
        }

        public static byte[] CopyBytes(byte[] byIn, int iOffset, int iCount)
        {
            byte[] array = new byte[iCount];
            for (int i = 0; i < iCount; i++)
            {
                array[i] = byIn[i + iOffset];
            }
            return array;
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
            uint num = 0u;
            while (num < count)
            {
                buf[(int)num] ^= mask[(int)num]; num += 1;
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
