/*
 * Encrypts or decrypts a single 8-byte block with two DES instances in an encrypt-decrypt-encrypt
 * pattern. UncheckedSetKey gives the first instance the key with direction m_dir and the second
 * the bytes from offset 8 onward with the opposite direction, so m_dir must be set before the key.
 * ProcessAndXorBlock reads the block as two big-endian 32-bit halves, permutes them, runs the
 * first, second and first instance again, permutes back, and writes the halves out in swapped
 * order, optionally XORed with a second block.
 */
using System;

namespace Jallavik.Shared.Common.Crypto
{
	class ECrypto3DES_EDE2
	{
		ECryptoDES m_des1 = new ECryptoDES();
		ECryptoDES m_des2 = new ECryptoDES();
		public CipherDir m_dir;

		/// <summary>
		/// Picks byte y counted from the least significant end: for 0x01020304, y = 3 gives 0x01
		/// and y = 0 gives 0x04.
		/// </summary>
		byte CRYPTOPP_GET_BYTE_AS_BYTE(UInt32 x, int y)
		{
			return (byte)(x >> (8 * y));
		}

		CipherDir ReverseCipherDir(CipherDir dir)
		{
			return dir == CipherDir.DECRYPTION ? CipherDir.ENCRYPTION : CipherDir.DECRYPTION;
		}

		/// <summary>
		/// Big-endian assembly: bytes 01 02 03 04 give 0x01020304.
		/// </summary>
		UInt32 GetUint(byte by1, byte by2, byte by3, byte by4)
		{
			return ((UInt32)by1 << 24) + ((UInt32)by2 << 16) + ((UInt32)by3 << 8) + by4;
		}

		/// <summary>
		/// Writes uivalue big-endian into four caller bytes, XORing each with the matching xor
		/// byte.
		/// </summary>
		void PutUint(ref byte by0, ref byte by1, ref byte by2, ref byte by3, byte byxor0, byte byxor1, byte byxor2, byte byxor3, UInt32 uivalue)
		{
			by0 = (byte)(CRYPTOPP_GET_BYTE_AS_BYTE(uivalue,3) ^ byxor0);
			by1 = (byte)(CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 2) ^ byxor1);
			by2 = (byte)(CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 1) ^ byxor2);
			by3 = (byte)(CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 0) ^ byxor3);
		}

		void PutUint(ref byte by0, ref byte by1, ref byte by2, ref byte by3, UInt32 uivalue)
		{
			by0 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 3);
			by1 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 2);
			by2 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 1);
			by3 = CRYPTOPP_GET_BYTE_AS_BYTE(uivalue, 0);
		}

		/// <summary>
		/// Rearranges bits between the halves with rotations and masked swaps before the DES
		/// passes.
		/// </summary>
		void IPERM(ref UInt32 left, ref UInt32 right)
		{
			right = ECryptoDES.rotlFixed(right, 4);
			UInt32 u = (left ^ right) & 0xf0f0f0f0;
			left ^= u;
			right = ECryptoDES.rotrFixed(right ^ u, 20);
			u = (left ^ right) & 0xffff0000;
			left ^= u;
			right = ECryptoDES.rotrFixed(right ^ u, 18);
			u = (left ^ right) & 0x33333333;
			left ^= u;
			right = ECryptoDES.rotrFixed(right ^ u, 6);
			u = (left ^ right) & 0x00ff00ff;
			left ^= u;
			right = ECryptoDES.rotlFixed(right ^ u, 9);
			u = (left ^ right) & 0xaaaaaaaa;
			left = ECryptoDES.rotlFixed(left ^ u, 1);
			right ^= u;
		}

		/// <summary>
		/// Applied after the DES passes; it uses the same masks as IPERM in reverse order.
		/// </summary>
		void FPERM(ref UInt32 left, ref UInt32 right)
		{
			right = ECryptoDES.rotrFixed(right, 1);
			UInt32 u = (left ^ right) & 0xaaaaaaaa;
			right ^= u;
			left = ECryptoDES.rotrFixed(left ^ u, 9);
			u = (left ^ right) & 0x00ff00ff;
			right ^= u;
			left = ECryptoDES.rotlFixed(left ^ u, 6);
			u = (left ^ right) & 0x33333333;
			right ^= u;
			left = ECryptoDES.rotlFixed(left ^ u, 18);
			u = (left ^ right) & 0xffff0000;
			right ^= u;
			left = ECryptoDES.rotlFixed(left ^ u, 20);
			u = (left ^ right) & 0xf0f0f0f0;
			right ^= u;
			left = ECryptoDES.rotrFixed(left ^ u, 4);
		}

		/// <summary>
		/// userKey needs at least 8 bytes, since keyback has userKey.Length - 8 entries; a 16-byte
		/// key gives keyback bytes 8 to 15.
		/// </summary>
		public void UncheckedSetKey(byte[] userKey)
	    {
	        m_des1.RawSetKey(m_dir, userKey);
	        byte[] keyback = new byte[userKey.Length - 8];
			for (int i = 0; i < userKey.Length - 8; i++)
				keyback[i] = userKey[i + 8];
	        m_des2.RawSetKey(ReverseCipherDir(m_dir), keyback);
		}

		/// <summary>
		/// inBlock and any xorBlock are read at indexes 0 to 7, and outBlock must already hold 8
		/// bytes, because only its elements are assigned.
		/// </summary>
		public void ProcessAndXorBlock(byte[] inBlock, byte[] xorBlock, ref byte[] outBlock)
		{
			UInt32 l = GetUint(inBlock[0], inBlock[1], inBlock[2], inBlock[3]);
			UInt32 r = GetUint(inBlock[4], inBlock[5], inBlock[6], inBlock[7]);

			IPERM(ref l, ref r);
			m_des1.RawProcessBlock(ref l, ref r);
	        // The halves are passed swapped to the second instance, which was keyed with the
	        // reversed direction.
	        m_des2.RawProcessBlock(ref r, ref l);
			m_des1.RawProcessBlock(ref l, ref r);
			FPERM(ref l, ref r);

			if (xorBlock == null)
			{
				// no xor
				PutUint(ref outBlock[0], ref outBlock[1], ref outBlock[2], ref outBlock[3], r);
				PutUint(ref outBlock[4], ref outBlock[5], ref outBlock[6], ref outBlock[7], l);
			}
			else
			{
				PutUint(ref outBlock[0], ref outBlock[1], ref outBlock[2], ref outBlock[3], xorBlock[0], xorBlock[1], xorBlock[2], xorBlock[3], r);
				PutUint(ref outBlock[4], ref outBlock[5], ref outBlock[6], ref outBlock[7], xorBlock[4], xorBlock[5], xorBlock[6], xorBlock[7], l);
			}
		}
	}
}
