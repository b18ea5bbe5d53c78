/*
 * Holds a block position inside one chunk, with equality and hashing over all three values.
 */
namespace SilverNBTLibrary.World;

public class ChunkPosition
{
    public int ChunkPosX { get; set; }

    public int ChunkPosY { get; set; }

    public int ChunkPosZ { get; set; }

    /// <summary>
    /// Masking with 15 keeps the low four bits, so world X 17 becomes 1 and -1 becomes 15; Y passes
    /// through unchanged.
    /// </summary>
    public static ChunkPosition FromWorldPosition(int dimX, int dimY, int dimZ)
    {
        return new ChunkPosition(dimX & 15, dimY, dimZ & 15);
    }

    public ChunkPosition(int x, int y, int z)
    {
        ChunkPosX = x;
        ChunkPosY = y;
        ChunkPosZ = z;
    }

    public override bool Equals(object obj)
    {
        if (!(obj is ChunkPosition position))
        {
            return false;
        }

        return position.ChunkPosX == ChunkPosX && position.ChunkPosY == ChunkPosY && position.ChunkPosZ == ChunkPosZ;
    }

    public override int GetHashCode()
    {
        return ChunkPosX ^ ChunkPosY ^ ChunkPosZ.GetHashCode();
    }
}
