using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SilverNBTLibrary.Data;

namespace SilverNBTLibrary.World {
  /// <summary>
  /// One 16x16x256 column of the world, held as up to 16 vertical sections of 16 blocks each.
  /// Per-column arrays such as the height map and biomes hold 256 entries, indexed as z &lt;&lt; 4
  /// | x, so z = 2, x = 3 gives 35.
  /// </summary>
  public class Chunk {
    [Obsolete]
    private bool _skyFlag;
    [Obsolete]
    public bool SkyFlag { get { return _skyFlag; } }
    /// <summary>
    ///     Data version of this chunk. Added in MC 1.9
    /// </summary>
    public int DataVersion { get { return _dataVersion; } }
    /// <summary>
    ///     Determines whether this chunk has been modified. If so, the chunk may not be saved properly
    /// </summary>
    public bool IsModified {
      get { return _isModified; }
      set { _isModified = value; }
    }
    /// <summary>
    ///     Gets an array containing the height of each column in this chunk (256 units tall)
    /// </summary>
    public int[] HeightMap {
      get { return _heightMap; }
      set { _heightMap = value; }
    }

    Dimension dimWorld;
    private readonly long _lastUpdate;
    private int _dataVersion;
    private bool _isModified;
    private readonly int _chunkX;
    private readonly int _chunkZ;
    private ExtendedBlockStorage[] storageArrays;
    private byte[] blockBiomeArray;
    [Obsolete]
    private int[] precipitationHeightMap;
    private bool[] updateSkylightColumns;
    private int _heightMapMinimum;
    private int[] _heightMap;
    private int queuedLightChecks;
    private List<Entity>[] entityLists;
    public Dictionary<ChunkPosition, TileEntity> ChunkTileEntityMap { get; set; }

    public List<Entity>[] EntityList {
      get { return entityLists; }
    }

    public bool IsTerrainPopulated { get; set; }
    public bool IsLightPopulated { get; set; }
    public long InhabitedTime { get; set; }
    public bool HasEntities { get; set; }
    /// <summary>
    ///     An array of chunk storages inside this Chunk, typically 16
    /// </summary>
    public ExtendedBlockStorage[] StorageArrays {
      get { return storageArrays; }
      set { storageArrays = value; }
    }
    /// <summary>
    ///     An array containing the biome id of each row/column inside this chunk, typically 16x16 = 256
    /// </summary>
    public byte[] BiomeArray {
      get { return blockBiomeArray; }
      set { blockBiomeArray = value; }
    }

    /// <summary>
    ///     Gets or sets the owner dimension of the chunk, which is an instance of Dimension
    /// </summary>
    public Dimension OwnerDimension {
      get { return dimWorld; }
      set { dimWorld = value; }
    }
    /// <summary>
    ///     0-indexed chunk x coordinate
    /// </summary>
    [Obsolete]
    public int ChunkCodeX {
      get { return _chunkX; }
    }

    /// <summary>
    ///     0-indexed chunk z coordinate
    /// </summary>
    [Obsolete]
    public int ChunkCodeZ {
      get { return _chunkZ; }
    }
    /// <summary>
    ///     Height of the chunk, always 256.
    /// </summary>
    public int Height { get { return 256; } }
    /// <summary>
    ///     Width of the chunk, always 16.
    /// </summary>
    public int Width { get { return 16; } }
    /// <summary>
    ///     Length of this chunk, always 16.
    /// </summary>
    public int Length { get { return 16; } }
    /// <summary>
    ///     Returns the ChunkCoord instance of this chunk, which represents the pair (ChunkX, ChunkZ).
    /// </summary>
    public ChunkCoord ChunkCoord { get { return new ChunkCoord(_chunkX, _chunkZ); } }
    /// <summary>
    /// Converts chunk coordinates to block coordinates by multiplying by 16. Chunk (2, -1) starts
    /// at block (32, 0, -16).
    /// </summary>
    public BlockPos MinBlock { get { return new BlockPos(_chunkX << 4, 0, _chunkZ << 4); } }
    /// <summary>
    /// This is the last block before the next chunk begins. Chunk (2, -1) ends at block (47, 255,
    /// -1).
    /// </summary>
    public BlockPos MaxBlock { get { return new BlockPos(((_chunkX + 1) << 4) - 1, Height - 1, ((_chunkZ + 1) << 4) - 1); } }

    public int HeightMapMinimum { get { return _heightMapMinimum; } set { _heightMapMinimum = value; } }

    /// <summary>
    /// Old constructor which should not be used by default in favor of Chunk(NBTTagCompound, int, int)
    /// </summary>
    /// <param name="tag">The NBT data to load up this chunk from</param>
    [Obsolete(@"This constructors exists for legacy support with the old ported programs. It should not be used in production environments.")]
    protected Chunk(NBTTagCompound tag) {
      _chunkX = tag.GetCompound("Level").GetInt("xPos");
      _chunkZ = tag.GetCompound("Level").GetInt("zPos");
      storageArrays = new ExtendedBlockStorage[16];
      blockBiomeArray = new byte[256];
      precipitationHeightMap = new int[256];
      updateSkylightColumns = new bool[256];
      ChunkTileEntityMap = new Dictionary<ChunkPosition, TileEntity>();
      queuedLightChecks = 4096;
      entityLists = new List<Entity>[16];
      _heightMap = new int[256];
      _lastUpdate = tag.GetCompound("Level").GetLong("LastUpdate");
    }
    /// <summary>
    /// Constructor specifying an NBT tag and the chunk X and chunk Z coordinates of this chunk
    /// </summary>
    /// <param name="tag">The NBT data to load up this chunk from</param>
    /// <param name="x">Chunk X coordinate</param>
    /// <param name="z">Chunk Z coordinate</param>
    public Chunk(NBTTagCompound tag, int x, int z) {
      _chunkX = x;
      _chunkZ = z;
      storageArrays = new ExtendedBlockStorage[16];
      blockBiomeArray = Enumerable.Repeat((byte)0, 256).ToArray();
      updateSkylightColumns = new bool[256];
      ChunkTileEntityMap = new Dictionary<ChunkPosition, TileEntity>();
      queuedLightChecks = 4096;
      entityLists = new List<Entity>[16];
      _heightMap = new int[256];
      _lastUpdate = tag.GetCompound("Level").GetLong("LastUpdate");
      // Each of the 16 vertical slices gets an empty list up front, so AddEntity can append
      // without a null check.
      for (var i = 0; i < entityLists.Length; i++)
        entityLists[i] = new List<Entity>();
    }
    
    /// <summary>
    /// Determines whether this chunk contains the specified coordinates
    /// </summary>
    /// <param name="xPos">X value of block</param>
    /// <param name="zPos">Z value of block</param>
    /// <returns>Whether given coordinates could reside in this chunk</returns>
    public bool Contains(int xPos, int zPos) {
      // A chunk is 16 blocks wide, so the shift by 4 gives the chunk coordinate of a block.
      var shiftedX = xPos >> 4;
      var shiftedZ = zPos >> 4;
      return _chunkX == shiftedX && _chunkZ == shiftedZ;
    }
    
