/*
 * Gathers all data fed to it and takes one SHA-1 hash at finalisation, after which the buffer is
 * cleared for reuse.
 */
using System.Security.Cryptography;

namespace Jallavik.Shared.Common.Crypto
{
    internal class ECryptoSHAHash
    {
        private byte[] m_data;

        public void Update(byte[] data)
        {
            if (m_data == null)
            {
                // The first array is kept by reference, not copied, so the caller must not change
                // it before finalising. Later inputs are appended to a resized copy.
                m_data = data;
                return;
            }
            System.Array.Resize<byte>(ref m_data, m_data.Length + data.Length);
            ECryptoHelper.CopyBytes(data, 0, data.Length, ref m_data, m_data.Length - data.Length);
        }

        public byte[] Final()
        {
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            byte[] result = sha1.ComputeHash(m_data, 0, m_data.Length);
            Restart();
            return result;
        }

        /// <summary>
        /// Sizes above 20 are padded with zero bytes, and smaller sizes truncate the digest. At
        /// least one Update must come first.
        /// </summary>
        public byte[] TruncatedFinal(int iSize)
        {
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            byte[] digest = sha1.ComputeHash(m_data, 0, m_data.Length);
            Restart();
            System.Array.Resize<byte>(ref digest, iSize);
            return digest;
        }

        public void Restart()
        {
            m_data = null;
        }
    }
}
