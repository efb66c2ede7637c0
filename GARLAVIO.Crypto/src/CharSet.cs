/*
 * Chooses how the engine turns string input into bytes and decrypted bytes back into text.
 */
namespace GARLAVIO.Crypto
{
	public enum CharSet
	{
		ASCII = 0,
		UniCode = 1
	}

}