    /// <summary>
    /// Gets the height of a column
    /// </summary>
    /// <param name="x">X offset within chunk</param>
    /// <param name="z">Z offset within chunk</param>
    /// <returns>The height, between 0 and 255 inclusive</returns>
    public virtual int GetHeightValue(int x, int z) { return _heightMap[z << 4 | x]; }
    /// <summary>
    /// Gets the highest non-empty extended block storage in this chunk
    /// </summary>
    /// <returns>The topmost filled segment in this chunk</returns>
    public virtual int GetTopFilledSegment() {
      // Scans from the top down, so the first non-null section found is the highest one. An empty
      // chunk returns 0.
      for (var i = storageArrays.Length - 1; i >= 0; --i) if (storageArrays[i] != null) return storageArrays[i].HeightLocation;
      return 0;
    }

    /// <summary>
    /// Gets the block ID at position (blockX, blockY, blockZ) within this chunk
    /// </summary>
    /// <param name="blockX">X offset within chunk</param>
    /// <param name="blockY">Y offset within chunk (0-255)</param>
    /// <param name="blockZ">Z offset within chunk</param>
    /// <returns>The ID of the block at the specified location, or 0 AKA Air</returns>
    public int GetBlockId(int blockX, int blockY, int blockZ) {
      // A negative y, or one at or above 256, falls outside every section and reads as block 0.
      // The x and z values are masked to 0-15, so out-of-range offsets wrap around rather than
      // throw.
      if (blockY >= 0 && blockY >> 4 < storageArrays.Length) {
        var est = storageArrays[blockY >> 4];
        if (est != null)
          return est.GetBlockByExtId(blockX & 15, blockY & 15, blockZ & 15);
      }
      return 0;
    }
    /// <summary>
    /// Sets the block in at the specified location within the chunk
    /// </summary>
    /// <param name="blockX">X offset within chunk</param>
    /// <param name="blockY">Y offset within chunk (0-255)</param>
    /// <param name="blockZ">Z offset within chunk</param>
    /// <param name="blockId">The block's ID to place here</param>
    /// <param name="metadata">The block's metadata to place here</param>
    /// <returns>True if the set was valid, false otherwise</returns>
    public virtual bool SetBlockId(int blockX, int blockY, int blockZ, int blockId, int metadata) {
      // The column's height-map value, compared against blockY below to decide how lighting is
      // refreshed.
      int oldHeight = _heightMap[blockZ << 4 | blockX];
      int oldBlock = GetBlockId(blockX, blockY, blockZ);
      int oldBlockMeta = GetBlockMetadata(blockX, blockY, blockZ);
      // Writing the same id and metadata is a no-op and returns false. Nothing is marked modified
      // in that case.
      if (oldBlock == blockId && oldBlockMeta == metadata) {
        return false;
      }
      var roundDiv16Y = blockY >> 4;
      // This index is not range-checked, unlike the one in GetBlockId. A y outside 0-255 throws
      // here.
      var est = storageArrays[roundDiv16Y];
      bool justCreated = false;
      if (est == null) {
        // Placing air into a section that does not exist changes nothing, so no empty section is
        // allocated.
        if (blockId == 0) {
          return false;
        }
        // The new section stores skylight only when the dimension's SkyFlag is false. This is the
        // same rule LoadFromNBT uses.
        est = storageArrays[roundDiv16Y] = new ExtendedBlockStorage(roundDiv16Y << 4, !OwnerDimension.SkyFlag);
        // A new section at or above the old height can change the surface, so the whole sky map is
        // rebuilt below instead of updating a single column.
        justCreated = blockY >= oldHeight;
      }
      est.SetBlockByExtId(blockX, blockY & 15, blockZ, blockId);
      est.SetExtBlockMetadata(blockX, blockY & 15, blockZ, metadata);
      // The storage may reject the id. If it reads back differently, the change counts as failed,
      // but the metadata written just before is left as it is.
      if (est.GetBlockByExtId(blockX, blockY & 15, blockZ) != blockId) {
        return false;
      }
      if (justCreated) {
        GenerateSkylightMap();
      } else {
        int oldOpacity = BlockData.GetLightOpacity(new BlockSet(oldBlock, oldBlockMeta));
        int newOpacity = BlockData.GetLightOpacity(new BlockSet(blockId, metadata));
        // An opaque block placed at or above the current height raises the column surface.
        if (newOpacity > 0 && blockY >= oldHeight) {
          RelightBlock(blockX, blockY + 1, blockZ);
        } else if (blockY == oldHeight - 1) {
          RelightBlock(blockX, blockY, blockZ);
        }
        // When opacity changes in an already-lit spot, or opacity drops, the column is queued for
        // the deferred gap recheck.
        if (newOpacity != oldOpacity && (newOpacity < oldOpacity || GetLightValue(LightType.Sky, blockX, blockY, blockZ) > 0
                                     || GetLightValue(LightType.Block, blockX, blockY, blockZ) > 0)) {
          PropagateSkylightOcclusion(blockX, blockZ);
        }
      }
      // Looks at the block as it is now, after the write. A block that needs a tile entity gets
      // one created, and any other block loses a stale one.
      if (BlockData.HasTileEntity(GetBlockSet(blockX, blockY, blockZ))) {
        GetTileEntity(blockX, blockY, blockZ);
      } else {
        RemoveTileEntity(blockX, blockY, blockZ);
      }
      _isModified = true;
      return true;
    }
    /// <summary>
    /// Sets the TileEntity at the specified location to the provided instance
    /// </summary>
    /// <param name="tileX">X offset within chunk</param>
    /// <param name="tileY">Y offset within chunk</param>
    /// <param name="tileZ">Z offset within chunk</param>
    /// <param name="tileEntity">TileEntity instance to set</param>
    public void SetTileEntity(int tileX, int tileY, int tileZ, TileEntity tileEntity) {
      var chunkPosition = new ChunkPosition(tileX, tileY, tileZ);
      // Stores world coordinates on the entity, while the map key stays chunk-relative. Chunk 2,
      // offset 5 gives world x 37.
      tileEntity.XCoord = _chunkX * 16 + tileX;
      tileEntity.YCoord = tileY;
      tileEntity.ZCoord = _chunkZ * 16 + tileZ;
      // Missing x, y, z and id tags are added first so the casts below always find a tag. The
      // casts assume any existing x, y and z tags are int tags.
      if (!tileEntity.NBTData.ContainsKey("x"))
        tileEntity.NBTData.Add("x", tileEntity.XCoord);
      if (!tileEntity.NBTData.ContainsKey("y"))
        tileEntity.NBTData.Add("y", tileEntity.YCoord);
      if (!tileEntity.NBTData.ContainsKey("z"))
        tileEntity.NBTData.Add("z", tileEntity.ZCoord);
      if (!tileEntity.NBTData.ContainsKey("id"))
        tileEntity.NBTData.Add("id", tileEntity.Id);
      ((NBTTagInt)tileEntity.NBTData.GetTag("x")).Value = tileEntity.XCoord;
      ((NBTTagInt)tileEntity.NBTData.GetTag("y")).Value = tileEntity.YCoord;
      ((NBTTagInt)tileEntity.NBTData.GetTag("z")).Value = tileEntity.ZCoord;
      int chunkBlockMetadata = GetBlockMetadata(tileX, tileY, tileZ);
      // The entity is stored only if the block at that spot currently needs one. Otherwise the
      // call still rewrites the entity's coordinates but leaves the map unchanged.
      if (BlockData.HasTileEntity(GetBlockSet(tileX, tileY, tileZ))) {
        if (!ChunkTileEntityMap.ContainsKey(chunkPosition)) {
          ChunkTileEntityMap.Add(chunkPosition, tileEntity);
        } else ChunkTileEntityMap[chunkPosition] = tileEntity;
      }
    }
    /// <summary>
    /// Gets the TileEntity at the specified location
    /// </summary>
    /// <param name="tileX">X offset within chunk</param>
    /// <param name="tileY">Y offset within chunk</param>
    /// <param name="tileZ">Z offset within chunk</param>
    /// <returns>The TileEntity instance at the specified location, if it exists</returns>
    public virtual TileEntity GetTileEntity(int tileX, int tileY, int tileZ) {
      var pos = new ChunkPosition(tileX, tileY, tileZ);
      TileEntity te = null;
      // Only blocks that need a tile entity get one created on demand. Anything else returns null.
      if (ChunkTileEntityMap.ContainsKey(pos)) te = ChunkTileEntityMap[pos];
      if (te == null) {
        if (!BlockData.HasTileEntity(GetBlockSet(tileX, tileY, tileZ))) return null;
        te = new TileEntity();
        // The new entity is registered through the owner dimension using world coordinates, not
        // added to this map directly.
        dimWorld.SetTileEntity(_chunkX * 16 + tileX, tileY, _chunkZ * 16 + tileZ, te);
      }
      return te;
    }
    /// <summary>
    /// Removes the TileEntity at the specified location, if one is present
    /// </summary>
    /// <param name="tileX">X offset within chunk</param>
    /// <param name="tileY">Y offset within chunk</param>
    /// <param name="tileZ">Z offset within chunk</param>
    public virtual void RemoveTileEntity(int tileX, int tileY, int tileZ) {
      var cp = new ChunkPosition(tileX, tileY, tileZ);
      if (ChunkTileEntityMap.ContainsKey(cp)) ChunkTileEntityMap.Remove(cp);
    }
    /// <summary>
    /// Adds an Entity to the entity list, placing it in the proper EntityLists
    /// </summary>
    /// <param name="e">The Entity to add</param>
    public virtual void AddEntity(Entity e) {
      HasEntities = true;
      // These chunk coordinates are computed but not used. The entity is always added to this
      // chunk regardless of its x and z.
      var entityChunkX = MathHelper.FloorDouble(e.PosX / 16.0D);
      var entityChunkZ = MathHelper.FloorDouble(e.PosZ / 16.0D);
      var sectionIndex = MathHelper.FloorDouble(e.PosY / 16.0D);
      // Y is clamped into the 16 slices, so entities below 0 or above 255 land in the bottom or
      // top slice. For example, PosY 40.5 goes to slice 2.
      if (sectionIndex < 0) sectionIndex = 0;
      if (sectionIndex >= entityLists.Length) sectionIndex = entityLists.Length - 1;
      entityLists[sectionIndex].Add(e);
      _isModified = true;
    }

