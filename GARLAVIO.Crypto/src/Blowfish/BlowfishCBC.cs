/*
 * Adds cipher block chaining to Blowfish, keeping the chaining value as two 32-bit halves. Encrypt
 * XORs each 64-bit block with it before BaseEncrypt and stores the ciphertext as the next value.
 * Decrypt reverses this, so blocks must be passed in stream order.
 */
namespace GARLAVIO.Crypto.Blowfish
{
	sealed class BlowfishCBC : Blowfish
	{
		private uint unsignedIvHigh, unsignedIvLow;

		public byte[] Iv
		{
			get
			{
				var temp = new byte[8];
				temp[0] = (byte) (unsignedIvHigh >> 24);
				temp[1] = (byte) (unsignedIvHigh >> 16);
				temp[2] = (byte) (unsignedIvHigh >> 8);
				temp[3] = (byte) unsignedIvHigh;
				temp[4] = (byte) (unsignedIvLow >> 24);
				temp[5] = (byte) (unsignedIvLow >> 16);
				temp[6] = (byte) (unsignedIvLow >> 8);
				temp[7] = (byte) unsignedIvLow;
				return temp;
			}
			set
			{
				// Big-endian: bytes 0 to 3 form the high half. Setting it restarts the chain, and
				// an array shorter than eight bytes throws.
				unsignedIvHigh = (uint) value[0] << 24 | (uint) value[1] << 16 | (uint) value[2] << 8 | value[3];
				unsignedIvLow = (uint) value[4] << 24 | (uint) value[5] << 16 | (uint) value[6] << 8 | value[7];
			}
		}

		public BlowfishCBC(byte[] key, byte[] iv)
			: base(key)
		{
			Iv = iv;
		}

		public override void Dispose()
		{
			base.Dispose();
			unsignedIvHigh = unsignedIvLow = 0;
		}

		public override void Encrypt(ref uint unsignedHighRef, ref uint unsignedLowRef)
		{
			unsignedHighRef ^= unsignedIvHigh;
			unsignedLowRef ^= unsignedIvLow;
			BaseEncrypt(ref unsignedHighRef, ref unsignedLowRef);
			unsignedIvHigh = unsignedHighRef;
			unsignedIvLow = unsignedLowRef;
		}

		public override void Decrypt(ref uint unsignedHighRef, ref uint unsignedLowRef)
		{
			// The ciphertext halves are saved first because base.Decrypt overwrites the refs, and
			// they become the next chaining value.
			uint nextIvHigh = unsignedHighRef, nextIvLow = unsignedLowRef;
			base.Decrypt(ref unsignedHighRef, ref unsignedLowRef);
			unsignedHighRef ^= unsignedIvHigh;
			unsignedLowRef ^= unsignedIvLow;
			unsignedIvHigh = nextIvHigh;
			unsignedIvLow = nextIvLow;
		}
	}
}
