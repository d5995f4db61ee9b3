/*
 * Runs two-key triple DES on single 8-byte blocks. The first key drives one DES instance in the
 * chosen direction and the second key drives another in the opposite direction; they are applied
 * first, second, then first again. UncheckedSetKey must be called after m_dir is set, because both
 * key schedules depend on it. ProcessAndXorBlock reads the block as two big-endian words, permutes
 * them, runs the three passes and permutes back. It then writes the words out, optionally XORed
 * with a mask block.
 */
namespace Jallavik.Shared.Common.Crypto
{
    internal class ECrypto3DES_EDE2
    {
        private ECryptoDES m_des1 = new ECryptoDES();
        private ECryptoDES m_des2 = new ECryptoDES();

        /// <summary>
        /// Must be set before UncheckedSetKey; changing it afterwards has no effect until the key
        /// is set again.
        /// </summary>
        public CipherDir m_dir;

        private byte CRYPTOPP_GET_BYTE_AS_BYTE(uint x, int y)
        {
            return (byte)(x >> (8 * y));
        }

        private CipherDir ReverseCipherDir(CipherDir dir)
        {
            if (dir == CipherDir.ENCRYPTION)
            {
                return CipherDir.DECRYPTION;
            }
            return CipherDir.ENCRYPTION;
        }

        private uint GetUint(byte by1, byte by2, byte by3, byte by4)
        {
            // Builds a big-endian word: bytes 1, 2, 3 and 4 give 16909060.
            return ((uint)by1 << 24) + ((uint)by2 << 16) + ((uint)by3 << 8) + by4;
        }

        /// <summary>
        /// Writes the word most significant byte first, then XORs each byte with its matching mask
        /// byte.
        /// </summary>
        private void PutUint(ref byte by0, ref byte by1, ref byte by2, ref byte by3, byte byxor0, byte byxor1, byte byxor2, byte byxor3, uint uivalue)
        {
            by0 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 3);
            by1 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 2);
            by2 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 1);
            by3 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 0);
            by0 = (byte)(by0 ^ byxor0);
            by1 = (byte)(by1 ^ byxor1);
            by2 = (byte)(by2 ^ byxor2);
            by3 = (byte)(by3 ^ byxor3);
        }

        private void PutUint(ref byte by0, ref byte by1, ref byte by2, ref byte by3, uint uivalue)
        {
            by0 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 3);
            by1 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 2);
            by2 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 1);
            by3 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 0);
        }

        private void IPERM(ref uint left, ref uint right)
        {
            right = ECryptoDES.rotlFixed(right, 4);
            uint u = (left ^ right) & 0xf0f0f0f0;
            left ^= u; right = ECryptoDES.rotrFixed(right ^ u, 20);
            u = (left ^ right) & 0xffff0000;
            left ^= u; right = ECryptoDES.rotrFixed(right ^ u, 18);
            u = (left ^ right) & 0x33333333;
            left ^= u; right = ECryptoDES.rotrFixed(right ^ u, 6);
            u = (left ^ right) & 0x00ff00ff;
            left ^= u; right = ECryptoDES.rotlFixed(right ^ u, 9);
            u = (left ^ right) & 0xaaaaaaaa;
            left = ECryptoDES.rotlFixed(left ^ u, 1);
            right ^= u;
            
        }

        /// <summary>
        /// Applies IPERM's five masks in reverse order, rotating the left word where IPERM rotates
        /// the right one.
        /// </summary>
        private void FPERM(ref uint left, ref uint right)
        {
            right = ECryptoDES.rotrFixed(right, 1);
            uint u = (left ^ right) & 0xaaaaaaaa;
            right ^= u; left = ECryptoDES.rotrFixed(left ^ u, 9);
            u = (left ^ right) & 0x00ff00ff;
            right ^= u; left = ECryptoDES.rotlFixed(left ^ u, 6);
            u = (left ^ right) & 0x33333333;
            right ^= u; left = ECryptoDES.rotlFixed(left ^ u, 18);
            u = (left ^ right) & 0xffff0000;
            right ^= u; left = ECryptoDES.rotlFixed(left ^ u, 20);
            u = (left ^ right) & 0xf0f0f0f0;
            right ^= u; left = ECryptoDES.rotrFixed(left ^ u, 4);
        }

        /// <summary>
        /// Key bytes 0 to 7 go to the first instance and every byte from 8 on goes to the second,
        /// so a 16-byte key gives two 8-byte keys. The key must hold at least 8 bytes.
        /// </summary>
        public void UncheckedSetKey(byte[] userKey)
        {
            m_des1.RawSetKey(m_dir, userKey);
            byte[] keyback = new byte[userKey.Length - 8];
            for (int i = 0; i < userKey.Length - 8; i++) 
            {
                keyback[i] = userKey[i + 8];
            }
            m_des2.RawSetKey(ReverseCipherDir(m_dir), keyback);
        }

        public void ProcessAndXorBlock(byte[] inBlock, byte[] xorBlock, ref byte[] outBlock)
        {
            uint left = GetUint(inBlock[0], inBlock[1], inBlock[2], inBlock[3]);
            uint right = GetUint(inBlock[4], inBlock[5], inBlock[6], inBlock[7]);
            IPERM(ref left, ref right);
            m_des1.RawProcessBlock(ref left, ref right);
            // The middle pass gets the halves swapped, and the result below is written right word
            // first.
            m_des2.RawProcessBlock(ref right, ref left);
            m_des1.RawProcessBlock(ref left, ref right);
            FPERM(ref left, ref right);
            // Without a mask block the result is written as is. With one, each of the 8 output
            // bytes is XORed with the matching mask byte. In both cases outBlock must already hold
            // at least 8 bytes.
            if (xorBlock == null)
            {
                PutUint(ref outBlock[0], ref outBlock[1], ref outBlock[2], ref outBlock[3], right);
                PutUint(ref outBlock[4], ref outBlock[5], ref outBlock[6], ref outBlock[7], left);
                return;
            }
            PutUint(ref outBlock[0], ref outBlock[1], ref outBlock[2], ref outBlock[3], xorBlock[0], xorBlock[1], xorBlock[2], xorBlock[3], right);
            PutUint(ref outBlock[4], ref outBlock[5], ref outBlock[6], ref outBlock[7], xorBlock[4], xorBlock[5], xorBlock[6], xorBlock[7], left);
        }
    }
}