    /// <summary>
    /// Adds a TileEntity to the TileEntity list, placing it in the proper ChunkTileEntityMap
    /// </summary>
    /// <param name="tileEntity">TileEntity instance to add to the ChunkTileEntityMap</param>
    public virtual void AddTileEntity(TileEntity tileEntity) {
      // Converts the entity's world coordinates back into offsets within the chunk.
      var tileX = tileEntity.XCoord - _chunkX * 16;
      var tileY = tileEntity.YCoord;
      var tileZ = tileEntity.ZCoord - _chunkZ * 16;
      PutChunkPositionAndTileEntity(tileX, tileY, tileZ, tileEntity);
      _isModified = true;
    }

    /// <summary>
    /// Gets the metadata associated with the block at the specified location within this chunk
    /// </summary>
    /// <param name="blockX">X offset within chunk</param>
    /// <param name="blockY">Y offset within chunk</param>
    /// <param name="blockZ">Z offset within chunk</param>
    /// <returns>The metadata of the block, or 0 if none was found</returns>
    public virtual int GetBlockMetadata(int blockX, int blockY, int blockZ) {
      if (blockY >= 0 && blockY >> 4 < storageArrays.Length) {
        ExtendedBlockStorage etBlockStorage = storageArrays[blockY >> 4];
        if (etBlockStorage == null) {
          return 0;
        }
        return etBlockStorage.GetExtBlockMetadata(blockX, blockY & 15, blockZ);
      }
      return 0;
    }

    /// <summary>
    /// Sets the block metadata associated with the block at the specified location within this chunk
    /// </summary>
    /// <param name="blockX">X offset within chunk</param>
    /// <param name="blockY">Y offset within chunk</param>
    /// <param name="blockZ">Z offset within chunk</param>
    /// <param name="metadata">Value to set the metadata to</param>
    /// <returns>Always false</returns>
    public virtual bool SetBlockMetadata(int blockX, int blockY, int blockZ, int metadata) {
      // Like SetBlockId, this index is not range-checked. A y outside 0-255 throws here.
      ExtendedBlockStorage etBlockStorage = storageArrays[blockY >> 4];
      // Metadata cannot be set in a section that does not exist, so the call does nothing there.
      // It returns false whether or not anything changed.
      if (etBlockStorage != null) {
        int chunkMetadata = etBlockStorage.GetExtBlockMetadata(blockX, blockY & 15, blockZ);
        if (chunkMetadata != metadata) {
          etBlockStorage.SetExtBlockMetadata(blockX, blockY & 15, blockZ, metadata);
          // Setting the metadata can turn the block into one that needs a tile entity, so one is
          // created on demand.
          if (BlockData.HasTileEntity(etBlockStorage.GetBlockSet(blockX, blockY & 15, blockZ))) {
            GetTileEntity(blockX, blockY, blockZ);
          }
          _isModified = true;
        }
      }
      return false;
    }

    /// <summary>
    /// Gets the blockset (ID and metadata pair) for the block at the specified location
    /// </summary>
    /// <param name="blockX">X offset within chunk</param>
    /// <param name="blockY">Y offset within chunk</param>
    /// <param name="blockZ">Z offset within chunk</param>
    /// <returns>A BlockSet instance representing the blockset of this block</returns>
    public virtual BlockSet GetBlockSet(int blockX, int blockY, int blockZ) {
      int blockId = GetBlockId(blockX, blockY, blockZ);
      int blockMeta = GetBlockMetadata(blockX, blockY, blockZ);
      return new BlockSet(blockId, blockMeta);
    }

