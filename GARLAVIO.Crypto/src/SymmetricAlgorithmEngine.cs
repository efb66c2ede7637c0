/*
 * Wraps one SymmetricAlgorithm and encrypts or decrypts strings, streams and files using text keys
 * and IVs. Each operation first cuts or pads the key with GetValidKey and the IV with GetValidIV,
 * then loads them into the shared algorithm instance. It then pumps the data through a
 * CryptoStream in 3-byte chunks, raising progress, error and completion events. ExecuteAsync picks
 * an operation from AsyncMethod and the Async* fields, so those fields, Key, Iv and EventKey must
 * be set before it is called. Key and IV are reassigned on every call, so one instance must not
 * run two operations at once.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Forms;
using GARLAVIO.Crypto.Blowfish;

namespace GARLAVIO.Crypto
{
	internal sealed class SymmetricAlgorithmEngine
	{
		/// <summary>
		/// Null when the first constructor gets null or the second gets an AlgorithmTypes value
		/// outside its switch; every operation then returns early.
		/// </summary>
		private SymmetricAlgorithm EncodeMethod = null;
		private string _key;
		private string _iv;

		/// <summary>
		/// Read only by ExecuteAsync; which of these matter depends on AsyncMethod.
		/// </summary>
		internal string   AsyncSource;
		internal string   AsyncSourceFile;
		internal string   AsyncDestinationFile;
		internal Stream   AsyncStreamSource;
		internal Stream   AsyncStreamDestination;
		internal bool     AsyncOverwrite;
		/// <summary>
		/// Must be the same when a string is encrypted and later decrypted. ASCII-decoding UTF-16
		/// output, for example, turns "A" (bytes 41 00) into "A" followed by a NUL.
		/// </summary>
		internal CharSet  CharacterSet;
		/// <summary>
		/// When true, the stream overloads leave the CryptoStream unclosed, which keeps the
		/// caller's stream open. The encrypt overload then flushes the final block itself.
		/// </summary>
		internal bool     PersistentStream;

		private object _eventKey;
		private AsyncMethods _asyncMethod;

		//Delegates
		private event EventErrorEventHandler ErrorMessage;
		/// <summary>
		/// Each may be null, and every raise site checks first. The file overloads pass sourceFile
		/// as sender for progress and completion, the rest pass EventKey, and TextCompleted passes
		/// the result text.
		/// </summary>
		private event EventCompleteEventHandler ProcessCompleted;
		private event EventPercentCompleteEventHandler PercentComplete;

		/// <summary>
		/// Leaves all three events unset, so callers of this constructor get return values only.
		/// </summary>
		public SymmetricAlgorithmEngine(SymmetricAlgorithm ServiceProvider)
		{
			EncodeMethod = ServiceProvider;
		}

		public SymmetricAlgorithmEngine(AlgorithmTypes iSelected, EventErrorEventHandler errorMessage, EventCompleteEventHandler processCompleted, EventPercentCompleteEventHandler percentComplete)
		{
			this.ErrorMessage		= errorMessage;
			this.ProcessCompleted	= processCompleted;
			this.PercentComplete	= percentComplete;

			switch(iSelected)
			{
				case AlgorithmTypes.RC2:
					EncodeMethod	= new RC2CryptoServiceProvider();
					break;

				case AlgorithmTypes.Rijndael:
					EncodeMethod	= new RijndaelManaged();
					break;

				case AlgorithmTypes.TripleDES:
					EncodeMethod	= new TripleDESCryptoServiceProvider();
					break;

				case AlgorithmTypes.BlowFish:
					// Each later operation replaces this generated key and IV with ones built from
					// its own key and iv strings.
					EncodeMethod		= new BlowfishAlgorithm();	
					EncodeMethod.Mode	= CipherMode.CBC;
					EncodeMethod.KeySize	= 40;
					// The key and IV must now be exactly the correct length
					// for the given cipher mode and keysize
					// Therefore, generate a key and IV for the symmetric algorithm
					EncodeMethod.GenerateKey();
					EncodeMethod.GenerateIV();
					break;
			}
		}

		/// <summary>
		/// Starts at MinSize of the first LegalKeySizes range and steps by SkipSize, up to MaxSize,
		/// until every character fits as one byte. It then cuts or space-pads the text to that
		/// length. For Rijndael (128 to 256 bits in steps of 64), a 20-character key steps 128 to
		/// 192 and is padded to 24 characters. A 40-character key stops at 256 and is cut to 32.
		/// </summary>
		private Byte[] GetValidKey(string key)
		{
			string validKey;
			if (EncodeMethod.LegalKeySizes.Length > 0)
			{
				int keySize = EncodeMethod.LegalKeySizes[0].MinSize;

				// A SkipSize of zero leaves keySize at MinSize, so longer keys are cut to it.
				while (key.Length * 8 > keySize && (EncodeMethod.LegalKeySizes[0].SkipSize > 0 && keySize < EncodeMethod.LegalKeySizes[0].MaxSize))
				{
					keySize = keySize + EncodeMethod.LegalKeySizes[0].SkipSize;
				}

				if (key.Length * 8 > keySize)
				{
					validKey = key.Substring(0, keySize/8);
				}
				else
				{
					validKey = key.PadRight(keySize/8, ' ');
				}
			}
			else
			{
				validKey = key;
			}

			return Encoding.ASCII.GetBytes(validKey);
		}

		/// <summary>
		/// Cuts or space-pads to validLength characters, one ASCII byte each; with 16 and "abc" the
		/// IV is "abc" plus 13 spaces. A null initVector throws inside the callers' try blocks.
		/// </summary>
		private Byte[] GetValidIV(string initVector, int validLength)
		{
			return (initVector.Length > validLength) ? Encoding.ASCII.GetBytes(initVector.Substring(0, validLength)) :Encoding.ASCII.GetBytes(initVector.PadRight(validLength, ' '));
		}

		/// <summary>
		/// Key and Iv are read only by ExecuteAsync; direct calls take key and iv as arguments.
		/// </summary>
		public string Key
		{
			get
			{
				return _key;
			}
			set
			{
				_key = value;
			}
		}
		public string Iv
		{
			get
			{
				return _iv;
			}
			set
			{
				_iv = value;
			}
		}
		internal AsyncMethods AsyncMethod
		{
			get
			{
				return _asyncMethod;
			}
			set
			{
				_asyncMethod = value;
			}
		}
		/// <summary>
		/// Opaque caller value placed into every event argument the engine creates.
		/// </summary>
		internal object EventKey
		{
			get
			{
				return _eventKey;
			}
			set
			{
				_eventKey = value;
			}
		}

		/// <summary>
		/// Runs the chosen operation on the calling thread, and does nothing for None. The bool
		/// results of the file and stream overloads are discarded, so callers learn the outcome
		/// only from events.
		/// </summary>
		internal void ExecuteAsync()
		{
			switch(AsyncMethod)
			{
				case AsyncMethods.FileEncrypt:
					Encrypting(AsyncSourceFile, AsyncDestinationFile, this.Key, Iv, AsyncOverwrite);
					break;
				case AsyncMethods.MemoryEncrypt:
					TextCompleted(Encrypting(AsyncSource, this.Key, this.Iv));
					break;
				case AsyncMethods.StreamEncrypt:
					Encrypting(AsyncStreamSource, AsyncStreamDestination, this.Key, this.Iv);
					break;
				case AsyncMethods.FileDecrypt:
					Decrypting(AsyncSourceFile, AsyncDestinationFile, this.Key, Iv, AsyncOverwrite);
					break;
				case AsyncMethods.MemoryDecrypt:
					TextCompleted(Decrypting(AsyncSource, this.Key, this.Iv));
					break;
				case AsyncMethods.StreamDecrypt:
					Decrypting(AsyncStreamSource, AsyncStreamDestination, this.Key, Iv);
					break;
			}
		}

		/// <summary>
		/// Uses the result string itself as sender. Null or empty results, returned on bad input or
		/// after a reported failure, raise no completion.
		/// </summary>
		private void TextCompleted(string text)
		{
			if((null != text) && (0 != text.Length) && (null != this.ProcessCompleted))
			{
				EventComplete ec = new EventComplete(this.EventKey);
				this.ProcessCompleted(text, ec);
			}
		}

		/// <summary>
		/// Returns null for missing input or algorithm and String.Empty after a reported failure,
		/// so the two cases can be told apart. Success yields Base64 ciphertext.
		/// </summary>
		public string Encrypting(string source, string key, string iv)
		{
			if ((null == source) || (null == key) || (0 == source.Length) || (0 == key.Length))
				return null;

			if ((null == this.EncodeMethod))
				return null;

			byte[] Buffer = new byte[3];
			byte[] Source;

			//Verificar que la clave y el vector de inicializacion tengan la longitud valida
			//requerida por la clase

			MemoryStream  Origen = null;
			MemoryStream  Destino = null;
			CryptoStream  cs	= null;

			try
			{
				//Preparar los datos a codificar
				if (this.CharacterSet == CharSet.UniCode)
					Source	 = Encoding.Unicode.GetBytes(source);
				else
					Source	= Encoding.ASCII.GetBytes(source);

				Origen  = new MemoryStream();
				Origen.Write(Source, 0, Source.Length);
				Origen.Position = 0;

				Destino = new MemoryStream();
				// Key and IV are set before CreateEncryptor, which uses the values current at that
				// moment. IV.Length is read before the assignment, so it gives the block size in
				// bytes.
				this.EncodeMethod.Key = this.GetValidKey(key);
				this.EncodeMethod.IV  = this.GetValidIV(iv, this.EncodeMethod.IV.Length);
				cs	 = new CryptoStream(Destino, this.EncodeMethod.CreateEncryptor(), CryptoStreamMode.Write);

				//Empezar a codificar la cadena
				long Longitud = Origen.Length;
				int Count = 0;
				int Numero;
				int lastPercent = 0;
				int iPercent = 0;
				
				EventPercentComplete epc;
				// Raises progress only when the rounded percent changes, never for 0. With 7
				// bytes, 3/7 rounds to 43, 6/7 to 86 and 7/7 to 100, giving three events.
				while(Count < Longitud)
				{
					Numero = Origen.Read(Buffer, 0, Buffer.Length);
					cs.Write(Buffer, 0, Numero);
					Count += Numero;

					if(null != this.PercentComplete)
					{
						iPercent = Convert.ToInt32((Convert.ToDecimal(Count) / Convert.ToDecimal(Longitud)) * 100);
						if(iPercent != lastPercent)
						{
							lastPercent = iPercent;
							epc = new EventPercentComplete(this.EventKey, iPercent);
							this.PercentComplete(this.EventKey, epc);
						}
					}
				}
				// Closing writes the final padded block into Destino; ToArray still works on the
				// closed MemoryStream, and reading it earlier would miss that block.
				cs.Close();

				return Convert.ToBase64String(Destino.ToArray());
			}
			catch(Exception ex)
			{
				if(null != this.ErrorMessage)
				{
					EventError eerr = new EventError(this.EventKey, ex.Message);
					this.ErrorMessage(this.EventKey, eerr);
				}
				return String.Empty;
			}
		}

		/// <summary>
		/// Reads source from its current position and returns true on success. Completion is raised
		/// only when AsyncMethod is not None.
		/// </summary>
		public bool Encrypting(Stream source, Stream destination, string key, string iv)
		{
			if (null == source || null == destination || null == key || 0 == source.Length || 0 == key.Length) 
				return false;
				
			if ((null == this.EncodeMethod))
				return false;

			byte[] Buffer = new byte[3];

			CryptoStream  cs = null;

			try
			{
				//Verificar que la clave y el vector de inicializacion tengan la longitud valida
				//requerida por la clase
				this.EncodeMethod.Key = this.GetValidKey(key);
				this.EncodeMethod.IV  = this.GetValidIV(iv, this.EncodeMethod.IV.Length);
				// The CryptoStream writes straight into the caller's destination, so closing it in
				// finally also closes destination unless PersistentStream is set.
				cs	= new CryptoStream(destination, this.EncodeMethod.CreateEncryptor(), CryptoStreamMode.Write);

				long Longitud = source.Length;
				int Count = 0;
				int Numero;
				int lastPercent = 0;
				int iPercent = 0;

				EventPercentComplete epc;
				
				while(Count < Longitud)
				{
					Numero = source.Read(Buffer, 0, Buffer.Length);
					cs.Write(Buffer, 0, Numero);
					Count += Numero;

					if(null != this.PercentComplete)
					{
						iPercent = Convert.ToInt32((Convert.ToDecimal(Count) / Convert.ToDecimal(Longitud)) * 100);
						if(iPercent != lastPercent)
						{
							lastPercent = iPercent;
							epc = new EventPercentComplete(this.EventKey, iPercent);
							this.PercentComplete(this.EventKey, epc);
						}
					}
				}
				// a stream that stays open still needs the last, padded block
				if(this.PersistentStream)
					cs.FlushFinalBlock();
			}
			catch(Exception ex)
			{
				if(null != this.ErrorMessage)
				{
					EventError eerr = new EventError(this.EventKey, ex.Message);
					this.ErrorMessage(this.EventKey, eerr);
				}
				return false;			
			}
			finally
			{
				if(null != cs && !this.PersistentStream)
					cs.Close();
			}

			// Reached only after success, because every catch path has already returned false.
			if((AsyncMethods.None != this.AsyncMethod) && (null != this.ProcessCompleted))
			{
				EventComplete ec = new EventComplete(this.EventKey);
				this.ProcessCompleted(this.EventKey, ec);
			}

			return true;
		}

		/// <summary>
		/// Unlike the string and stream overloads, this one also requires a non-empty iv. A missing
		/// source, or an existing destination without overwrite, returns false with no error event.
		/// </summary>
		public bool Encrypting(string sourceFile, string destinationFile, string key, string iv, bool overwrite)
		{
			if(null == sourceFile || null == destinationFile || null == key || null == iv 
				|| 0 == sourceFile.Length || 0 == destinationFile.Length || 0 == key.Length || 0 == iv.Length) 
				return false;

			if((null == this.EncodeMethod))
				return false;

			byte[] Buffer = new byte[3];

			CryptoStream  cs = null;
			FileStream fsIn  = null;
			FileStream fsOut = null;

			try
			{
				if(!File.Exists(sourceFile))
					return false;

				if(File.Exists(destinationFile))
				{
					if(overwrite)
					{
						File.Delete(destinationFile);
					}
					else
					{
						return false;
					}
				}

				fsIn  = new FileStream(sourceFile, FileMode.Open);
				fsOut = new FileStream(destinationFile, FileMode.Create);

				//Verificar que la clave y el vector de inicializacion tengan la longitud valida
				//requerida por la clase
				this.EncodeMethod.Key = this.GetValidKey(key);
				this.EncodeMethod.IV  = this.GetValidIV(iv, this.EncodeMethod.IV.Length);
				cs	= new CryptoStream(fsOut, this.EncodeMethod.CreateEncryptor(), CryptoStreamMode.Write);

				long Longitud	= fsIn.Length;
				int  Count		= 0;
				int  Numero;
				int lastPercent	= 0;
				int iPercent	= 0;
				EventPercentComplete epc;

				while(Count < Longitud)
				{
					Numero = fsIn.Read(Buffer, 0, Buffer.Length);
					cs.Write(Buffer, 0, Numero);
					Count += Numero;

					if(null != this.PercentComplete)
					{
						iPercent = Convert.ToInt32((Convert.ToDecimal(Count) / Convert.ToDecimal(Longitud)) * 100);
						if(iPercent != lastPercent)
						{
							lastPercent = iPercent;
							epc = new EventPercentComplete(this.EventKey, iPercent);
							this.PercentComplete(sourceFile, epc);
						}
					}
				}
			}
			catch(Exception ex)
			{
				if(null != this.ErrorMessage)
				{
					EventError eerr = new EventError(this.EventKey, ex.Message);
					this.ErrorMessage(this.EventKey, eerr);
				}
				return false;			
			}
			finally
			{
				// cs closes first so its final padded block reaches fsOut before fsOut closes.
				if(null != cs)
					cs.Close();

				if(null != fsOut)
					fsOut.Close();

				if(null != fsIn)
					fsIn.Close();
			}

			// Runs after finally has closed both files, so a completion handler can already open
			// destinationFile.
			if((AsyncMethods.None != this.AsyncMethod) && (null != this.ProcessCompleted))
			{
				EventComplete ec = new EventComplete(this.EventKey);
				this.ProcessCompleted(sourceFile, ec);
			}

			return true;
		}

		/// <summary>
		/// Returns null for missing input, a fixed message string when there is no algorithm, and
		/// String.Empty after a reported failure such as invalid Base64 or a padding error.
		/// Otherwise it returns the text decoded with CharacterSet.
		/// </summary>
		public string Decrypting(string source, string key, string iv)
		{
			if ((null == source) || (null == key) || (0 == source.Length) || (0 == key.Length))
				return null;

			if ((null == this.EncodeMethod))
				return "Encode Method is not available.";

			byte[] Buffer = new byte[3];
			byte[] Result;
			byte[] Source;
			
			//Verificar que la clave y el vector de inicializacion tengan la longitud valida
			//requerida por la clase

			CryptoStream  cs	  = null;

			try
			{
				int Count;
				long Longitud;
				int Numero;

				int lastPercent = 0;
				int iPercent = 0;
				EventPercentComplete epc;

				MemoryStream  Origen  = null;
				MemoryStream  Destino = null;

				Source	 = Convert.FromBase64String(source);
				Origen   = new MemoryStream(Source);

				Destino  = new MemoryStream();
				this.EncodeMethod.Key = this.GetValidKey(key);
				this.EncodeMethod.IV  = this.GetValidIV(iv, this.EncodeMethod.IV.Length);
				// Read mode pulls ciphertext from Origen through the decryptor, and Destino
				// collects the plaintext.
				cs       = new CryptoStream(Origen, this.EncodeMethod.CreateDecryptor(), CryptoStreamMode.Read);

				//Empezar a decodificar la cadena
				Longitud = Origen.Length;
				Count = 0;

				// Count tracks plaintext bytes against the ciphertext length, so progress can stop
				// short of 100. A 16-byte ciphertext holding 5 bytes reports 19, then 31, then
				// ends on a zero read.
				while(Count < Longitud)
				{
					Numero = cs.Read(Buffer, 0, Buffer.Length);
					if(0 == Numero)
						break;

					Destino.Write(Buffer, 0, Numero);
					Count += Numero;

					if(null != this.PercentComplete)
					{
						iPercent = Convert.ToInt32((Convert.ToDecimal(Count) / Convert.ToDecimal(Longitud)) * 100);
						if(iPercent != lastPercent)
						{
							lastPercent = iPercent;
							epc = new EventPercentComplete(this.EventKey, iPercent);
							this.PercentComplete(this.EventKey, epc);
						}
					}
				}
				cs.Close();

				Result = Destino.ToArray();

				if (this.CharacterSet == CharSet.UniCode)
				{
					return Encoding.Unicode.GetString(Result);
				}
				else
				{
					return Encoding.ASCII.GetString(Result);
				}
			}
			catch(Exception ex)
			{
				// closing it again in finally would repeat the failed final block and throw
				cs = null;
				if(null != this.ErrorMessage)
				{
					EventError eerr = new EventError(this.EventKey, ex.Message);
					this.ErrorMessage(this.EventKey, eerr);
				}
				return String.Empty;
			}
			finally
			{
				if (null != cs)
					cs.Close();
			}
		}

		/// <summary>
		/// Plaintext goes straight to destination, which is never closed here. Closing cs in
		/// finally closes source unless PersistentStream is set.
		/// </summary>
		public bool Decrypting(Stream source, Stream destination, string key, string iv)
		{
			if (null == source || null == destination || null == key || 0 == source.Length || 0 == key.Length) 
				return false;

			if ((null == this.EncodeMethod))
				return false;

			CryptoStream  cs      = null;

			try
			{
				byte[] Buffer = new byte[3];

				this.EncodeMethod.Key = this.GetValidKey(key);
				this.EncodeMethod.IV  = this.GetValidIV(iv, this.EncodeMethod.IV.Length);
				cs      = new CryptoStream(source, this.EncodeMethod.CreateDecryptor(), CryptoStreamMode.Read);

				long Longitud = source.Length;
				int Count = 0;
				int Numero;
				int lastPercent = 0;
				int iPercent = 0;

				EventPercentComplete epc;

				while(Count < Longitud)
				{
					Numero = cs.Read(Buffer, 0, Buffer.Length);
					if(Numero == 0)
						break;

					destination.Write(Buffer, 0, Numero);
					Count += Numero;

					if(null != this.PercentComplete)
					{
						iPercent = Convert.ToInt32((Convert.ToDecimal(Count) / Convert.ToDecimal(Longitud)) * 100);
						if(iPercent != lastPercent)
						{
							lastPercent = iPercent;
							epc = new EventPercentComplete(this.EventKey, iPercent);
							this.PercentComplete(this.EventKey, epc);
						}
					}
				}
			}
			catch(Exception ex)
			{
				// closing it again in finally would repeat the failed final block and throw
				cs = null;
				if(null != this.ErrorMessage)
				{
					EventError eerr = new EventError(this.EventKey, ex.Message);
					this.ErrorMessage(this.EventKey, eerr);
				}
				return false;
			}
			finally
			{
				if(null != cs && !this.PersistentStream)
					cs.Close();
			}

			if((AsyncMethods.None != this.AsyncMethod) && (null != this.ProcessCompleted))
			{
				EventComplete ec = new EventComplete(this.EventKey);
				this.ProcessCompleted(this.EventKey, ec);
			}

			return true;
		}

		/// <summary>
		/// Keeps the file Encrypting overload's checks and early false returns, reading fsIn
		/// through the decryptor and writing plaintext to fsOut.
		/// </summary>
		public bool Decrypting(string sourceFile, string destinationFile, string key, string iv, bool overwrite)
		{
			if(null == sourceFile || null == destinationFile || null == key || null == iv 
				|| 0 == sourceFile.Length || 0 == destinationFile.Length || 0 == key.Length || 0 == iv.Length) 
				return false;

			if((null == this.EncodeMethod))
				return false;

			byte[] Buffer = new byte[3];

			//Verificar que la clave y el vector de inicializacion tengan la longitud valida
			//requerida por la clase
			CryptoStream  cs = null;
			FileStream fsIn  = null;
			FileStream fsOut = null;

			try
			{
				if(!File.Exists(sourceFile))
					return false;

				if(File.Exists(destinationFile))
				{
					if(overwrite)
					{
						File.Delete(destinationFile);
					}
					else
					{
						return false;
					}
				}

				fsIn  = new FileStream(sourceFile, FileMode.Open);
				fsOut = new FileStream(destinationFile, FileMode.Create);

				this.EncodeMethod.Key = this.GetValidKey(key);
				this.EncodeMethod.IV  = this.GetValidIV(iv, this.EncodeMethod.IV.Length);
				cs       = new CryptoStream(fsIn, this.EncodeMethod.CreateDecryptor(), CryptoStreamMode.Read);

				long Longitud	= fsIn.Length;
				int  Count		= 0;
				int  Numero;
				int lastPercent	= 0;
				int iPercent	= 0;
				EventPercentComplete epc;

				while(Count < Longitud)
				{
					Numero = cs.Read(Buffer, 0, Buffer.Length);
					if(Numero == 0)
						break;

					fsOut.Write(Buffer, 0, Numero);
					Count += Numero;

					if(null != this.PercentComplete)
					{
						iPercent = Convert.ToInt32((Convert.ToDecimal(Count) / Convert.ToDecimal(Longitud)) * 100);
						if(iPercent != lastPercent)
						{
							lastPercent = iPercent;
							epc = new EventPercentComplete(this.EventKey, iPercent);
							this.PercentComplete(sourceFile, epc);
						}
					}
				}
			}
			catch(Exception ex)
			{
				// closing it again in finally would repeat the failed final block and throw
				cs = null;
				if(null != this.ErrorMessage)
				{
					EventError eerr = new EventError(this.EventKey, ex.Message);
					this.ErrorMessage(sourceFile, eerr);
				}
				return false;
			}
			finally
			{
				// Closing cs also closes fsIn, so the later fsIn.Close has nothing left to do.
				if(null != cs)
					cs.Close();

				if(null != fsOut)
					fsOut.Close();

				if(null != fsIn)
					fsIn.Close();
			}

			if((AsyncMethods.None != this.AsyncMethod) && (null != this.ProcessCompleted))
			{
				EventComplete ec = new EventComplete(this.EventKey);
				this.ProcessCompleted(sourceFile, ec);
			}

			return true;
		}
	}
}
