/*
 * Lists the ciphers the engine constructor can build, one per value.
 */
namespace GARLAVIO.Crypto
{
	public enum AlgorithmTypes
	{
		RC2 = 0,
		Rijndael = 1,
		TripleDES = 2,
		BlowFish = 3
	}
}