    /// <summary>
    /// Gets the level of opacity for the specified location within this chunk
    /// </summary>
    /// <param name="blockX">X offset within chunk</param>
    /// <param name="blockY">Y offset within chunk</param>
    /// <param name="blockZ">Z offset within chunk</param>
    /// <returns>Light opacity of the block at the location</returns>
    public virtual int GetOpacityLevel(int blockX, int blockY, int blockZ) {
      return BlockData.GetLightOpacity(GetBlockSet(blockX, blockY, blockZ));
    }
    /// <summary>
    /// Called when one block is coming down in a column, affecting lighting. this will mark the column for a belated lighting
    /// check
    /// </summary>
    /// <param name="blockX">X offset within chunk</param>
    /// <param name="blockZ">Z offset within chunk</param>
    private void PropagateSkylightOcclusion(int blockX, int blockZ) {
      // Column flags use x + z * 16, which is the same slot as the z << 4 | x used elsewhere.
      updateSkylightColumns[blockX + blockZ * 16] = true;
      isGapLightingUpdated = true;
    }
    /// <summary>
    /// Places a tile entity at its proper location based on the unique pairing of positions.
    /// Doubles in that the world x y z coordinates that is aimed at this function is first transformed to the chunk position
    /// </summary>
    /// <param name="tileX">X offset within chunk</param>
    /// <param name="tileY">Y offset within chunk</param>
    /// <param name="tileZ">Z offset within chunk</param>
    /// <param name="tileEntity">TileEntity instance to place</param>
    public virtual void PutChunkPositionAndTileEntity(int tileX, int tileY, int tileZ, TileEntity tileEntity) {
      tileEntity.XCoord = tileX + _chunkX * 16;
      tileEntity.YCoord = tileY;
      tileEntity.ZCoord = tileZ + _chunkZ * 16;
      var chunkPosition = new ChunkPosition(tileX, tileY, tileZ);
      if (BlockData.HasTileEntity(GetBlockSet(tileX, tileY, tileZ))) {
        // If the block needs a tile entity, an existing entry wins and the new one is dropped. If
        // the block does not need one, the new entry replaces any existing one.
        if (ChunkTileEntityMap.ContainsKey(chunkPosition)) return;
        ChunkTileEntityMap.Add(chunkPosition, tileEntity);
      } else ChunkTileEntityMap[chunkPosition] = tileEntity;
    }

    /// <summary>
    /// Loads up a chunk from NBT data into a Chunk instance
    /// </summary>
    /// <param name="ctag">The NBT data to load up from</param>
    /// <param name="dim">Dimension owner instance. Used determine the existance of SkyLight channel</param>
    /// <param name="skyFlag">Unused</param>
    /// <returns>A new instance of Chunk that represents the data given</returns>
    public static Chunk LoadFromNBT(NBTTagCompound ctag, Dimension dim, bool skyFlag = false) {
      // A tag without a Level compound gives null rather than an empty chunk.
      if (!ctag.ContainsKey("Level")) return null;
      var tag = ctag.GetCompound("Level");
      var x = tag.GetInt("xPos");
      var z = tag.GetInt("zPos");
      var ck = new Chunk(ctag, x, z);
      var heightMap = tag.GetIntArray("HeightMap");
      // The stored height map and biomes are used only when their length matches, exactly 256.
      // Otherwise the zeroed defaults are kept.
      if (heightMap != null && heightMap.Length == ck._heightMap.Length)
        ck._heightMap = heightMap;
      ck.IsTerrainPopulated = tag.GetBool("TerrainPopulated");
      ck.IsLightPopulated = tag.GetBool("LightPopulated");
      ck.InhabitedTime = tag.GetLong("InhabitedTime");
      if (tag.ContainsKey("TileTicks", NBTTagType.TAG_List))
        ck._tileTicks = (NBTTagList)tag.GetTag("TileTicks");
      // The cast assumes Sections is present. If it is missing, list is null and the loop below
      // throws.
      var list = (NBTTagList)tag.GetTag("Sections");
      byte sectionCount = 16;
      var aest = new ExtendedBlockStorage[sectionCount];
      // Skylight arrays are read and kept only when the dimension's SkyFlag is false. The same
      // flag decides whether SkyLight is written back on save.
      var hasSkylight = !dim.SkyFlag;

      ck._skyFlag = dim.SkyFlag;
      if (ctag.ContainsKey("DataVersion")) ck._dataVersion = ctag.GetInt("DataVersion");

      for (var k = 0; k < list.Count; ++k) {
        var sectionTag = (NBTTagCompound)list[k];
        byte sectionY = sectionTag.GetByte("Y");
        // A section Y of 16 or more has no slot and is skipped. Since the byte is unsigned, there
        // is no negative case to handle.
        if (sectionY >= sectionCount) continue;
        var slice = new ExtendedBlockStorage(sectionY << 4, hasSkylight);
        slice.BlockLSBArray = sectionTag.GetByteArray("Blocks");

        if (sectionTag.ContainsKey("Add", NBTTagType.TAG_Byte_Array))
          slice.BlockMSBArray = new NibbleArray(sectionTag.GetByteArray("Add"), 4);

        slice.BlockMetadataArray = new NibbleArray(sectionTag.GetByteArray("Data"), 4);
        slice.BlocklightArray = new NibbleArray(sectionTag.GetByteArray("BlockLight"), 4);

        if (hasSkylight) slice.SkylightArray = new NibbleArray(sectionTag.GetByteArray("SkyLight"), 4);

        // Invalid blocks are cleaned up before the section is installed, so later reads see only
        // the cleaned data.
        slice.RemoveInvalidBlocks();
        aest[sectionY] = slice;
      }

      ck.StorageArrays = aest;

      if (tag.ContainsKey("Biomes", NBTTagType.TAG_Byte_Array)) {
        var biomes = tag.GetByteArray("Biomes");
        if (biomes != null && biomes.Length == ck.BiomeArray.Length)
          ck.BiomeArray = biomes;
      }

      // The owner is set before entities load because AddTileEntity looks up block data. Methods
      // that touch lighting or tile entities need this set.
      ck.OwnerDimension = dim;
      ChunkLoadEntities(tag, ck);
      return ck;
    }
    /// <summary>
    /// Handles the loading of entities into a chunk from an NBT tag
    /// </summary>
    /// <param name="tag">NBT tag to read from</param>
    /// <param name="ck">Chunk to read into</param>
    private static void ChunkLoadEntities(NBTTagCompound tag, Chunk ck) {
      var nbttaglist = (NBTTagList)tag.GetTag("Entities");
      if (nbttaglist != null) {
        for (var i = 0; i < nbttaglist.Count; ++i) {
          var nbtc = (NBTTagCompound)nbttaglist[i];
          var currentEntity = Entity.CreateEntityFromNBT(nbtc);
          ck.HasEntities = true;

          if (currentEntity != null) {
            ck.AddEntity(currentEntity);
            var parentEntity = currentEntity;
            // Each entity's nested Riding compounds are walked as a chain. Every ridden entity is
            // added to the chunk and mounted by the one before it.
            for (var rider = nbtc; rider.ContainsKey("Riding", (int)NBTTagType.TAG_Compound); rider = rider.GetCompound("Riding")) {
              var riddenEntity = Entity.CreateEntityFromNBT(rider.GetCompound("Riding"));
              if (riddenEntity != null) {
                ck.AddEntity(riddenEntity);
                parentEntity.MountEntity(riddenEntity);
              }
              // If a ridden entity fails to load, the parent becomes null. A further Riding level
              // then calls MountEntity on null and throws.
              parentEntity = riddenEntity;
            }
          }
        }
      }
      var tileEntities = (NBTTagList)tag.GetTag("TileEntities");
      if (tileEntities != null)
        for (var i = 0; i < tileEntities.Count; i++) {
          var tileEntityData = (NBTTagCompound)tileEntities[i];
          // The constructor never returns null, so every entry is added.
          var te = new TileEntity(tileEntityData);
          if (te != null) ck.AddTileEntity(te);
        }
    }

