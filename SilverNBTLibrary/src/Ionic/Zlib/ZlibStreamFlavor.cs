/*
 * Tags three stream formats, ZLIB, DEFLATE and GZIP, each with a fixed explicit number.
 */
namespace Ionic.Zlib
{
	internal enum ZlibStreamFlavor { ZLIB = 1950, DEFLATE = 1951, GZIP = 1952 }
}
