/*
 * Picks which way a zlib stream runs: compressing or decompressing.
 */
namespace Ionic.Zlib
{
	public enum CompressionMode { Compress, Decompress }

}
