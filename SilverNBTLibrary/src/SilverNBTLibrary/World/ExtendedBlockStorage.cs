using SilverNBTLibrary.Data;

namespace SilverNBTLibrary.World
{
    /// <summary>
    /// One 16x16x16 section of blocks. A block ID is split into a low byte in _blockLSBArray and an
    /// optional high nibble in _blockMSBArray, so IDs range from 0 to 4095.
    /// </summary>
    public class ExtendedBlockStorage
    {
        /// <summary>
        /// The Y base of the this ExtendedBlockStorage.
        /// </summary>
        private readonly int _yHeight;

        /// <summary>
        /// Contains the number of blocks in this block storage, used to tell if it is empty.
        /// </summary>
        private int _blockRefCount;

        /// <summary>
        /// Contains the number of blocks in this storage's parent chunk that require random ticking.
        /// </summary>
        private int _tickRefCount;

        /// <summary>
        /// Stores the least significant bits for a block. The total bit width is the concatenation
        /// of those specified in this array with those in the _blockMSBArray.
        /// </summary>
        private byte[] _blockLSBArray;

        /// <summary>
        /// Stores the most significant bits for a block. The total bit width is the concatenation
        /// of those specified in this array with those in the _blockLSBArray.
        /// </summary>
        private NibbleArray _blockMSBArray;

        /// <summary>
        /// Stores the metadata associated with blocks in this ExtendedBlockStorage.
        /// </summary>
        private NibbleArray _blockMetadataArray;

        /// <summary>
        /// Stores a map for block lighting, specifically as relates to other blocks' effect on a given block.
        /// </summary>
        private NibbleArray _blocklightArray;

        /// <summary>
        /// Stores a map for skylight. The data for skylight describes the amount of light that can fall on a given
        /// block from the sky. This is initialized only when the storage is created with sky light.
        /// </summary>
        private NibbleArray _skylightArray;

        public int HeightLocation
        {
            get { return _yHeight; }
        }

        public NibbleArray BlockMSBArray
        {
            get { return _blockMSBArray; }
            set { _blockMSBArray = value; }
        }

        public NibbleArray SkylightArray
        {
            get { return _skylightArray; }
            set { _skylightArray = value; }
        }

        public NibbleArray BlocklightArray
        {
            get { return _blocklightArray; }
            set { _blocklightArray = value; }
        }

        public NibbleArray BlockMetadataArray
        {
            get { return _blockMetadataArray; }
            set { _blockMetadataArray = value; }
        }

        public byte[] BlockLSBArray
        {
            get { return _blockLSBArray; }
            set { _blockLSBArray = value; }
        }

        /// <summary>
        /// The LSB array holds 4096 bytes, one per block (16*16*16). The MSB array stays null until
        /// an ID above 255 is stored. Without makeSkyLight, _skylightArray stays null, so the
        /// skylight accessors need a storage built with sky light.
        /// </summary>
        public ExtendedBlockStorage(int heightBase, bool makeSkyLight)
        {
            _yHeight = heightBase;
            _blockLSBArray = new byte[4096];
            _blockMetadataArray = new NibbleArray();
            _blocklightArray = new NibbleArray();

            if (makeSkyLight) {
                _skylightArray = new NibbleArray();
            }
        }

        public BlockSet GetBlockSet(int blockX, int blockY, int blockZ)
        {
            int blockID = GetBlockByExtId(blockX, blockY, blockZ);
            int metadata = GetExtBlockMetadata(blockX, blockY, blockZ);

            return new BlockSet(blockID, metadata);
        }

        /// <summary>
        /// Returns the block for a given x/y/z location in this block storage. To support modded block ids the full
        /// extent of the internal storage is used.
        /// </summary>
        public int GetBlockByExtId(int blockX, int blockY, int blockZ)
        {
            // Index layout is (y << 8) | (z << 4) | x, with each coordinate in 0..15. For example,
            // x=3, y=2, z=5 gives 512 + 80 + 3 = 595. Coordinates are not range-checked here.
            int blockID = _blockLSBArray[(blockY << 8) | (blockZ << 4) | blockX] & 255;

            if (_blockMSBArray != null) {
                // The high nibble sits above the low byte. For example, an LSB of 44 with an MSB
                // of 1 gives 44 | 256 = 300.
                blockID |= _blockMSBArray[blockX, blockY, blockZ] << 8;
            }

            return blockID;
        }

        /// <summary>
        /// Returns the metadata for a given x/y/z coordinate in this block storage.
        /// </summary>
        public int GetExtBlockMetadata(int blockX, int blockY, int blockZ)
        {
            return _blockMetadataArray[blockX, blockY, blockZ];
        }