    /// <summary>
    /// Gets the level of brightness of blocks in this chunk of the given light type (max 15)
    /// </summary>
    /// <param name="skyType">Type of radiation emitted to get a normalized value from</param>
    /// <param name="blockX">X offset within chunk</param>
    /// <param name="blockY">Y offset within chunk</param>
    /// <param name="blockZ">Z offset within chunk</param>
    /// <returns>Light level at the specified location as a result of light type, from 0 to 15 inclusive</returns>
    [Obsolete("This is exactly a 1:1 Copy of GetLightValue.")]
    public virtual int GetSavedLightValue(LightType skyType, int blockX, int blockY, int blockZ) {
      return GetLightValue(skyType, blockX, blockY, blockZ);
    }
    /// <summary>
    /// Sets the brightness level of a block within this chunk, based on skyLight propagation type. The lowest level is always 0
    /// whereas the highest depends on the type (skylight can be 15, tile light is usually 15 maximum)
    /// </summary>
    /// <param name="skyLight">LightType specifying the type of propogation (SkyLight or BlockLight)</param>
    /// <param name="blockX">X offset within chunk</param>
    /// <param name="blockY">Y offset within chunk</param>
    /// <param name="blockZ">Z offset within chunk</param>
    /// <param name="level">Brightness level to encode into this storage</param>
    public void SetLightValue(LightType skyLight, int blockX, int blockY, int blockZ, int level) {
      ExtendedBlockStorage storage = storageArrays[blockY >> 4];
      if (storage == null) {
        // Writing light into a missing section creates the section and then rebuilds the sky map
        // for the whole chunk.
        storage = storageArrays[blockY >> 4] = new ExtendedBlockStorage(blockY >> 4 << 4, !dimWorld.SkyFlag);
        GenerateSkylightMap();
      }
      _isModified = true;
      if (skyLight == LightType.Sky) {
        // Skylight is kept only when the dimension's SkyFlag is false. Otherwise the write is
        // dropped, but the chunk is still marked modified.
        if (!dimWorld.SkyFlag) {
          storage.SetExtSkylightValue(blockX, blockY & 15, blockZ, level);
        }
      } else if (skyLight == LightType.Block) {
        storage.SetExtBlocklightValue(blockX, blockY & 15, blockZ, level);
      }
    }
    /// <summary>
    /// Gets the brightness value at this location within the chunk, taking into account the type of light as well as the
    /// visibility of the sky at this location.
    /// </summary>
    /// <param name="lightType">LightType instance specifying the lighting type to lookup</param>
    /// <param name="blockX">X offset within chunk</param>
    /// <param name="blockY">Y offset within chunk</param>
    /// <param name="blockZ">Z offset within chunk</param>
    /// <returns>The level of brightness, from 0 to 15, based on input values</returns>
    public int GetLightValue(LightType lightType, int blockX, int blockY, int blockZ) {
      ExtendedBlockStorage storage = storageArrays[blockY >> 4];
      if (storage == null) {
        if (CanSeeTheSky(blockX, blockY, blockZ)) {
          // For a missing section, the enum's numeric value is returned as the level when the spot
          // is at or above the height map, and 0 otherwise.
          return (int) lightType;
        }
        return 0;
      }
      if (lightType == LightType.Sky) {
        return dimWorld.SkyFlag ? 0 : storage.GetExtSkylightValue(blockX, blockY & 15, blockZ);
      }
      if (lightType == LightType.Block) {
        return storage.GetExtBlocklightValue(blockX, blockY & 15, blockZ);
      }
      return (int)lightType;
    }
    /// <summary>
    /// Determines whether the sky is visible from the specified block location within the chunk
    /// </summary>
    /// <param name="x">X offset within chunk</param>
    /// <param name="y">Y offset within chunk</param>
    /// <param name="z">Z offset within chunk</param>
    /// <returns>Whether the location is exposed to the sky, or not.</returns>
    public bool CanSeeTheSky(int x, int y, int z) {
      return y >= _heightMap[z << 4 | x];
    }

    /// <summary>
    /// Calculates the light value that results from subtracting a level (clamping to 0 maximum)
    /// </summary>
    /// <param name="blockX">X offset within chunk</param>
    /// <param name="blockY">Y offset within chunk</param>
    /// <param name="blockZ">Z offset within chunk</param>
    /// <param name="level">Level to subtract from the brightness at this block</param>
    /// <returns>Resultant brightness level</returns>
    public int GetLightSubtracted(int blockX, int blockY, int blockZ, int level) {
      ExtendedBlockStorage storage = storageArrays[blockY >> 4];
      if (storage == null) {
        // For a missing section, the result is full skylight minus the level, or 0 when skylight
        // is absent. For example, a level of 4 gives 11.
        if (dimWorld.SkyFlag || level >= 15) {
          return 0;
        }
        return 15 - level;
      }
      // The result is the larger of skylight minus the level and the block light. For example, sky
      // 15, level 4 and block 7 give 11. Sky 3 and level 4 give -1, which yields the block light.
      int skyLightSubtracted = (dimWorld.SkyFlag ? 0 : storage.GetExtSkylightValue(blockX, blockY & 15, blockZ)) - level;
      int blockLightValue = storage.GetExtBlocklightValue(blockX, blockY & 15, blockZ);
      if (blockLightValue > skyLightSubtracted) {
        return blockLightValue;
      }
      return skyLightSubtracted;
    }

