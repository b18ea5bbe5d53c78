/*
 * Names three deflate flavors, storing, fast and slow, numbered 0 to 2.
 */
namespace Ionic.Zlib
{
	internal enum DeflateFlavor
	{
		Store,
		Fast,
		Slow
	}
}