        /// <summary>
        /// Sets a block's id for a given x/y/z location in this block storage. To
        /// support modded block ids the full extent of the internal storage is used.
        /// </summary>
        public void SetBlockByExtId(int blockX, int blockY, int blockZ, int blockId)
        {
            int oldBlockId = _blockLSBArray[(blockY << 8) | (blockZ << 4) | blockX] & 255;

            if (_blockMSBArray != null) {
                oldBlockId |= _blockMSBArray[blockX, blockY, blockZ] << 8;
            }

            // _blockRefCount counts non-zero blocks, so the old ID is uncounted before the new one
            // is counted. Writing the same non-zero ID twice leaves the count unchanged.
            if (oldBlockId != 0) {
                _blockRefCount--;
            }

            if (blockId != 0) {
                _blockRefCount++;
            }

            var blockIdWithoutMSB = blockId;
            _blockLSBArray[(blockY << 8) | (blockZ << 4) | blockX] = (byte)(blockIdWithoutMSB & 255);

            // The MSB array is created only when first needed. 3840 is 0xF00, so only bits 8-11
            // are kept. For example, 300 stores LSB 44 and MSB 1. Bits above 4095 are dropped.
            if (blockIdWithoutMSB > 255) {
                if (_blockMSBArray == null) {
                    _blockMSBArray = new NibbleArray(_blockLSBArray.Length);
                }
                _blockMSBArray[blockX, blockY, blockZ] = (blockIdWithoutMSB & 3840) >> 8;
            }
            else if (_blockMSBArray != null) {
                _blockMSBArray[blockX, blockY, blockZ] = 0;
            }
        }

        /// <summary>
        /// Sets the metadata value of this block storage at a given x/y/z location.
        /// </summary>
        public void SetExtBlockMetadata(int blockX, int blockY, int blockZ, int metadata)
        {
            _blockMetadataArray[blockX, blockY, blockZ] = metadata;
        }

        /// <summary>
        /// Returns whether or not this block storage array is entirely empty (meaning all entries are 0)
        /// </summary>
        public bool IsEmpty()
        {
            // Valid only while the count is kept by SetBlockByExtId. After assigning BlockLSBArray
            // or BlockMSBArray directly, call RemoveInvalidBlocks first.
            return _blockRefCount == 0;
        }

        /// <summary>
        /// Returns whether or not this block storage's tickRefCount is greater than 0, meaning one or more blocks
        /// in the storage need to be updated randomly.
        /// </summary>
        public bool GetNeedsRandomTick()
        {
            // _tickRefCount is only ever set to zero in this class.
            return _tickRefCount > 0;
        }

        /// <summary>
        /// Sets the skylight value for the specified coordinates.
        /// </summary>
        public void SetExtSkylightValue(int x, int y, int z, int value)
        {
            _skylightArray[x, y,z] = value;
        }

        /// <summary>
        /// Gets the sky light value for the specified coordinates.
        /// </summary>
        public int GetExtSkylightValue(int x, int y, int z)
        {
            return _skylightArray[x, y, z];
        }

        /// <summary>
        /// Sets the block light value for the specified coordinates.
        /// </summary>
        public void SetExtBlocklightValue(int x, int y, int z, int value)
        {
            _blocklightArray[x, y, z] = value;
        }

        /// <summary>
        /// Gets the block light value of the specified coordinates.
        /// </summary>
        public int GetExtBlocklightValue(int x, int y, int z)
        {
            return _blocklightArray[x, y, z];
        }

        /// <summary>
        /// Once cleared, every ID reads back as its low byte alone.
        /// </summary>
        public void ClearMSBArray()
        {
            _blockMSBArray = null;
        }

        /// <summary>
        /// Creates a new, empty MSB array for this block storage and returns it.
        /// </summary>
        public NibbleArray CreateBlockMSBArray()
        {
            // This replaces any existing MSB array, so every high nibble reads 0 afterwards.
            _blockMSBArray = new NibbleArray(_blockLSBArray.Length);
            return _blockMSBArray;
        }

        /// <summary>
        /// Recomputes the refcounts for segments of blocks, eg blocks requiring ticks, non-air blocks
        /// </summary>
        public void RemoveInvalidBlocks()
        {
            // Call this after loading or assigning the arrays directly. Only non-zero blocks are
            // recounted; the tick count is left at zero.
            _blockRefCount = 0;
            _tickRefCount = 0;

            for (int x = 0; x < 16; x++) {
                for (int z = 0; z < 16; z++) {
                    for (int y = 0; y < 16; y++) {
                        int id = GetBlockByExtId(x, y, z);

                        if (id != 0) {
                            _blockRefCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hash and equality use only the Y base, so two storages at the same height are equal
        /// whatever blocks they hold.
        /// </summary>
        public override int GetHashCode()
        {
            return _yHeight;
        }

        public override bool Equals(object obj)
        {
            var s = obj as ExtendedBlockStorage;

            return s != null && s._yHeight == _yHeight;
        }
    }
}