    /// <summary>
    /// Resets relight check index to 0 for this Chunk
    /// </summary>
    public void ResetRelightChecks() {
      queuedLightChecks = 0;
    }
    /// <summary>
    /// Called when this Chunk has been modified through a block change, good for chunks that need to have their skylight updated
    /// </summary>
    /// <param name="tileX">X offset within chunk</param>
    /// <param name="tileY">Y offset within chunk</param>
    /// <param name="tileZ">Z offset within chunk</param>
    private void RelightBlock(int tileX, int tileY, int tileZ) {
      // The old surface height for this column, masked to 0-255.
      int nonTransparentMaxY = _heightMap[tileZ << 4 | tileX] & 255;
      int height = nonTransparentMaxY;
      if (tileY > nonTransparentMaxY) {
        height = tileY;
      }
      // Walks down through transparent blocks to find the new surface. It stops at the first
      // opaque block below or at y 0.
      while (height > 0 && GetOpacityLevel(tileX, height - 1, tileZ) == 0) {
        --height;
      }
      if (height != nonTransparentMaxY) {
        _heightMap[tileZ << 4 | tileX] = height;
        int toUpdateX = _chunkX * 16 + tileX;
        int toUpdateZ = _chunkZ * 16 + tileZ;

        int minimumY;
        ExtendedBlockStorage etbMinimum;
        int maximumY;
        ExtendedBlockStorage etbMaximum;
        if (!dimWorld.SkyFlag) {
          // If the surface dropped, the newly exposed span gets full skylight. If it rose, the
          // newly covered span is darkened to 0.
          if (height < nonTransparentMaxY) {
            for (minimumY = height; minimumY < nonTransparentMaxY; ++minimumY) {
              etbMinimum = storageArrays[minimumY >> 4];
              if (etbMinimum != null) {
                etbMinimum.SetExtSkylightValue(tileX, minimumY & 15, tileZ, 15);
              }
            }
          } else {
            for (maximumY = nonTransparentMaxY; maximumY < height; ++maximumY) {
              etbMaximum = storageArrays[maximumY >> 4];
              if (etbMaximum != null) {
                etbMaximum.SetExtSkylightValue(tileX, maximumY & 15, tileZ, 0);
              }
            }
          }
          int level = 15;
          // Below the surface, skylight fades by each block's opacity, with at least 1 per block,
          // until it reaches 0. Fifteen air blocks take it from 15 down to 0.
          while (height > 0 && level > 0) {
            --height;
            int opac = GetOpacityLevel(tileX, height, tileZ);
            if (opac == 0) {
              opac = 1;
            }
            level -= opac;
            if (level < 0) {
              level = 0;
            }
            ExtendedBlockStorage etbCur = storageArrays[height >> 4];
            if (etbCur != null) {
              etbCur.SetExtSkylightValue(tileX, height & 15, tileZ, level);
            }
          }
        }
        int newH = _heightMap[tileZ << 4 | tileX];
        int minimum = nonTransparentMaxY;
        int maximum = newH;
        if (newH < nonTransparentMaxY) {
          minimum = newH;
          maximum = nonTransparentMaxY;
        }
        // The stored minimum only ever lowers here. A rising column never raises it.
        if (newH < _heightMapMinimum) {
          _heightMapMinimum = newH;
        }
        if (!dimWorld.SkyFlag) {
          // The four neighbor columns and this one are relit over the span between the old and new
          // heights.
          UpdateSkylightNeighborHeight(toUpdateX - 1, toUpdateZ, minimum, maximum);
          UpdateSkylightNeighborHeight(toUpdateX + 1, toUpdateZ, minimum, maximum);
          UpdateSkylightNeighborHeight(toUpdateX, toUpdateZ - 1, minimum, maximum);
          UpdateSkylightNeighborHeight(toUpdateX, toUpdateZ + 1, minimum, maximum);
          UpdateSkylightNeighborHeight(toUpdateX, toUpdateZ, minimum, maximum);
        }
        _isModified = true;
      }
    }
    /// <summary>
    /// Generates a height map in this chunk, including skylight propagation from ExtendedBlockStorages with them
    /// </summary>
    public void GenerateSkylightMap() {
      int tfs = GetTopFilledSegment();
      _heightMapMinimum = int.MaxValue;
      for (int z = 0; z < Length; ++z) {
        for (int x = 0; x < Width; ++x) {
          // Scans from the top of the highest filled section down. The height becomes the y just
          // above the first opaque block. A column with no opaque block keeps its previous value.
          for (int y = tfs + 16; y > 0; --y) {
            if (GetOpacityLevel(x, y - 1, z) != 0) {
              _heightMap[z << 4 | x] = y;
              _heightMapMinimum = Math.Min(_heightMapMinimum, y);
              break;
            }
          }
          if (!dimWorld.SkyFlag) {
            int skyLevel = 15;
            int pos = tfs + 15;
            do {
              int opacity = GetOpacityLevel(x, pos, z);
              // Full skylight passes through air until the first block absorbs some. After that,
              // every block, air included, costs at least 1.
              if (opacity == 0 && skyLevel != 15) {
                opacity = 1;
              }
              skyLevel -= opacity;
              if (skyLevel > 0) {
                ExtendedBlockStorage etbHigh = storageArrays[pos >> 4];
                if (etbHigh != null) {
                  etbHigh.SetExtSkylightValue(x, pos & 15, z, skyLevel);
                }
              }
              --pos;
            } while (pos > 0 && skyLevel > 0);
          }
        }
      }
      _isModified = true;
    }
    /// <summary>
    /// Makes a record of where the surface of a Chunk (above which the sky is visible) is at.
    /// </summary>
    public void GenerateHeightMap() {
      int topFilledSegment = GetTopFilledSegment();
      _heightMapMinimum = int.MaxValue;
      for (int x = 0; x < 16; ++x) {
        for (int z = 0; z < 16; ++z) {
          // Starts one block lower than GenerateSkylightMap, at tfs + 15. A fully transparent
          // column is left unchanged rather than set to 0.
          int maxY = topFilledSegment + 16 - 1;
          while (true) {
            if (maxY <= 0) break;
            GetBlockId(x, maxY - 1, z);
            if (GetOpacityLevel(x, maxY - 1, z) != 0) break;
            --maxY;
          }
          if (maxY <= 0) continue;
          _heightMap[z << 4 | x] = maxY;

          if (maxY < _heightMapMinimum) _heightMapMinimum = maxY;
        }
      }
      _isModified = true;
    }
    /// <summary>
    /// Called by light updates when a block light is changed, to relight its neighbors
    /// </summary>
    [Obsolete(@"The defunct lighting propogation system that is no longer being used. This function is still here, but will be removed in the future")]
    public void EnqueueRelightChecks() {
      for (int chunkLightCheck = 0; chunkLightCheck < 8; ++chunkLightCheck) {
        if (queuedLightChecks >= 4096) return;

        // The counter 0-4095 is split into three 4-bit parts. For example, 300 gives 12, 2 and 1.
        // Once it reaches 4096, the method returns immediately.
        int lcx = queuedLightChecks % 16;
        int lcz = queuedLightChecks / 16 % 16;
        int lcy = queuedLightChecks / 256;
        ++queuedLightChecks;
        int worldX = (_chunkX << 4) + lcz;
        int worldZ = (_chunkZ << 4) + lcy;

        for (int checkedY = 0; checkedY < 16; ++checkedY) {
          int worldY = (lcx << 4) + checkedY;
          if (storageArrays[lcx] == null && ((checkedY == 0) || (checkedY == 15) || (lcz == 0) || (lcz == 15) ||
                                             (lcy == 0) || (lcy == 15)) ||
              storageArrays[lcx] != null && storageArrays[lcx].GetBlockByExtId(lcz, checkedY, lcy) == 0) {
            if (BlockData.GetLightLevel(dimWorld.GetBlockSet(worldX, worldY - 1, worldZ)) > 0)
              dimWorld.LightUpdate(worldX, worldY - 1, worldZ);
            if (BlockData.GetLightLevel(dimWorld.GetBlockSet(worldX, worldY + 1, worldZ)) > 0)
              dimWorld.LightUpdate(worldX, worldY + 1, worldZ);
            if (BlockData.GetLightLevel(dimWorld.GetBlockSet(worldX - 1, worldY, worldZ)) > 0)
              dimWorld.LightUpdate(worldX - 1, worldY, worldZ);
            if (BlockData.GetLightLevel(dimWorld.GetBlockSet(worldX + 1, worldY, worldZ)) > 0)
              dimWorld.LightUpdate(worldX + 1, worldY, worldZ);
            if (BlockData.GetLightLevel(dimWorld.GetBlockSet(worldX, worldY, worldZ - 1)) > 0)
              dimWorld.LightUpdate(worldX, worldY, worldZ - 1);
            if (BlockData.GetLightLevel(dimWorld.GetBlockSet(worldX, worldY, worldZ + 1)) > 0)
              dimWorld.LightUpdate(worldX, worldY, worldZ + 1);
            dimWorld.LightUpdate(worldX, worldY, worldZ);
          }
        }
      }
    }

    /// <summary>
    /// Gets the ChunkCoord object of this chunk, with the location of this chunk
    /// </summary>
    /// <returns>A new instance of ChunkCoord representing the coordinates of this chunk</returns>
    public ChunkCoord GetChunkCoord() {
      return new ChunkCoord(_chunkX, _chunkZ);
    }
    /// <summary>
    /// Gets the hashcode of this chunk's coordinates, based on XOR
    /// </summary>
    /// <returns>An integer representing this chunk, for use in pairings</returns>
    public override int GetHashCode() {
      // Chunks whose x equals their z, and mirrored pairs such as (1, 2) and (2, 1), all share a
      // hash. Equality still compares both coordinates.
      return _chunkX ^ _chunkZ;
    }

