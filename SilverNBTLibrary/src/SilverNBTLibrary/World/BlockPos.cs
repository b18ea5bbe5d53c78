namespace SilverNBTLibrary.World
{
    /// <summary>
    /// A block position in world coordinates.
    /// </summary>
    public class BlockPos
    {
        public int X { get; }

        public int Y { get; }

        public int Z { get; }

        public BlockPos(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
