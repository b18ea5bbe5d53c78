/*
 * Identifies a chunk, or a region in Dimension's region map, by an integer X/Z pair with value
 * equality so it can key dictionaries; CenterX and CenterZ give the block at the chunk's middle.
 */
using System;

namespace SilverNBTLibrary.World;

public class ChunkCoord : IEquatable<ChunkCoord>, ICloneable
{
    public int X { get; set; }
    public int Z { get; set; }

    public ChunkCoord()
    {
    }

    public ChunkCoord(int x, int z)
    {
        X = x;
        Z = z;
    }

    public override string ToString()
    {
        return "[" + X + "," + Z + "]";
    }

    public override int GetHashCode()
    {
        return X ^ Z;
    }

    /// <summary>
    /// Shifting by 4 multiplies by 16, so chunk 3 centres at block 56 and chunk -1 at block -8.
    /// </summary>
    public int CenterX => (X << 4) + 8;

    public int CenterZ => (Z << 4) + 8;

    public override bool Equals(object obj)
    {
        return obj is ChunkCoord coord && coord.X == X && coord.Z == Z;
    }

    public bool Equals(ChunkCoord other)
    {
        if (other == null)
        {
            return false;
        }

        return other.X == X && other.Z == Z;
    }

    public object Clone()
    {
        return new ChunkCoord(X, Z);
    }
}
