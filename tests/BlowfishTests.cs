/*
 * Checks the Blowfish block cipher against fixed key, plaintext and ciphertext vectors, encrypting
 * each block and then decrypting it back. It also checks SymmetricCrypto with BlowFish against
 * Base64 ciphertexts from another implementation, in both directions.
 */
using System;
using System.Globalization;
using GARLAVIO.Crypto;
using Xunit;

namespace GARLAVIO.Tests
{
	public class BlowfishTests
	{
		/// <summary>
		/// Two hex digits make one byte, and an odd trailing digit is dropped by Length / 2.
		/// </summary>
		private static byte[] Bytes(string hex)
		{
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber);
			return bytes;
		}

		/// <summary>
		/// Published Blowfish test vectors (key, plaintext, ciphertext), one block each.
		/// </summary>
		[Theory]
		[InlineData("0000000000000000", "0000000000000000", "4EF997456198DD78")]
		[InlineData("FFFFFFFFFFFFFFFF", "FFFFFFFFFFFFFFFF", "51866FD5B85ECB8A")]
		[InlineData("3000000000000000", "1000000000000001", "7D856F9A613063F2")]
		[InlineData("0123456789ABCDEF", "1111111111111111", "61F9C3802281B096")]
		[InlineData("FEDCBA9876543210", "0123456789ABCDEF", "0ACEAB0FC6A0A28D")]
		public void Block_MatchesThePublishedVectors(string key, string plain, string cipher)
		{
			Crypto.Blowfish.Blowfish blowfish = new Crypto.Blowfish.Blowfish(Bytes(key));
			byte[] p = Bytes(plain), c = Bytes(cipher);
			// The bytes are packed big-endian, so "0123456789ABCDEF" gives high 0x01234567 and low
			// 0x89ABCDEF.
			uint high = (uint)p[0] << 24 | (uint)p[1] << 16 | (uint)p[2] << 8 | p[3];
			uint low = (uint)p[4] << 24 | (uint)p[5] << 16 | (uint)p[6] << 8 | p[7];

			blowfish.Encrypt(ref high, ref low);
			// X8 writes each half as 8 uppercase digits, so the 16-character string compares
			// directly with the uppercase InlineData.
			Assert.Equal(cipher, high.ToString("X8") + low.ToString("X8"));

			blowfish.Decrypt(ref high, ref low);
			Assert.Equal(plain, high.ToString("X8") + low.ToString("X8"));
		}

		/// <summary>
		/// Ciphertexts made by another Blowfish implementation (CBC, PKCS#7), with the key and IV as the engine fits them.
		/// </summary>
		[Theory]
		[InlineData("my secret", "init", "Hello, world of symmetric ciphers", "CT1L7AYmcvgtiZ11rH0+z+6bnXUjbQnvena0FrbPRHr9tqCJ/Yp0JH==")]
		[InlineData("secret", "iv12", "x", "6KKsY/gnAEQ=")]
		public void Cbc_MatchesAnotherImplementation(string key, string iv, string text, string cipherText)
		{
			SymmetricCrypto crypto = new SymmetricCrypto();
			crypto.Algorithm = AlgorithmTypes.BlowFish;
			crypto.Key = key;
			crypto.Iv = iv;

			// "x" is 1 byte, padded to 8 bytes, which is one block and 12 Base64 characters. The
			// 33-byte text pads to 40 bytes and gives 56 characters.
			Assert.Equal(cipherText, crypto.Encrypt(text));
			Assert.Equal(text, crypto.Decrypt(cipherText));
		}
	}
}
