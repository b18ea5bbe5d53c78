/*
 * Lists five flush kinds, None through Finish, implicitly numbered 0 to 4.
 */
namespace Ionic.Zlib
{
    public enum FlushType
    {
        None,
        Partial,
        Sync,
        Full,
        Finish
    }
}
