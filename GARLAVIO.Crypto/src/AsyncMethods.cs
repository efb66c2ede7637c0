/*
 * Selects the operation ExecuteAsync runs; None also stops the stream and file overloads from
 * raising completion.
 */
namespace GARLAVIO.Crypto
{
	internal enum AsyncMethods
	{
		None = 0,
		MemoryDecrypt = 1,
		StreamDecrypt = 2,
		FileDecrypt = 3,
		MemoryEncrypt = 4,
		StreamEncrypt = 5,
		FileEncrypt = 6,
	}
}
