/*
 * Tests SymmetricCrypto by round-tripping a fixed sentence through text, stream and file calls,
 * and through their async forms. They also check the error, progress and completion events. Each
 * test gets a new instance, a fixed key and IV, and its own GUID-named temp folder, which Dispose
 * deletes recursively. Every ErrorMessage text is collected so tests can assert that none or
 * exactly one was raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using GARLAVIO.Crypto;
using Xunit;

namespace GARLAVIO.Tests
{
	public class SymmetricCryptoTests : IDisposable
	{
		private const string Text = "Attack at dawn, retreat at noon: 0123456789";

		private readonly SymmetricCrypto crypto = new SymmetricCrypto();
		private readonly List<string> errors = new List<string>();
		private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		public SymmetricCryptoTests()
		{
			crypto.Key = "the caller's key";
			crypto.Iv = "init vec";
			// The lock guards the list, because async jobs may raise this event on another thread.
			crypto.ErrorMessage += delegate(object sender, EventError e) { lock (errors) errors.Add(e.Message); };
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		private string WriteFile(string name, string text)
		{
			string path = Path.Combine(folder, name);
			File.WriteAllText(path, text);
			return path;
		}

		[Theory]
		[InlineData(AlgorithmTypes.RC2, CharSet.ASCII)]
		[InlineData(AlgorithmTypes.Rijndael, CharSet.UniCode)]
		[InlineData(AlgorithmTypes.TripleDES, CharSet.ASCII)]
		[InlineData(AlgorithmTypes.BlowFish, CharSet.UniCode)]
		public void Text_EncryptsToBase64AndDecryptsBack(AlgorithmTypes algorithm, CharSet characterSet)
		{
			crypto.Algorithm = algorithm;
			crypto.CharacterSet = characterSet;

			string cipherText = crypto.Encrypt(Text);

			Assert.NotEqual(Text, cipherText);
			// The decoded cipher bytes must be a multiple of 8 in length. For this 43-character
			// text, that means padding was added.
			Assert.Equal(0, Convert.FromBase64String(cipherText).Length % 8);
			Assert.Equal(Text, crypto.Decrypt(cipherText));
			Assert.Empty(errors);
		}

		[Fact]
		public void Text_WrongKeyRaisesTheErrorAndGivesEmpty_EmptyTextGivesNull()
		{
			crypto.Algorithm = AlgorithmTypes.Rijndael;
			string cipherText = crypto.Encrypt(Text);

			crypto.Key = "another key";
			// Decrypting under a different key gives an empty string instead of throwing, and
			// raises exactly one error.
			Assert.Equal(string.Empty, crypto.Decrypt(cipherText));
			Assert.Single(errors);
			// Encrypting an empty string returns null.
			Assert.Null(crypto.Encrypt(string.Empty));
		}

		[Fact]
		public void Stream_EncryptsAndDecryptsBack()
		{
			crypto.Algorithm = AlgorithmTypes.TripleDES;
			MemoryStream encrypted = new MemoryStream(), decrypted = new MemoryStream();
			crypto.PersistentStream = true;

			Assert.True(crypto.Encrypt(new MemoryStream(Encoding.UTF8.GetBytes(Text)), encrypted));
			// The encrypted stream's position is at its end after writing. A new MemoryStream over
			// its bytes starts reading at 0.
			encrypted = new MemoryStream(encrypted.ToArray());
			Assert.True(crypto.Decrypt(encrypted, decrypted));

			Assert.Equal(Text, Encoding.UTF8.GetString(decrypted.ToArray()));
		}

		[Fact]
		public void File_EncryptsAndDecryptsBack_OverwriteRule_MissingSource()
		{
			crypto.Algorithm = AlgorithmTypes.BlowFish;
			string source = WriteFile("plain.txt", Text);
			string encrypted = Path.Combine(folder, "plain.enc"), decrypted = WriteFile("plain.dec", "was here");

			Assert.True(crypto.Encrypt(source, encrypted, false));
			// With overwrite false and plain.dec already present, Decrypt returns false and leaves
			// the old text in place.
			Assert.False(crypto.Decrypt(encrypted, decrypted, false));
			Assert.Equal("was here", File.ReadAllText(decrypted));
			Assert.True(crypto.Decrypt(encrypted, decrypted, true));
			Assert.Equal(Text, File.ReadAllText(decrypted));

			// A missing source file fails even with overwrite true.
			Assert.False(crypto.Encrypt(Path.Combine(folder, "missing.txt"), encrypted, true));
		}

		[Fact]
		public void Async_RunsEachKindInTheBackgroundWithProgressAndCompletion()
		{
			crypto.Algorithm = AlgorithmTypes.RC2;
			List<string> progress = new List<string>();
			object completedSender = null, completedKey = null;
			// An AutoResetEvent resets after each WaitOne, so each wait matches the next
			// completion.
			AutoResetEvent completed = new AutoResetEvent(false);
			crypto.PercentComplete += delegate(object sender, EventPercentComplete e) { lock (progress) progress.Add(e.Key + " " + e.Percent); };
			crypto.ProcessCompleted += delegate(object sender, EventComplete e)
			{
				completedSender = sender;
				completedKey = e.Key;
				completed.Set();
			};

			crypto.EncryptAsync(Text, "text job");
			Assert.True(completed.WaitOne(5000));
			Assert.Equal("text job", completedKey);
			// For text jobs, the completion sender carries the result string.
			string cipherText = (string)completedSender;
			crypto.DecryptAsync(cipherText, "text job");
			Assert.True(completed.WaitOne(5000));
			Assert.Equal(Text, completedSender);

			MemoryStream encrypted = new MemoryStream();
			crypto.PersistentStream = true;
			crypto.EncryptAsync(new MemoryStream(Encoding.ASCII.GetBytes(Text)), encrypted, "stream job");
			Assert.True(completed.WaitOne(5000));
			// Encrypting the ASCII bytes of the text as a stream must give the same bytes as the
			// earlier text job's Base64.
			Assert.Equal(cipherText, Convert.ToBase64String(encrypted.ToArray()));
			MemoryStream decrypted = new MemoryStream();
			crypto.DecryptAsync(new MemoryStream(encrypted.ToArray()), decrypted, "stream job");
			Assert.True(completed.WaitOne(5000));
			Assert.Equal(Text, Encoding.ASCII.GetString(decrypted.ToArray()));

			string source = WriteFile("plain.txt", Text), target = Path.Combine(folder, "plain.enc"), back = Path.Combine(folder, "plain.dec");
			crypto.EncryptAsync(source, target, false, "file job");
			Assert.True(completed.WaitOne(5000));
			crypto.DecryptAsync(target, back, false, "file job");
			Assert.True(completed.WaitOne(5000));
			Assert.Equal(Text, File.ReadAllText(back));

			// Progress entries take the form "key percent", and each kind of job must reach 100.
			Assert.Contains("text job 100", progress);
			Assert.Contains("stream job 100", progress);
			Assert.Contains("file job 100", progress);
			Assert.Empty(errors);
		}

		[Fact]
		public void Async_FailureRaisesTheErrorEventWithTheCallersKey()
		{
			object errorKey = null;
			ManualResetEvent failed = new ManualResetEvent(false);
			// This handler is added alongside the constructor's. It records the key passed with
			// the failing call.
			crypto.ErrorMessage += delegate(object sender, EventError e)
			{
				errorKey = e.Key;
				failed.Set();
			};

			// Input that is not valid Base64 makes the async decrypt fail and raise ErrorMessage
			// with "bad job" as its key.
			crypto.DecryptAsync("not base64 at all!", "bad job");

			Assert.True(failed.WaitOne(5000));
			Assert.Equal("bad job", errorKey);
		}
	}
}
