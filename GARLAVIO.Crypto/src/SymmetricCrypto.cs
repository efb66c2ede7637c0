using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace GARLAVIO.Crypto
{
	/// <summary>
	/// Encrypts and decrypts texts (to and from Base64), streams and files with a symmetric algorithm,
	/// in the caller's thread or in the background.
	/// </summary>
	[DesignTimeVisible(true),
	ComVisible(false),
	ToolboxItem(true)]
	public class SymmetricCrypto : Component
	{
		#region Variables

		private AlgorithmTypes _algorithm = AlgorithmTypes.RC2;
		private CharSet _characterSet = CharSet.ASCII;
		private string _key;
		private string _iv;
		private bool _persistentStream = false;

		#endregion

		#region Events

		[Category("Action"), Description("Occurs when a process fails.")]
		public event EventErrorEventHandler ErrorMessage;

		/// <summary>
		/// Occurs when a background process has finished. For a text, the sender is the resulting text.
		/// </summary>
		[Category("Action"), Description("Occurs when a background process has finished.")]
		public event EventCompleteEventHandler ProcessCompleted;

		[Category("Action"), Description("Occurs when the percentage of the work done changes.")]
		public event EventPercentCompleteEventHandler PercentComplete;

		#endregion

		#region Properties

		/// <summary>
		/// Symmetric algorithm to use.
		/// </summary>
		[Category("Behavior"), DefaultValue(AlgorithmTypes.RC2), Description("Symmetric algorithm to use.")]
		public AlgorithmTypes Algorithm
		{
			get{return _algorithm;}
			set{_algorithm = value;}
		}

		/// <summary>
		/// Character set of the texts.
		/// </summary>
		[Category("Behavior"), DefaultValue(CharSet.ASCII), Description("Character set of the texts.")]
		public CharSet CharacterSet
		{
			get{return _characterSet;}
			set{_characterSet = value;}
		}

		/// <summary>
		/// Key; it is cut or padded to a size the algorithm takes.
		/// </summary>
		[Category("Data"), Description("Key; it is cut or padded to a size the algorithm takes.")]
		public string Key
		{
			get{return _key;}
			set{_key = value;}
		}

		/// <summary>
		/// Initialization vector; it is cut or padded to the algorithm's block size.
		/// </summary>
		[Category("Data"), Description("Initialization vector; it is cut or padded to the algorithm's block size.")]
		public string Iv
		{
			get{return _iv;}
			set{_iv = value;}
		}

		/// <summary>
		/// Leaves the destination stream open after a stream process.
		/// </summary>
		[Category("Behavior"), DefaultValue(false), Description("Leaves the destination stream open after a stream process.")]
		public bool PersistentStream
		{
			get{return _persistentStream;}
			set{_persistentStream = value;}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Encrypts a text; returns it in Base64.
		/// </summary>
		public string Encrypt(string source)
		{
			return CreateEngine().Encrypting(source, _key, _iv);
		}

		public bool Encrypt(Stream source, Stream destination)
		{
			return CreateEngine().Encrypting(source, destination, _key, _iv);
		}

		public bool Encrypt(string sourceFile, string destinationFile, bool overwrite)
		{
			return CreateEngine().Encrypting(sourceFile, destinationFile, _key, _iv, overwrite);
		}

		/// <summary>
		/// Decrypts a Base64 text.
		/// </summary>
		public string Decrypt(string source)
		{
			return CreateEngine().Decrypting(source, _key, _iv);
		}

		public bool Decrypt(Stream source, Stream destination)
		{
			return CreateEngine().Decrypting(source, destination, _key, _iv);
		}

		public bool Decrypt(string sourceFile, string destinationFile, bool overwrite)
		{
			return CreateEngine().Decrypting(sourceFile, destinationFile, _key, _iv, overwrite);
		}

		/// <summary>
		/// Encrypts a text in the background; ProcessCompleted hands on the Base64 text.
		/// </summary>
		/// <param name="eventKey">Caller's object that the events carry.</param>
		public void EncryptAsync(string source, object eventKey)
		{
			TextAsync(source, AsyncMethods.MemoryEncrypt, eventKey);
		}

		public void EncryptAsync(Stream source, Stream destination, object eventKey)
		{
			StreamAsync(source, destination, AsyncMethods.StreamEncrypt, eventKey);
		}

		public void EncryptAsync(string sourceFile, string destinationFile, bool overwrite, object eventKey)
		{
			FileAsync(sourceFile, destinationFile, overwrite, AsyncMethods.FileEncrypt, eventKey);
		}

		/// <summary>
		/// Decrypts a Base64 text in the background; ProcessCompleted hands on the text.
		/// </summary>
		/// <param name="eventKey">Caller's object that the events carry.</param>
		public void DecryptAsync(string source, object eventKey)
		{
			TextAsync(source, AsyncMethods.MemoryDecrypt, eventKey);
		}

		public void DecryptAsync(Stream source, Stream destination, object eventKey)
		{
			StreamAsync(source, destination, AsyncMethods.StreamDecrypt, eventKey);
		}

		public void DecryptAsync(string sourceFile, string destinationFile, bool overwrite, object eventKey)
		{
			FileAsync(sourceFile, destinationFile, overwrite, AsyncMethods.FileDecrypt, eventKey);
		}

		#endregion

		#region Methods used internally

		private SymmetricAlgorithmEngine CreateEngine()
		{
			SymmetricAlgorithmEngine engine = new SymmetricAlgorithmEngine(_algorithm, ErrorMessage, ProcessCompleted, PercentComplete);
			engine.CharacterSet = _characterSet;
			engine.PersistentStream = _persistentStream;
			engine.Key = _key;
			engine.Iv = _iv;
			return engine;
		}

		private void TextAsync(string source, AsyncMethods method, object eventKey)
		{
			SymmetricAlgorithmEngine engine = CreateEngine();
			engine.AsyncSource = source;
			RunAsync(engine, method, eventKey);
		}

		private void StreamAsync(Stream source, Stream destination, AsyncMethods method, object eventKey)
		{
			SymmetricAlgorithmEngine engine = CreateEngine();
			engine.AsyncStreamSource = source;
			engine.AsyncStreamDestination = destination;
			RunAsync(engine, method, eventKey);
		}

		private void FileAsync(string sourceFile, string destinationFile, bool overwrite, AsyncMethods method, object eventKey)
		{
			SymmetricAlgorithmEngine engine = CreateEngine();
			engine.AsyncSourceFile = sourceFile;
			engine.AsyncDestinationFile = destinationFile;
			engine.AsyncOverwrite = overwrite;
			RunAsync(engine, method, eventKey);
		}

		private void RunAsync(SymmetricAlgorithmEngine engine, AsyncMethods method, object eventKey)
		{
			engine.AsyncMethod = method;
			engine.EventKey = eventKey;
			Thread thread = new Thread(new ThreadStart(engine.ExecuteAsync));
			thread.IsBackground = true;
			thread.Start();
		}

		#endregion
	}
}