    /// <summary>
    /// Determines whether an object is equal to this Chunk instance, according to its chunk coordinates
    /// </summary>
    /// <param name="obj">Explicit object instance to compare against.</param>
    /// <returns>True if the objects are bases to the same chunk coordinates, false otherwise. This will also return false if the instance can't cast to a Chunk</returns>
    public override bool Equals(object obj) {
      Chunk chunk = (obj as Chunk);
      return (chunk != null && (_chunkX == chunk._chunkX && _chunkZ == chunk._chunkZ));
    }

    /// <summary>
    /// Returns a string representation of this chunk 
    /// </summary>
    /// <returns>Returns a string that represents the chunk in the form [x,z] where x and z are the chunk coordinates of this instance</returns>
    public override string ToString() {
      if (this != null) {
        return string.Concat("[", _chunkX, ",", _chunkZ, "]");
      }
      return "null";
    }
    /// <summary>
    /// Recheck gaps in chunk values, specifically in relation to the chunk skylight
    /// </summary>
    /// <param name="flag">Unused</param>
    private void RecheckGaps(bool flag) {
      // The gaps are rechecked only when the area around the chunk centre is loaded. Otherwise the
      // flags stay set for a later call.
      if (dimWorld.DoChunksNearChunkExist(_chunkX * 16 + 8, 0, _chunkZ * 16 + 8, 16)) {
        for (int x = 0; x < 16; ++x) {
          for (int z = 0; z < 16; ++z) {
            if (updateSkylightColumns[x + z * 16]) {
              updateSkylightColumns[x + z * 16] = false;
              int heightVal = GetHeightValue(x, z);
              int absX = _chunkX * 16 + x;
              int absZ = _chunkZ * 16 + z;
              // The lowest of the four neighbors' height minimums bounds how far down this
              // column's light is recomputed.
              int minimum = dimWorld.GetChunkHeightMapMinimum(absX - 1, absZ);
              int min2 = dimWorld.GetChunkHeightMapMinimum(absX + 1, absZ);
              int min3 = dimWorld.GetChunkHeightMapMinimum(absX, absZ - 1);
              int min4 = dimWorld.GetChunkHeightMapMinimum(absX, absZ + 1);
              if (min2 < minimum) {
                minimum = min2;
              }
              if (min3 < minimum) {
                minimum = min3;
              }
              if (min4 < minimum) {
                minimum = min4;
              }
              CheckSkylightNeighborHeight(absX, absZ, minimum);
              CheckSkylightNeighborHeight(absX - 1, absZ, heightVal);
              CheckSkylightNeighborHeight(absX + 1, absZ, heightVal);
              CheckSkylightNeighborHeight(absX, absZ - 1, heightVal);
              CheckSkylightNeighborHeight(absX, absZ + 1, heightVal);
            }
          }
        }
        isGapLightingUpdated = false;
      }
    }
    /// <summary>
    /// Checks the gaps and lighting in this chunk
    /// </summary>
    /// <param name="p_150804_1_">Forcebool. When false, action occurs. When true, no action occurs</param>
    public void CheckGapsAndLight(bool p_150804_1_) {
      // The recheck runs only when columns are queued, the dimension has skylight and the argument
      // is false.
      if (isGapLightingUpdated && !dimWorld.SkyFlag && !p_150804_1_) {
        RecheckGaps(true);
      }
      gapsUpdate = true;
      // The full light pass runs only once terrain is populated and lighting is not.
      if (!IsLightPopulated && IsTerrainPopulated) {
        ChunkLightCheck();
      }
    }
    /// <summary>
    /// Performs a check for the chunk's light emitters
    /// </summary>
    public void ChunkLightCheck() {
      IsTerrainPopulated = true;
      IsLightPopulated = true;
      if (!dimWorld.SkyFlag) {
        // Requires the chunks one block around this one to exist. Without them, lighting stays
        // unpopulated so that it is retried later.
        if (dimWorld.CheckChunksExist(_chunkX * 16 - 1, 0, _chunkZ * 16 - 1, _chunkX * 16 + 1, 63, _chunkZ * 16 + 1)) {
          for (int x = 0; x < 16; ++x) {
            for (int z = 0; z < 16; ++z) {
              if (!LineLightCheck(x, z)) {
                IsLightPopulated = false;
                break;
              }
            }
          }
          // After a successful pass, each neighbor relights the edge that faces this chunk. The
          // mode numbers name which edge.
          if (IsLightPopulated) {
            Chunk ck = dimWorld.GetChunkFromBlockCoords(_chunkX * 16 - 1, _chunkZ * 16);
            ck.LightCheckWithMode(3);
            ck = dimWorld.GetChunkFromBlockCoords(_chunkX * 16 + 16, _chunkZ * 16);
            ck.LightCheckWithMode(1);
            ck = dimWorld.GetChunkFromBlockCoords(_chunkX * 16, _chunkZ * 16 - 1);
            ck.LightCheckWithMode(0);
            ck = dimWorld.GetChunkFromBlockCoords(_chunkX * 16, _chunkZ * 16 + 16);
            ck.LightCheckWithMode(2);
            return;
          }
        } else {
          IsLightPopulated = false;
        }
      }
    }
    /// <summary>
    /// Re-Lights all the edges of a chunk based on an input mode
    /// </summary>
    /// <param name="mode">Mode to light the edges with. 0 lights the top, 1 lights the east side, 2 lights the bottom, 3 lights the west side.</param>
    private void LightCheckWithMode(int mode) {
      if (!IsTerrainPopulated) {
        return;
      }
      if (mode == 3) {
        for (int x = 0; x < 16; x++) {
          LineLightCheck(15, x);
        }
        return;
      }
      if (mode == 1) {
        for (int x = 0; x < 16; x++) {
          LineLightCheck(0, x);
        }
        return;
      }
      if (mode == 0) {
        for (int x = 0; x < 16; x++) {
          LineLightCheck(x, 15);
        }
        return;
      }
      if (mode == 2) {
        for (int x = 0; x < 16; x++) {
          LineLightCheck(x, 0);
        }
        return;
      }
    }
    /// <summary>
    /// Forcefully updates the lighting at a chunk location
    /// </summary>
    /// <param name="x">X offset within chunk</param>
    /// <param name="z">Z offset within chunk</param>
    /// <returns>Whether the lighting was updated successfully</returns>
    private bool LineLightCheck(int x, int z) {
      int hm = GetTopFilledSegment();
      bool pastFirstOpaque = false;
      bool pastFullyOpaque = false;
      int y = hm + 16 - 1;
      // Works down from the top until below y 63 and past a fully opaque block. Every air block
      // under the first opaque one gets a light update. A failed update aborts the pass and
      // returns false.
      for (; y > 63 || (y > 0 && !pastFullyOpaque); y--) {
        int opacityCurr = GetOpacityLevel(x, y, z);
        if (opacityCurr == 255 && y < 63) {
          pastFullyOpaque = true;
        }
        if (!pastFirstOpaque && opacityCurr > 0) {
          pastFirstOpaque = true;
          continue;
        }
        if (pastFirstOpaque && opacityCurr == 0 && !dimWorld.LightUpdate(_chunkX * 16 + x, y, _chunkZ * 16 + z)) {
          return false;
        }
      }
      // The rest of the column only updates blocks that emit light.
      for (; y > 0; --y) {
        if (BlockData.GetLightLevel(GetBlockSet(x, y, z)) > 0) {
          dimWorld.LightUpdate(_chunkX * 16 + x, y, _chunkZ * 16 + z);
        }
      }
      return true;
    }
    /// <summary>
    /// Mildly recursive function that checks a minimum and maximum value
    /// </summary>
    /// <param name="x">X offset within chunk</param>
    /// <param name="y">Y offset (0 to 255)</param>
    /// <param name="z">Z offset within chunk</param>
    private void CheckSkylightNeighborHeight(int x, int y, int z) {
      // Despite their names, y holds a world z and z holds a height. Only the span between the two
      // heights is relit.
      int heightAtX = dimWorld.GetHeightValue(x, y);
      if (heightAtX > z) {
        UpdateSkylightNeighborHeight(x, y, z, heightAtX + 1);
      } else {
        if (heightAtX < z) {
          UpdateSkylightNeighborHeight(x, y, heightAtX, z + 1);
        }
      }
    }
    /// <summary>
    /// Updates the light of a chunk surface
    /// </summary>
    /// <param name="x">X offset within chunk</param>
    /// <param name="z">Z offset within chunk</param>
    /// <param name="minY">Minimum Y value to start updating light at</param>
    /// <param name="maxY">Maximum Y value to update light to</param>
    private void UpdateSkylightNeighborHeight(int x, int z, int minY, int maxY) {
      // An empty or inverted range does nothing. Light is updated only when the surrounding chunks
      // are loaded.
      if (maxY > minY && dimWorld.DoChunksNearChunkExist(x, 0, z, 16)) {
        for (int y = minY; y < maxY; ++y) {
          dimWorld.UpdateLightByType(LightType.Sky, x, y, z);
        }
        _isModified = true;
      }
    }
    /// <summary>
    /// Saves the given chunk for optimizations or otherwise completion
    /// This chunk is not placed back into its dimension it was loaded from, as there may not be one connected to this chunk now.
    /// </summary>
    /// <returns>Whether the save was successful or not.</returns>
    public bool Save() {
      if (dimWorld == null) return false;
      RegionFile r = dimWorld.GetRegionFile(_chunkX, _chunkZ);
      // Region files hold 32x32 chunks, so the slot is the coordinate masked to 0-31. For example,
      // chunk -1 maps to slot 31.
      using (Stream s = r.GetChunkDataOutputStream(_chunkX & 31, _chunkZ & 31)) {
        if (s != null) {
          var saveFile = new NBTTagCompound();
          var saveLevel = new NBTTagCompound();
          saveFile.Add("Level", saveLevel);
          // A DataVersion of 0 means none was loaded, so the tag is left out.
          if (DataVersion != 0) saveFile.Add("DataVersion", DataVersion);
          WriteChunkData(saveLevel);
          NBTFile.SaveToStream(s, saveFile);
        } else {
          return false;
        }
      }
      // The modified flag clears only after the stream has been written and closed.
      _isModified = false;
      return true;
    }
    /// <summary>
    /// Gets a list of tile entities within this chunk
    /// </summary>
    /// <returns>List of TileEntity instances inside this chunk, cast as an IList object</returns>
    public IList<TileEntity> GetTileEntities() {
      var r = new List<TileEntity>();
      r.AddRange(ChunkTileEntityMap.Values);
      return r;
    }

