/*
 * Runs a command-line round trip through SymmetricCrypto: it picks the algorithm by name, sets the
 * key and IV strings, and then encrypts and decrypts either a text argument or a file. A file is
 * written to path.enc and then to path.dec beside the original. The exit code is 0 on success and
 * 1 on bad arguments or a failed file step, and failures are printed through ErrorMessage.
 */
using System;
using System.IO;
using GARLAVIO.Crypto;

namespace GARLAVIO.Examples
{
	/// <summary>
	/// Encrypts a text or a file with the algorithm, key and IV given, and decrypts it back.
	/// </summary>
	static class Program
	{
		static int Main(string[] args)
		{
			// It accepts exactly four arguments, or five when the fourth one is "-file".
			if (args.Length != 4 && !(args.Length == 5 && args[3] == "-file"))
			{
				Console.WriteLine("usage: CryptoExample RC2|Rijndael|TripleDES|BlowFish key iv text");
				Console.WriteLine("       CryptoExample RC2|Rijndael|TripleDES|BlowFish key iv -file path");
				return 1;
			}

			SymmetricCrypto crypto = new SymmetricCrypto();
			// ignoreCase is true, so "blowfish" matches BlowFish, while an unknown name makes
			// Enum.Parse throw.
			crypto.Algorithm = (AlgorithmTypes)Enum.Parse(typeof(AlgorithmTypes), args[0], true);
			crypto.Key = args[1];
			crypto.Iv = args[2];
			crypto.ErrorMessage += delegate(object sender, EventError e) { Console.WriteLine("error: " + e.Message); };

			if (args.Length == 4)
			{
				string cipherText = crypto.Encrypt(args[3]);
				Console.WriteLine("encrypted: " + cipherText);
				Console.WriteLine("decrypted: " + crypto.Decrypt(cipherText));
				return 0;
			}

			string encrypted = args[4] + ".enc", decrypted = args[4] + ".dec";
			// Because of the short circuit, decryption is not attempted when encryption returns
			// false.
			if (!crypto.Encrypt(args[4], encrypted, true) || !crypto.Decrypt(encrypted, decrypted, true))
				return 1;
			Console.WriteLine("encrypted: " + encrypted + " " + Convert.ToBase64String(File.ReadAllBytes(encrypted)));
			Console.WriteLine("decrypted: " + decrypted + " " + File.ReadAllText(decrypted));
			return 0;
		}
	}
}
