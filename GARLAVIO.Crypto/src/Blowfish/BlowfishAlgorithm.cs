/*
 * Exposes Blowfish as a SymmetricAlgorithm so that callers built around CryptoStream can use it.
 * CreateEncryptor and CreateDecryptor wrap a BlowfishCBC, built from the key and IV, in a
 * BlowfishTransform. The transform cuts its input into 8-byte blocks and reads each block as two
 * big-endian 32-bit halves. It passes the halves to the cipher one block at a time and writes the
 * results back as bytes. When encrypting, TransformFinalBlock adds the PKCS7 padding. When
 * decrypting, each TransformBlock call holds back its last block until TransformFinalBlock can
 * check the padding and strip it. Because of that held block, a transform keeps state between
 * calls and reports that it cannot be reused.
 */
using System;
using System.Security.Cryptography;

namespace GARLAVIO.Crypto.Blowfish
{
	/// <summary>
	/// Blowfish as a SymmetricAlgorithm: CBC mode, PKCS7 padding, 64-bit blocks and IV, keys of 32 to 448 bits (40 by default).
	/// </summary>
	sealed class BlowfishAlgorithm : SymmetricAlgorithm
	{
		#region Constructor

		public BlowfishAlgorithm()
		{
			// All sizes here are in bits, so the default 40-bit key makes GenerateKey produce 5
			// bytes.
			KeySizeValue = 40;
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			// From 32 to 448 in steps of 8 means whole keys of 4 to 56 bytes.
			LegalKeySizesValue = new KeySizes[] { new KeySizes(32, 448, 8) };
			LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
		}

		#endregion

		#region SymmetricAlgorithm

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new BlowfishTransform(new BlowfishCBC(rgbKey, rgbIV), true);
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new BlowfishTransform(new BlowfishCBC(rgbKey, rgbIV), false);
		}

		public override void GenerateKey()
		{
			// KeySizeValue is in bits: with the default of 40 this draws 40 / 8 = 5 random bytes.
			KeyValue = RandomBytes(KeySizeValue / 8);
		}

		public override void GenerateIV()
		{
			// 64 / 8 = 8 bytes, exactly one block.
			IVValue = RandomBytes(BlockSizeValue / 8);
		}

		private static byte[] RandomBytes(int length)
		{
			byte[] bytes = new byte[length];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(bytes);
			}
			return bytes;
		}

		#endregion
	}

	/// <summary>
	/// Runs BlowfishCBC over whole blocks for a CryptoStream, adding or removing the PKCS7 padding at the end.
	/// </summary>
	sealed class BlowfishTransform : ICryptoTransform
	{
		#region Variables

		private const int BlockSize = 8;

		private BlowfishCBC cipher;
		private bool encrypting;
		private byte[] heldBlock;

		#endregion

		#region Constructor

		public BlowfishTransform(BlowfishCBC cipher, bool encrypting)
		{
			this.cipher = cipher;
			this.encrypting = encrypting;
		}

		#endregion

		#region ICryptoTransform

		public int InputBlockSize
		{
			get{return BlockSize;}
		}

		public int OutputBlockSize
		{
			get{return BlockSize;}
		}

		public bool CanTransformMultipleBlocks
		{
			get{return true;}
		}

		public bool CanReuseTransform
		{
			get{return false;}
		}

		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			// Crypt throws unless inputCount is a multiple of 8, so a CryptoStream must hand over
			// whole blocks here.
			byte[] data = Crypt(inputBuffer, inputOffset, inputCount);
			if (encrypting)
			{
				Buffer.BlockCopy(data, 0, outputBuffer, outputOffset, data.Length);
				return data.Length;
			}

			// The last block may hold the padding: it is kept until the next call shows it was not the last.
			int written = 0;
			if (heldBlock != null)
			{
				Buffer.BlockCopy(heldBlock, 0, outputBuffer, outputOffset, BlockSize);
				written = BlockSize;
			}
			// Decrypted output runs one block behind the input. For example, a first call with 24
			// bytes writes 16 and holds 8, and a next call with 16 bytes writes the held 8 plus 8
			// new ones and again holds the last 8.
			Buffer.BlockCopy(data, 0, outputBuffer, outputOffset + written, data.Length - BlockSize);
			written += data.Length - BlockSize;
			heldBlock = new byte[BlockSize];
			Buffer.BlockCopy(data, data.Length - BlockSize, heldBlock, 0, BlockSize);
			return written;
		}

		public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			if (encrypting)
			{
				// padLength is always between 1 and 8. For 13 bytes it is 8 - 5 = 3, giving 16
				// bytes that end 03 03 03, and for 16 bytes a whole extra block of eight 08 bytes
				// is added.
				int padLength = BlockSize - inputCount % BlockSize;
				byte[] padded = new byte[inputCount + padLength];
				Buffer.BlockCopy(inputBuffer, inputOffset, padded, 0, inputCount);
				for (int i = inputCount; i < padded.Length; i++)
					padded[i] = (byte)padLength;
				return Crypt(padded, 0, padded.Length);
			}

			byte[] data = Crypt(inputBuffer, inputOffset, inputCount);
			// The held block goes in front, because when the final input is empty the held block
			// is the one that carries the padding.
			byte[] all = new byte[(heldBlock == null ? 0 : BlockSize) + data.Length];
			if (heldBlock != null)
				Buffer.BlockCopy(heldBlock, 0, all, 0, BlockSize);
			Buffer.BlockCopy(data, 0, all, all.Length - data.Length, data.Length);
			heldBlock = null;

			// The last byte gives the pad length. Empty data gives 0, which fails the check below
			// and throws.
			int length = all.Length == 0 ? 0 : all[all.Length - 1];
			bool valid = length > 0 && length <= BlockSize;
			// Each of the last length bytes must equal length: ...05 05 05 05 05 passes, while
			// ...04 05 fails.
			for (int i = all.Length - length; valid && i < all.Length; i++)
				valid = all[i] == length;
			if (!valid)
				throw new CryptographicException("Padding is invalid and cannot be removed.");

			byte[] result = new byte[all.Length - length];
			Buffer.BlockCopy(all, 0, result, 0, result.Length);
			return result;
		}

		public void Dispose()
		{
			cipher.Dispose();
		}

		#endregion

		#region Private methods

		private byte[] Crypt(byte[] input, int offset, int count)
		{
			if (count % BlockSize != 0)
				throw new CryptographicException("The data length is not a whole number of blocks.");

			byte[] output = new byte[count];
			for (int i = 0; i < count; i += BlockSize)
			{
				// Big-endian: bytes 01 23 45 67 become 0x01234567, so the first byte is the most
				// significant.
				uint high = ToUInt(input, offset + i);
				uint low = ToUInt(input, offset + i + 4);
				if (encrypting)
					cipher.Encrypt(ref high, ref low);
				else
					cipher.Decrypt(ref high, ref low);
				// Output is written from index i, not from offset, so the result always starts at
				// position 0.
				FromUInt(high, output, i);
				FromUInt(low, output, i + 4);
			}
			return output;
		}

		private static uint ToUInt(byte[] buffer, int offset)
		{
			return (uint)buffer[offset] << 24 | (uint)buffer[offset + 1] << 16 | (uint)buffer[offset + 2] << 8 | buffer[offset + 3];
		}

		private static void FromUInt(uint value, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		#endregion
	}
}
