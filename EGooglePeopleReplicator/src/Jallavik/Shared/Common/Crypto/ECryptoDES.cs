/*
 * One DES instance (FIPS 46-3) in the form ECrypto3DES_EDE2 drives it: the caller applies the
 * initial and final permutations itself, and its IPERM hands both halves over rotated left by
 * one bit. RawSetKey builds the sixteen round keys, in reverse order for decryption;
 * RawProcessBlock runs the sixteen rounds on the rotated halves and leaves them unswapped
 * (left holds L16, right holds R16), so the caller swaps them around the final permutation.
 */
namespace Jallavik.Shared.Common.Crypto
{
    internal class ECryptoDES
    {
        // Permuted choice 1: the 56 key bits (1 = most significant bit of key byte 0) of C and D.
        private static readonly byte[] s_pc1 =
        {
            57, 49, 41, 33, 25, 17, 9, 1, 58, 50, 42, 34, 26, 18,
            10, 2, 59, 51, 43, 35, 27, 19, 11, 3, 60, 52, 44, 36,
            63, 55, 47, 39, 31, 23, 15, 7, 62, 54, 46, 38, 30, 22,
            14, 6, 61, 53, 45, 37, 29, 21, 13, 5, 28, 20, 12, 4
        };

        // Permuted choice 2: the 48 bits of a round key, taken from C and D (bits 1 to 56).
        private static readonly byte[] s_pc2 =
        {
            14, 17, 11, 24, 1, 5, 3, 28, 15, 6, 21, 10,
            23, 19, 12, 4, 26, 8, 16, 7, 27, 20, 13, 2,
            41, 52, 31, 37, 47, 55, 30, 40, 51, 45, 33, 48,
            44, 49, 39, 56, 34, 53, 46, 42, 50, 36, 29, 32
        };

        // Left shifts of C and D before each round.
        private static readonly byte[] s_shifts = { 1, 1, 2, 2, 2, 2, 2, 2, 1, 2, 2, 2, 2, 2, 2, 1 };

        // The permutation P applied to the 32 S-box output bits.
        private static readonly byte[] s_p =
        {
            16, 7, 20, 21, 29, 12, 28, 17, 1, 15, 23, 26, 5, 18, 31, 10,
            2, 8, 24, 14, 32, 27, 3, 9, 19, 13, 30, 6, 22, 11, 4, 25
        };

        // S1 to S8, four rows of sixteen hex digits each.
        private static readonly string[] s_sbox =
        {
            "E4D12FB83A6C59070F74E2D1A6CB953841E8D62BFC973A50FC8249175B3EA06D",
            "F18E6B34972DC05A3D47F28EC01A69B50E7BA4D158C6932FD8A13F42B67C05E9",
            "A09E63F51DC7B428D709346A285ECBF1D6498F30B12C5AE71AD069874FE3B52C",
            "7DE3069A1285BC4FD8B56F03472C1AE9A690CB7DF13E52843F06A1D8945BC72E",
            "2C417AB6853FD0E9EB2C47D150FA3986421BAD78F9C5630EB8C71E2D6F09A453",
            "C1AF92680D34E75BAF427C9561DE0B389EF528C3704A1DB6432C95FABE17608D",
            "4B2EF08D3C975A61D0B7491AE35C2F8614BDC37EAF6805926BD814A7950FE23C",
            "D2846FB1A93E50C71FD8A374C56B0E927B419CE206ADF35821E74A8DFC90356B"
        };

        // S-box j with P applied and the result rotated left by one bit, for every 6-bit input.
        private static readonly uint[,] s_sp = BuildSP();

        // The six key bits that meet each S-box input in each round, in the order of use.
        private byte[,] m_roundKeys = new byte[16, 8];

        public static uint rotlFixed(uint x, int y)
        {
            return (x << y) | (x >> (32 - y));
        }

        public static uint rotrFixed(uint x, int y)
        {
            return (x >> y) | (x << (32 - y));
        }

        private static uint BuildBit(ulong value, int width, int bit)
        {
            // Bits are numbered from 1 at the most significant end, as in the standard.
            return (uint)(value >> (width - bit)) & 1u;
        }

        private static uint[,] BuildSP()
        {
            uint[,] sp = new uint[8, 64];
            for (int j = 0; j < 8; j++)
            {
                for (int x = 0; x < 64; x++)
                {
                    // The outer bits pick the row, the inner four the column.
                    int row = ((x >> 4) & 2) | (x & 1);
                    int col = (x >> 1) & 15;
                    uint s = (uint)System.Convert.ToInt32(s_sbox[j].Substring(row * 16 + col, 1), 16);
                    uint beforeP = s << (28 - 4 * j);
                    uint afterP = 0;
                    for (int i = 0; i < 32; i++)
                    {
                        afterP = (afterP << 1) | BuildBit(beforeP, 32, s_p[i]);
                    }
                    sp[j, x] = rotlFixed(afterP, 1);
                }
            }
            return sp;
        }

        /// <summary>
        /// Uses the first 8 bytes of the key; the parity bits are ignored.
        /// </summary>
        public void RawSetKey(CipherDir dir, byte[] key)
        {
            ulong k = 0;
            for (int i = 0; i < 8; i++)
            {
                k = (k << 8) | key[i];
            }
            uint c = 0, d = 0;
            for (int i = 0; i < 28; i++)
            {
                c = (c << 1) | BuildBit(k, 64, s_pc1[i]);
                d = (d << 1) | BuildBit(k, 64, s_pc1[i + 28]);
            }
            for (int round = 0; round < 16; round++)
            {
                c = ((c << s_shifts[round]) | (c >> (28 - s_shifts[round]))) & 0x0fffffffu;
                d = ((d << s_shifts[round]) | (d >> (28 - s_shifts[round]))) & 0x0fffffffu;
                ulong cd = ((ulong)c << 28) | d;
                int at = dir == CipherDir.ENCRYPTION ? round : 15 - round;
                for (int j = 0; j < 8; j++)
                {
                    uint six = 0;
                    for (int b = 0; b < 6; b++)
                    {
                        six = (six << 1) | BuildBit(cd, 56, s_pc2[j * 6 + b]);
                    }
                    m_roundKeys[at, j] = (byte)six;
                }
            }
        }

        private uint F(uint right, int round)
        {
            // S-box j reads bits 4j to 4j + 5 of the half (counted from 1, bit 0 standing for bit
            // 32); in the half rotated left by one that run starts at bit 4j - 1, so rotating it
            // left by 4j - 2 brings the run to the top six bits.
            uint result = 0;
            for (int j = 0; j < 8; j++)
            {
                uint six = (rotlFixed(right, (4 * j + 30) & 31) >> 26) ^ m_roundKeys[round, j];
                result ^= s_sp[j, six];
            }
            return result;
        }

        /// <summary>
        /// Runs the sixteen rounds on the halves as IPERM leaves them.
        /// </summary>
        public void RawProcessBlock(ref uint left, ref uint right)
        {
            for (int round = 0; round < 16; round += 2)
            {
                left ^= F(right, round);
                right ^= F(left, round + 1);
            }
        }
    }
}
