/*
 * Pairs a block ID with a metadata value, where -1 means any metadata, so two sets match by ID
 * alone when either side leaves metadata open. Constructors take either a raw integer or a Blocks
 * value, and both are stored as integers.
 */
using System;

namespace SilverNBTLibrary.Data
{
    public class BlockSet
    {
        public static readonly BlockSet Air = new BlockSet(Blocks.Air);

        private int _blockId, _metadata;

        public int BlockID { get { return _blockId; } }
        public int Metadata { get { return _metadata; } }

        public BlockSet(int blockId, int metadata)
        {
            _blockId = blockId;
            _metadata = metadata;
        }

        public BlockSet(int blockId)
        {
            _blockId = blockId;
            // Omitting metadata stores -1, the wildcard that Equals treats as matching any
            // metadata.
            _metadata = -1;
        }

        public BlockSet(Blocks blockId, int metadata)
        {
            _blockId = (int)blockId;
            _metadata = metadata;
        }

        public BlockSet(Blocks blockId)
        {
            _blockId = (int)blockId;
            _metadata = -1;
        }

        public Blocks GetBlock()
        {
            try
            {
                return (Blocks)_blockId;
            }
            catch (Exception) { }

            return Blocks.Air;
        }

        public override int GetHashCode()
        {
            // Only the block ID, since a -1 wildcard Equals every variant of the same block.
            return _blockId;
        }

        public override bool Equals(object obj)
        {
            BlockSet b = obj as BlockSet;
            if (b == null)
                return false;

            // Example: (1:-1) equals (1:3) and (1:5), but (1:3) does not equal (1:5), and a
            // differing ID never matches.
            return b._blockId == _blockId && (b._metadata == -1 || _metadata == -1 || b._metadata == _metadata);
        }

        public override string ToString()
        {
            return "(" + _blockId + ":" + _metadata + ")";
        }
    }
}
