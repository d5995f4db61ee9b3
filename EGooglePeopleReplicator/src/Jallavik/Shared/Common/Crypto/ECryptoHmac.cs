/*
 * Computes an HMAC over SHA-1 with a 64-byte block. One buffer holds the inner pad, the outer pad
 * and the inner digest side by side. The inner pad is fed to the hash lazily, on the first Update
 * or at finalisation. TruncatedFinal hashes the outer pad plus the inner digest, then clears the
 * keyed flag so the next message starts with the inner pad again.
 */
namespace Jallavik.Shared.Common.Crypto
{
    internal class ECryptoHmac
    {
        private byte[] m_buf = new byte[2 * Blocksize + Digestsize];

        private ECryptoSHAHash m_hash = new ECryptoSHAHash();

        private static byte Blocksize = 64;

        private static byte Digestsize = 20;

        private static int AccessIpad = 0;

        /// <summary>
        /// Static initialisers run in declaration order, so these offsets must stay below
        /// Blocksize; otherwise they would be computed from 0.
        /// </summary>
        private static int AccessOpad = Blocksize;

        private static int AccessInnerHash = 2 * Blocksize;

        private bool m_innerHashKeyed;

        private void Restart()
        {
            if (m_innerHashKeyed)
            {
                m_hash.Restart();
                m_innerHashKeyed = false;
            }
        }

        public void UncheckedSetKey(byte[] userKey)
        {
            Restart();
            if (userKey.Length <= Blocksize)
            {
                ECryptoHelper.CopyBytes(userKey, 0, userKey.Length, ref m_buf, AccessIpad);
            }
            for (int i = 0; i < Blocksize - userKey.Length; i++)
            {
                m_buf[AccessIpad + i + userKey.Length] = 0;
            }
            // The outer pad byte is taken from each padded key byte before the inner pad is XORed
            // in place, so both pads derive from the same key.
            for (int i = 0; i < Blocksize; i++)
            {
                m_buf[AccessOpad + i] = (byte)(m_buf[AccessIpad + i] ^ 92);
                m_buf[AccessIpad + i] ^= 54;
            }
        }

        private void KeyInnerHash()
        {
            byte[] data = ECryptoHelper.CopyBytes(m_buf, AccessIpad, Blocksize);
            m_hash.Update(data);
            m_innerHashKeyed = true;
        }

        public void Update(byte[] input)
        {
            if (!m_innerHashKeyed)
            {
                KeyInnerHash();
            }
            m_hash.Update(input);
        }

        public byte[] TruncatedFinal(int iSize)
        {
            if (!m_innerHashKeyed)
            {
                KeyInnerHash();
            }
            byte[] data = m_hash.Final();
            ECryptoHelper.CopyBytes(data, 0, data.Length, ref m_buf, AccessInnerHash);
            System.Array.Resize<byte>(ref data, Blocksize);
            ECryptoHelper.CopyBytes(m_buf, AccessOpad, Blocksize, ref data, 0);
            m_hash.Update(data);
            // Array.Resize makes a new array here, so the 64-byte outer pad already handed to the
            // hash is not overwritten by the digest copied next.
            System.Array.Resize<byte>(ref data, Digestsize);
            ECryptoHelper.CopyBytes(m_buf, AccessInnerHash, Digestsize, ref data, 0); m_hash.Update(data);
            data = m_hash.TruncatedFinal(iSize);
            m_innerHashKeyed = false;
            return data;
        }
    }
}
