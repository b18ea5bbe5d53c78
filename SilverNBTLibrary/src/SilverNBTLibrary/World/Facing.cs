namespace SilverNBTLibrary.World
{
    /// <summary>
    /// The offsets of the six neighbours of a block, in the order down, up, north, south, west, east.
    /// </summary>
    internal static class Facing
    {
        public static readonly int[] OffsetsXForSide = { 0, 0, 0, 0, -1, 1 };

        public static readonly int[] OffsetsYForSide = { -1, 1, 0, 0, 0, 0 };

        public static readonly int[] OffsetsZForSide = { 0, 0, -1, 1, 0, 0 };
    }
}