    /// <summary>
    /// Determines if the area is valid
    /// </summary>
    /// <param name="chunkPosition">Key with the x and z coords of this target</param>
    /// <returns>A bool indicating if this is a valid area</returns>
    public bool IsValidArea(ChunkPosition chunkPosition) {
      return chunkPosition.ChunkPosX < 16 && chunkPosition.ChunkPosZ < 16 &&
        chunkPosition.ChunkPosX >= 0 && chunkPosition.ChunkPosZ >= 0;
    }

    /// <summary>
    /// Writes the chunk out to its proper NBT format
    /// </summary>
    /// <param name="tag">NBTTagCompound to write to</param>
    public void WriteChunkData(NBTTagCompound tag) {
      tag.Add("V", (byte)1);
      tag.Add("xPos", _chunkX);
      tag.Add("zPos", _chunkZ);
      tag.Add("LastUpdate", _lastUpdate);
      tag.Add("HeightMap", _heightMap);
      tag.Add("TerrainPopulated", IsTerrainPopulated);
      tag.Add("LightPopulated", IsLightPopulated);
      tag.Add("InhabitedTime", InhabitedTime);

      var nbttaglist = new NBTTagList("Sections", NBTTagType.TAG_Compound);

      bool hasSkylight = !dimWorld.SkyFlag;
      foreach (var est in StorageArrays) {
        if (est != null) {
          var nbtc = new NBTTagCompound();
          // Recovers the section index from its base y. For example, 48 gives 3.
          nbtc.Add("Y", (byte)((est.HeightLocation >> 4) & 255));
          nbtc.Add("Blocks", est.BlockLSBArray);

          if (est.BlockMSBArray != null)
            nbtc.Add("Add", est.BlockMSBArray.Data);

          nbtc.Add("Data", est.BlockMetadataArray.Data);
          nbtc.Add("BlockLight", est.BlocklightArray.Data);

          if (hasSkylight) {
            nbtc.Add("SkyLight", est.SkylightArray.Data);
          } else {
            // A dimension without skylight still writes a SkyLight array, all zeros and the same
            // length as the block light.
            nbtc.Add("SkyLight", new byte[est.BlocklightArray.Data.Length]);
          }

          nbttaglist.Add(nbtc);
        }
      }

      tag.Add("Sections", nbttaglist);
      tag.Add("Biomes", BiomeArray);
      // HasEntities ends up true only if at least one entity actually wrote itself out.
      HasEntities = false;
      NBTTagCompound nbtc2;

      var tagList = new NBTTagList("Entities", NBTTagType.TAG_Compound);
      for (var l = 0; l < entityLists.Length; ++l) {
        foreach (Entity entity in entityLists[l]) {
          if (entity != null) {
            nbtc2 = new NBTTagCompound();
            // An entity that declines the optional write is left out of the saved list.
            if (entity.WriteToNBTOptional(nbtc2)) {
              entity.WriteNBT(nbtc2);
              HasEntities = true;
              tagList.Add(nbtc2);
            }
          }
        }
      }
      tag.Add("Entities", tagList);

      var tile = new NBTTagList("TileEntities", NBTTagType.TAG_Compound);
      foreach (var tileEntity in ChunkTileEntityMap.Values) {
        if (tileEntity != null) {
          // Each tile entity's tag is written as a clone, so later changes to the live entity do
          // not reach a tag already added to this output.
          tile.Add(tileEntity.NBTData.Clone());
        }
      }
      tag.Add("TileEntities", tile);

      // TileTicks is written back only if it was loaded. The same list instance that was read in
      // is passed to the output.
      if (_tileTicks != null)
        tag.Add("TileTicks", _tileTicks);
    }

    bool gapsUpdate;
    bool isGapLightingUpdated;
    NBTTagList _tileTicks;
  }
}
