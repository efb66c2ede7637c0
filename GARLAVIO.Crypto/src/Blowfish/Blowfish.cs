using System;
using System.Numerics;

namespace GARLAVIO.Crypto.Blowfish
{
	/// <summary>
	/// The Blowfish block cipher: 64-bit blocks, handled as two 32-bit halves, and keys of 32 to 448 bits.
	/// </summary>
	class Blowfish : IDisposable
	{
		#region Variables

		private const int Rounds = 16;

		/// <summary>
		/// The initial P-array (18 words) and S-boxes (4 x 256 words): the hexadecimal digits of pi after the point.
		/// </summary>
		private static readonly uint[] PiWords = GetPiWords(Rounds + 2 + 4 * 256);

		private uint[] p = new uint[Rounds + 2];
		private uint[] s = new uint[4 * 256];

		#endregion

		#region Constructor

		public Blowfish(byte[] key)
		{
			Array.Copy(PiWords, 0, p, 0, p.Length);
			Array.Copy(PiWords, p.Length, s, 0, s.Length);

			int k = 0;
			for (int i = 0; i < p.Length; i++)
			{
				uint data = 0;
				for (int j = 0; j < 4; j++)
				{
					data = (data << 8) | key[k];
					k = (k + 1) % key.Length;
				}
				p[i] ^= data;
			}

			uint high = 0, low = 0;
			for (int i = 0; i < p.Length; i += 2)
			{
				BaseEncrypt(ref high, ref low);
				p[i] = high;
				p[i + 1] = low;
			}
			for (int i = 0; i < s.Length; i += 2)
			{
				BaseEncrypt(ref high, ref low);
				s[i] = high;
				s[i + 1] = low;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Encrypts one block in place.
		/// </summary>
		public virtual void Encrypt(ref uint unsignedHighRef, ref uint unsignedLowRef)
		{
			BaseEncrypt(ref unsignedHighRef, ref unsignedLowRef);
		}

		/// <summary>
		/// Decrypts one block in place.
		/// </summary>
		public virtual void Decrypt(ref uint unsignedHighRef, ref uint unsignedLowRef)
		{
			uint left = unsignedHighRef, right = unsignedLowRef;
			for (int i = Rounds + 1; i > 1; i--)
			{
				left ^= p[i];
				right ^= F(left);
				Swap(ref left, ref right);
			}
			Swap(ref left, ref right);
			right ^= p[1];
			left ^= p[0];
			unsignedHighRef = left;
			unsignedLowRef = right;
		}

		/// <summary>
		/// Clears the key schedule.
		/// </summary>
		public virtual void Dispose()
		{
			Array.Clear(p, 0, p.Length);
			Array.Clear(s, 0, s.Length);
		}

		/// <summary>
		/// The Blowfish encryption of one block, whatever the mode.
		/// </summary>
		protected void BaseEncrypt(ref uint unsignedHighRef, ref uint unsignedLowRef)
		{
			uint left = unsignedHighRef, right = unsignedLowRef;
			for (int i = 0; i < Rounds; i++)
			{
				left ^= p[i];
				right ^= F(left);
				Swap(ref left, ref right);
			}
			Swap(ref left, ref right);
			right ^= p[Rounds];
			left ^= p[Rounds + 1];
			unsignedHighRef = left;
			unsignedLowRef = right;
		}

		private uint F(uint x)
		{
			return ((s[x >> 24] + s[256 + ((x >> 16) & 0xff)]) ^ s[512 + ((x >> 8) & 0xff)]) + s[768 + (x & 0xff)];
		}

		private static void Swap(ref uint left, ref uint right)
		{
			uint temp = left;
			left = right;
			right = temp;
		}

		/// <summary>
		/// The first 32 * count bits of the fraction of pi, from Machin's formula pi = 16 atan(1/5) - 4 atan(1/239).
		/// </summary>
		private static uint[] GetPiWords(int count)
		{
			int guardBits = 64;
			BigInteger one = BigInteger.One << (count * 32 + guardBits);
			BigInteger fraction = (16 * ArcTan(one, 5) - 4 * ArcTan(one, 239) - 3 * one) >> guardBits;

			uint[] words = new uint[count];
			for (int i = count - 1; i >= 0; i--)
			{
				words[i] = (uint)(fraction & uint.MaxValue);
				fraction >>= 32;
			}
			return words;
		}

		private static BigInteger ArcTan(BigInteger one, int x)
		{
			BigInteger power = one / x;
			BigInteger sum = power;
			int squared = x * x;
			for (int n = 3, sign = -1; !power.IsZero; n += 2, sign = -sign)
			{
				power /= squared;
				sum += sign * (power / n);
			}
			return sum;
		}

		#endregion
	}
}
