/*
 * Opens one dimension's region folder, maps each r.X.Z.mca file to a RegionFile keyed by region
 * coordinate, and serves block, light, entity and tile entity reads and writes by finding the
 * chunk for a block coordinate. Chunks are parsed from region NBT on demand into a shared cache
 * that loses its unmodified chunks once it grows past CacheClearMax. Save writes every modified
 * cached chunk back and then empties the cache. Load, which the constructors call, must run before
 * any lookup because it picks the region folder and allocates the light-update queue. Changed
 * blocks can trigger a queue-based relighting of the area around them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SilverNBTLibrary.Data;

namespace SilverNBTLibrary.World;

public class Dimension : IDisposable
{
    /// <summary>
    /// キャッシュを行うわけにはいかないので，指定した数以上にキャッシュされないようにします。(初期 = 6400)
    /// </summary>
    public static int CacheClearMax = 6400;

    private int _dataVersion;

    /// <summary>
    /// このプロパティはNBT形式を読み込む時に参照される値です。
    /// 変更はしないでください。
    /// </summary>
    internal int DataVersion => _dataVersion;

    /// <summary>
    /// 読み込みを行うときに全データを読み込むかどうかを決めます。
    /// 場合によっては低速化します。
    /// </summary>
    public bool LoadAllData { get; set; }

    /// <summary>
    /// Defaults to on, so SetBlock relights around each block it actually changes.
    /// </summary>
    private bool _autoLighting = true;

    /// <summary>
    /// これは部分的なテストです。ブロックを設置するときに侵入光を再計算します。
    /// </summary>
    public bool AutoLighting
    {
        get => _autoLighting;
        set => _autoLighting = value;
    }

    /// <summary>
    /// Region files keyed by region coordinate (chunk coordinate &gt;&gt; 5); filled by LoadMCAFile
    /// when caching is on, and disposed by Dispose.
    /// </summary>
    private readonly Dictionary<ChunkCoord, RegionFile> regionFiles = new Dictionary<ChunkCoord, RegionFile>();
    /// <summary>
    /// Parsed chunks keyed by chunk coordinate; Save looks only here for edits, and an unmodified
    /// chunk dropped from here is simply parsed again on its next lookup.
    /// </summary>
    private readonly Dictionary<ChunkCoord, Chunk> _chunkCache = new Dictionary<ChunkCoord, Chunk>();
    private string dirPath;
    private string regionDir;
    private int _dimensionId;
    private bool loadSuccess;
    /// <summary>
    /// Queue buffer for UpdateLightByType, allocated in Load and reused by every call.
    /// </summary>
    private int[] lightUpdateBlockList;
    private bool _skyFlag;

    public bool LoadSccess => loadSuccess;

    public int DimensionID => _dimensionId;

    public string RegionDirectoryPath => regionDir;

    /// <summary>
    /// When set, LightUpdate skips the sky-light pass; the value is also handed to
    /// Chunk.LoadFromNBT for every chunk parsed.
    /// </summary>
    public bool SkyFlag
    {
        get => _skyFlag;
        set => _skyFlag = value;
    }

    // リージョンの列挙
    public IEnumerable<RegionFile> LoadedRegions => regionFiles.Values;

    // 列挙されたリージョンの座標
    public IEnumerable<ChunkCoord> LoadedRegionCoords => regionFiles.Keys;

    /// <summary>
    /// Registers every .mca file in the region folder at once.
    /// </summary>
    public Dimension(string directoryPath)
    {
        dirPath = directoryPath;
        LoadAllData = true;
        Load();
    }

    /// <summary>
    /// With allLoad false no region file is opened, so LoadMCAFile must be called for a region
    /// before any of its chunks can be found.
    /// </summary>
    public Dimension(string directoryPath, bool allLoad)
    {
        dirPath = directoryPath;
        LoadAllData = allLoad;
        Load();
    }

    /// <summary>
    /// Only the region files are disposed; cached chunks are not written here, so Save must run
    /// first to keep edits.
    /// </summary>
    public void Dispose()
    {
        foreach (var regionfile in regionFiles.Values)
        {
            regionfile.Dispose();
        }
    }

    /// <summary>
    /// 選択したDimensionを読み込みます
    /// </summary>
    public void Load()
    {
        // Allocated before any early return, so light updates have a buffer even when the folder
        // is not recognised.
        lightUpdateBlockList = new int[32768];
        if (!Directory.Exists(dirPath))
        {
            return;
        }

        // The folder name decides the layout: a folder named region is dimension 0 itself, while
        // DIMn is dimension n with its regions in a region subfolder, e.g. DIM-1 gives ID -1. Any
        // other name or a non-numeric suffix returns with loadSuccess left false.
        var name = Path.GetFileName(dirPath);
        if (name == "region")
        {
            _dimensionId = 0;
            regionDir = dirPath;
        }
        else if (name.StartsWith("DIM"))
        {
            // The number follows "DIM" in the folder's own name.
            var idStr = name.Substring(3);
            var result = 0;
            if (int.TryParse(idStr, out result))
            {
                _dimensionId = result;
                regionDir = dirPath + "\\region";
            }
            else
            {
                return;
            }
        }
        else
        {
            return;
        }

        //DimensionのIDって決まってるからregionのパスわかるやろ。

        if (!Directory.Exists(regionDir))
        {
            return;
        }

        // Both branches report success; only with LoadAllData are region files registered here.
        if (LoadAllData)
        {
            var mcaFilePaths = Directory.GetFiles(regionDir, "*.mca");
            for (var i = 0; i < mcaFilePaths.Length; i++)
            {
                LoadMCAFile(mcaFilePaths[i]);
            }

            loadSuccess = true;
        }
        else
        {
            loadSuccess = true;
        }
    }

    /// <summary>
    /// ファイル名から座標を求める正規表現
    /// </summary>
    internal static Regex ChunkNamePattern = new Regex(@"r\.(?<mcax>-?[0-9]+)\.(?<mcay>-?[0-9]+)\.mca$");

    /// <summary>
    /// Reads region coordinates from a name such as r.-1.2.mca (region X -1, Z 2); a name that does
    /// not match, or numbers that overflow int, give null and no RegionFile is opened. With cache
    /// on, registering the same region twice throws, since Dictionary.Add rejects a duplicate key.
    /// </summary>
    public RegionFile LoadMCAFile(string mcaFile, bool cache = true)
    {
        var mcaMatch = ChunkNamePattern.Match(Path.GetFileName(mcaFile));
        if (mcaMatch.Success)
        {
            var sx = mcaMatch.Groups["mcax"].Value;
            var sy = mcaMatch.Groups["mcay"].Value;
            int x, y;
            if (int.TryParse(sx, out x) && int.TryParse(sy, out y))
            {
                var rf = new RegionFile(mcaFile);
                if (cache)
                {
                    regionFiles.Add(new ChunkCoord(x, y), rf);
                }

                return rf;
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the root compound of chunk (x, z) by scanning its region slot by slot; every valid
    /// chunk passed on the way is parsed into _chunkCache too, so one lookup can fill much of a
    /// region. Null comes back when the region is not registered or the chunk is absent.
    /// </summary>
    internal NBTTagCompound GetChunkTag(int x, int z)
    {
        var coord = ChunkCoordToRegionCoord(x, z);
        if (!regionFiles.ContainsKey(coord))
        {
            return null;
        }

        var regions = new List<RegionFile>();
        regions.Add(regionFiles[coord]);

        foreach (var compound in ScanChunks(regions))
        {
            try
            {
                if (IsChunkNBT(compound))
                {
                    //HACK: 形式が誤った場合に対応する
                    var cx = compound.GetCompound("Level").GetInt("xPos");
                    var cz = compound.GetCompound("Level").GetInt("zPos");
                    if (!_chunkCache.ContainsKey(new ChunkCoord(cx, cz)))
                    {
                        var ck = Chunk.LoadFromNBT(compound, this, SkyFlag);

                        if (ck != null)
                        {
                            _chunkCache.Add(new ChunkCoord(cx, cz), ck); //複数回抽出対策
                        }
                    }

                    // The chunk is cached before this comparison, so the requested chunk is
                    // already in the cache when its compound is returned.
                    if (cx == x && cz == z)
                    {
                        return compound;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from reading or parsing a chunk reaches the caller as
                // OutOfMemoryException with this message.
                throw new OutOfMemoryException("Unknown format");
            }
        }

        return null;
    }

    /// <summary>
    /// チャンク座標からリージョン座標に変換します
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public ChunkCoord ChunkCoordToRegionCoord(int x, int y)
    {
        // The arithmetic shift floors toward negative infinity: chunks 0 to 31 give region 0, 32
        // gives 1, -1 gives -1 and -33 gives -2.
        return new ChunkCoord(x >> 5, y >> 5);
    }

    /// <summary>
    /// ブロックIDを取得します
    /// </summary>
    /// <param name="blockX">ブロックX座標</param>
    /// <param name="blockY">ブロックY座標</param>
    /// <param name="blockZ">ブロックZ座標</param>
    /// <returns></returns>
    public int GetBlockId(int blockX, int blockY, int blockZ)
    {
        // Block coordinates split into a chunk part (>> 4) and a local part (& 15), so block -1 is
        // local 15 in chunk -1. Out-of-range positions and missing chunks read as 0.
        if (IsValidPosition(blockX, blockY, blockZ))
        {
            var chunk = GetChunkFromChunkCoords(blockX >> 4, blockZ >> 4);

            if (chunk != null)
            {
                return chunk.GetBlockId(blockX & 15, blockY, blockZ & 15);
            }
        }

        return 0;
    }

    public int GetBlockMetadata(int blockX, int blockY, int blockZ)
    {
        if (IsValidPosition(blockX, blockY, blockZ))
        {
            var chunk = GetChunkFromChunkCoords(blockX >> 4, blockZ >> 4);

            if (chunk != null)
            {
                return chunk.GetBlockMetadata(blockX & 15, blockY, blockZ & 15);
            }
        }

        return 0;
    }

    /// <summary>
    /// Only Y is range checked here; X and Z go straight to the chunk lookup, and null comes back
    /// when Y is outside 0–255 or the chunk is missing.
    /// </summary>
    public TileEntity GetTileEntity(int tileX, int tileY, int tileZ)
    {
        if (tileY >= 0 && tileY < 256)
        {
            TileEntity tileentity = null;

            if (tileentity == null)
            {
                var chunk = GetChunkFromChunkCoords(tileX >> 4, tileZ >> 4);

                if (chunk != null)
                {
                    tileentity = chunk.GetTileEntity(tileX & 15, tileY, tileZ & 15);
                }
            }

            return tileentity;
        }

        return null;
    }

    /// <summary>
    /// あるチャンクからタイルエンティティを取得します。
    /// </summary>
    /// <param name="coord"></param>
    /// <returns></returns>
    [Obsolete("You should use Chunk.GetTileEntities")]
    public List<TileEntity> GetTileEntitiesFromChunk(ChunkCoord coord)
    {
        return GetTileEntitiesFromChunk(coord.X, coord.Z);
    }

    private bool IsValidPosition(int x, int y, int z)
    {
        // Accepts X and Z in [-30000000, 30000000) and Y in [0, 256).
        return x >= -30000000 && z >= -30000000 && x < 30000000 && z < 30000000 && y >= 0 && y < 256;
    }

    /// <summary>
    /// あるチャンクからタイルエンティティを取得します。
    /// </summary>
    /// <param name="chunkX"></param>
    /// <param name="chunkZ"></param>
    /// <returns></returns>
    [Obsolete("You should use Chunk.GetTileEntities")]
    public List<TileEntity> GetTileEntitiesFromChunk(int chunkX, int chunkZ)
    {
        return GetTileEntitiesFromChunk(GetChunkFromChunkCoords(chunkX, chunkZ));
    }

    /// <summary>
    /// あるチャンクからタイルエンティティを取得します。
    /// </summary>
    /// <param name="chunk"></param>
    /// <returns></returns>
    [Obsolete("You should use Chunk.GetTileEntities")]
    public List<TileEntity> GetTileEntitiesFromChunk(Chunk chunk)
    {
        // Never returns null: a missing chunk or tile entity map gives an empty list, and null
        // entries in the map are skipped.
        var list = new List<TileEntity>();
        if (chunk == null)
        {
            return list;
        }

        if (chunk.ChunkTileEntityMap == null)
        {
            return list;
        }

        foreach (var entity in chunk.ChunkTileEntityMap.Values)
        {
            if (entity != null)
            {
                list.Add(entity);
            }
        }

        return list;
    }

    /// <summary>
    /// 全てのチャンクからタイルエンティティを取得します。
    /// </summary>
    public IList<TileEntity> GetAllTileEntities()
    {
        // Walks every chunk of every registered region through GetAndLoadAllChunks, so its cost
        // grows with the whole dimension; unmodified chunks leave the cache as the walk moves on.
        var objs = new List<TileEntity>();

        foreach (var chunk in GetAndLoadAllChunks())
        {
            objs.AddRange(chunk.GetTileEntities());
        }

        return objs;
    }

    /// <summary>
    /// 大体座標位置のブロックの情報を返す
    /// </summary>
    /// <param name="blockX"></param>
    /// <param name="blockY"></param>
    /// <param name="blockZ"></param>
    /// <returns></returns>
    public BlockSet GetBlockSet(int blockX, int blockY, int blockZ)
    {
        var id = GetBlockId(blockX, blockY, blockZ);
        var md = GetBlockMetadata(blockX, blockY, blockZ);
        return new BlockSet(id, md);
    }

    /// <summary>
    /// あるチャンクにいるエンティティを取得します。
    /// </summary>
    /// <param name="coord"></param>
    /// <returns></returns>
    public List<Entity> GetEntitiesFromChunk(ChunkCoord coord)
    {
        return GetEntitiesFromChunk(coord.X, coord.Z);
    }

    /// <summary>
    /// あるチャンクにいるエンティティを取得します。
    /// </summary>
    /// <param name="chunkX"></param>
    /// <param name="chunkZ"></param>
    /// <returns></returns>
    public List<Entity> GetEntitiesFromChunk(int chunkX, int chunkZ)
    {
        // ChunkExists loads the chunk first, so the lookups below normally come from the cache;
        // each collection in EntityList is flattened into one list, with null entries skipped.
        var list = new List<Entity>();
        if (ChunkExists(chunkX, chunkZ))
        {
            var lists = GetChunkFromChunkCoords(chunkX, chunkZ).EntityList;
            for (var i = 0; i < lists.Length; i++)
            {
                foreach (var entity in GetChunkFromChunkCoords(chunkX, chunkZ).EntityList[i])
                {
                    if (entity != null)
                    {
                        list.Add(entity);
                    }
                }
            }
        }

        return list;
    }

    public bool SetBlock(int blockX, int blockY, int blockZ, Blocks blockId, int metadata = 0)
    {
        return SetBlock(blockX, blockY, blockZ, (int)blockId, metadata);
    }

    /// <summary>
    /// Returns the chunk's own changed flag; relighting runs only for a real change and only with
    /// AutoLighting on. An invalid position or a chunk that cannot be found gives false.
    /// </summary>
    public bool SetBlock(int blockX, int blockY, int blockZ, int blockId, int metadata = 0)
    {
        if (IsValidPosition(blockX, blockY, blockZ))
        {
            var chunk = GetChunkFromChunkCoords(blockX >> 4, blockZ >> 4);
            if (chunk == null)
            {
                return false;
            }

            var changed = chunk.SetBlockId(blockX & 15, blockY, blockZ & 15, blockId, metadata);

            if (changed && _autoLighting)
            {
                LightUpdate(blockX, blockY, blockZ);
            }

            return changed;
        }

        return false;
    }

    public bool SetBlockMetadataOnly(int blockX, int blockY, int blockZ, int metadata)
    {
        if (IsValidPosition(blockX, blockY, blockZ))
        {
            var chunk = GetChunkFromChunkCoords(blockX >> 4, blockZ >> 4);
            return chunk != null && chunk.SetBlockMetadata(blockX & 15, blockY, blockZ & 15, metadata);
        }

        return false;
    }

    /// <summary>
    /// 保存されている光の情報を取得します。ただし、これはブロックの生の光を取得できません。
    /// </summary>
    /// <param name="light">光のタイプ</param>
    /// <param name="blockX">ブロックX座標</param>
    /// <param name="blockY">ブロックY座標</param>
    /// <param name="blockZ">ブロックZ座標</param>
    /// <returns></returns>
    public int GetSavedLightValue(LightType light, int blockX, int blockY, int blockZ)
    {
        // When the position is invalid or the chunk is missing, the numeric value of the LightType
        // member itself comes back as the light level.
        if (IsValidPosition(blockX, blockY, blockZ))
        {
            var chunk = GetChunkFromChunkCoords(blockX >> 4, blockZ >> 4);
            if (chunk == null)
            {
                return (int)light;
            }
            else
            {
                return chunk.GetLightValue(light, blockX & 15, blockY, blockZ & 15);
            }
        }

        return (int)light;
    }

    /// <summary>
    /// 空気ブロックを設置する
    /// </summary>
    /// <param name="blockX"></param>
    /// <param name="blockY"></param>
    /// <param name="blockZ"></param>
    /// <returns></returns>
    public bool SetBlockAir(int blockX, int blockY, int blockZ)
    {
        // Air is written as ID 0 with metadata 0.
        return SetBlock(blockX, blockY, blockZ, 0, 0);
    }

    public void SetTileEntity(int tileX, int tileY, int tileZ, TileEntity tileEntity)
    {
        // A null tile entity is ignored; no position range check is made, only the chunk lookup.
        if (tileEntity == null)
        {
            return;
        }

        var chunk = GetChunkFromChunkCoords(tileX >> 4, tileZ >> 4);

        if (chunk != null)
        {
            chunk.SetTileEntity(tileX & 15, tileY, tileZ & 15, tileEntity);
        }
    }

    public void SetLightValue(LightType lightType, int blockX, int blockY, int blockZ, int lightLevel)
    {
        // Writes are silently dropped outside the valid range or when the chunk cannot be loaded.
        if (blockX >= -30000000 &&
            blockZ >= -30000000 &&
            blockX < 30000000 &&
            blockZ < 30000000 &&
            blockY >= 0 &&
            blockY < 256 &&
            ChunkExists(blockX >> 4, blockZ >> 4))
        {
            var chunk = GetChunkFromChunkCoords(blockX >> 4, blockZ >> 4);
            chunk.SetLightValue(lightType, blockX & 15, blockY, blockZ & 15, lightLevel);
        }
    }

    /// <summary>
    /// チャンクの最低限の高さを返します。ただし、あるブロック以下はどうであれ、0を返すという仕様です。
    /// </summary>
    /// <param name="chunkX"></param>
    /// <param name="chunkZ"></param>
    /// <returns></returns>
    public int GetChunkHeightMapMinimum(int chunkX, int chunkZ)
    {
        // Both arguments are shifted right by 4 to pick the chunk, so 35 selects chunk 2;
        // out-of-range input gives 64 and a missing chunk gives 0.
        if (chunkX >= -30000000 && chunkZ >= -30000000 && chunkX < 30000000 && chunkZ < 30000000)
        {
            if (!ChunkExists(chunkX >> 4, chunkZ >> 4))
            {
                return 0;
            }

            var chunk = GetChunkFromChunkCoords(chunkX >> 4, chunkZ >> 4);
            return chunk.HeightMapMinimum;
        }
        else
        {
            return 64;
        }
    }

    /// <summary>
    /// Sky light is recomputed only while SkyFlag is false, block light every time; the result is
    /// true when either pass returns true.
    /// </summary>
    public bool LightUpdate(int blockX, int blockY, int blockZ)
    {
        var updated = false;
        if (!SkyFlag)
        {
            updated |= UpdateLightByType(LightType.Sky, blockX, blockY, blockZ);
        }

        updated |= UpdateLightByType(LightType.Block, blockX, blockY, blockZ);

        return updated;
    }

    /// <summary>
    /// 近場のブロックを考慮に入れて光を更新する
    /// </summary>
    /// <param name="lightType"></param>
    /// <param name="blockX"></param>
    /// <param name="blockY"></param>
    /// <param name="blockZ"></param>
    /// <returns></returns>
    public bool UpdateLightByType(LightType lightType, int blockX, int blockY, int blockZ)
    {
        // Needs every chunk within 17 blocks in X and Z, since the update spreads at most that
        // far, and each of these checks also loads those chunks. This is the only false return;
        // past it the method returns true whether or not any light changed.
        if (!DoChunksNearChunkExist(blockX, blockY, blockZ, 17))
        {
            return false;
        }

        var readIndex = 0;
        var writeIndex = 0;
        var savedlv = GetSavedLightValue(lightType, blockX, blockY, blockZ);
        var newlv = GetRawLight(blockX, blockY, blockZ, lightType);

        int x, y, z, currentLight, rawLight, px, py, pz;
        int packedXYZ, queuedLight;
        // Queue entries pack the offset from the origin block into 6-bit fields (bits 0–5 X+32,
        // 6–11 Y+32, 12–17 Z+32), with a 4-bit light level from bit 18, so 133152 unpacks to
        // offset (0,0,0). When the new and saved levels are equal, nothing is queued.
        if (newlv > savedlv)
        {
            lightUpdateBlockList[writeIndex++] = 133152;
        }
        else if (newlv < savedlv)
        {
            // Darkening pass: the origin is queued with its old level. Each queued cell whose
            // saved light still equals its queued level is zeroed, and neighbours that were lit by
            // it (saved level = queued level - max(1, opacity)) are queued; e.g. queued 12 through
            // opacity 1 finds neighbours at 11.
            lightUpdateBlockList[writeIndex++] = 133152 | savedlv << 18;

            while (readIndex < writeIndex)
            {
                packedXYZ = lightUpdateBlockList[readIndex++];
                x = (packedXYZ & 63) - 32 + blockX;
                y = (packedXYZ >> 6 & 63) - 32 + blockY;
                z = (packedXYZ >> 12 & 63) - 32 + blockZ;
                queuedLight = packedXYZ >> 18 & 15;
                currentLight = GetSavedLightValue(lightType, x, y, z);
                if (currentLight == queuedLight)
                {
                    SetLightValue(lightType, x, y, z, 0);
                    if (queuedLight > 0)
                    {
                        px = Math.Abs(x - blockX);
                        py = Math.Abs(y - blockY);
                        pz = Math.Abs(z - blockZ);
                        // Spreading stops at Manhattan distance 17, which also keeps offsets
                        // inside the ±31 that a 6-bit field can hold; e.g. offset (10,4,2) still
                        // spreads, (10,5,2) does not.
                        if (px + py + pz < 17)
                        {
                            for (var i = 0; i < 6; ++i)
                            {
                                var nextX = x + Facing.OffsetsXForSide[i];
                                var nextY = y + Facing.OffsetsYForSide[i];
                                var nextZ = z + Facing.OffsetsZForSide[i];
                                var opacity = Math.Max(1, BlockData.GetLightOpacity(GetBlockSet(nextX, nextY, nextZ)));
                                currentLight = GetSavedLightValue(lightType, nextX, nextY, nextZ);
                                if (currentLight == queuedLight - opacity && writeIndex < lightUpdateBlockList.Length)
                                {
                                    // Packs the neighbour's offset together with its expected
                                    // level; for offset (-1,0,0) and level 11 this is 133151 | 11
                                    // << 18.
                                    lightUpdateBlockList[writeIndex++] = nextX - blockX + 32 | nextY - blockY + 32 << 6 | nextZ - blockZ + 32 << 12 | queuedLight - opacity << 18;
                                }
                            }
                        }
                    }
                }
            }

            // Rewinding makes the brightening pass below revisit every cell darkened above and
            // refill it from its surroundings.
            readIndex = 0;
        }

        // Brightening pass: each queued cell takes its raw light, and when that rises, darker
        // neighbours are queued so the increase spreads outward.
        while (readIndex < writeIndex)
        {
            packedXYZ = lightUpdateBlockList[readIndex++];
            x = (packedXYZ & 63) - 32 + blockX;
            y = (packedXYZ >> 6 & 63) - 32 + blockY;
            z = (packedXYZ >> 12 & 63) - 32 + blockZ;
            currentLight = GetSavedLightValue(lightType, x, y, z);
            rawLight = GetRawLight(x, y, z, lightType);
            if (rawLight != currentLight)
            {
                SetLightValue(lightType, x, y, z, rawLight);
                if (rawLight > currentLight)
                {
                    px = Math.Abs(x - blockX);
                    py = Math.Abs(y - blockY);
                    pz = Math.Abs(z - blockZ);
                    // A cell can add up to six entries, so spreading goes on only while more than
                    // six of the 32768 slots remain.
                    bool isNotCrash = writeIndex < lightUpdateBlockList.Length - 6;
                    if (px + py + pz < 17)
                    {
                        if (isNotCrash)
                        {
                            if (GetSavedLightValue(lightType, x - 1, y, z) < rawLight)
                            {
                                // Brightening entries carry no light bits; the level is recomputed
                                // when the entry is read.
                                lightUpdateBlockList[writeIndex++] = x - 1 - blockX + 32 + (y - blockY + 32 << 6) + (z - blockZ + 32 << 12);
                            }

                            if (GetSavedLightValue(lightType, x + 1, y, z) < rawLight)
                            {
                                lightUpdateBlockList[writeIndex++] = x + 1 - blockX + 32 + (y - blockY + 32 << 6) + (z - blockZ + 32 << 12);
                            }

                            if (GetSavedLightValue(lightType, x, y - 1, z) < rawLight)
                            {
                                lightUpdateBlockList[writeIndex++] = x - blockX + 32 + (y - 1 - blockY + 32 << 6) + (z - blockZ + 32 << 12);
                            }

                            if (GetSavedLightValue(lightType, x, y + 1, z) < rawLight)
                            {
                                lightUpdateBlockList[writeIndex++] = x - blockX + 32 + (y + 1 - blockY + 32 << 6) + (z - blockZ + 32 << 12);
                            }

                            if (GetSavedLightValue(lightType, x, y, z - 1) < rawLight)
                            {
                                lightUpdateBlockList[writeIndex++] = x - blockX + 32 + (y - blockY + 32 << 6) + (z - 1 - blockZ + 32 << 12);
                            }

                            if (GetSavedLightValue(lightType, x, y, z + 1) < rawLight)
                            {
                                lightUpdateBlockList[writeIndex++] = x - blockX + 32 + (y - blockY + 32 << 6) + (z + 1 - blockZ + 32 << 12);
                            }
                        }
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// 指定された位置にあるブロックがどの位明かるいかを返します。
    /// </summary>
    /// <param name="blockX"></param>
    /// <param name="blockY"></param>
    /// <param name="blockZ"></param>
    /// <param name="lightType"></param>
    /// <returns></returns>
    private int GetRawLight(int blockX, int blockY, int blockZ, LightType lightType)
    {
        // A sky-light query for a block open to the sky is 15 outright.
        if (lightType == LightType.Sky && CanBlockSeeTheSky(blockX, blockY, blockZ))
        {
            return 15;
        }
        var myself = GetBlockSet(blockX, blockY, blockZ);
        var hasLight = BlockData.GetLightLevel(myself);
        // Sky light starts from 0 and block light from the block's own emission.
        var basic = lightType == LightType.Sky ? 0 : hasLight;
        var opacity = BlockData.GetLightOpacity(myself);
        // An opaque block that emits light is treated as opacity 1 so its glow can leave it, and
        // every opacity is raised to at least 1 so light falls by at least one per step.
        if (opacity >= 15 && hasLight > 0)
        {
            opacity = 1;
        }

        if (opacity < 1)
        {
            opacity = 1;
        }

        // Opaque blocks that do not emit light stay dark.
        if (opacity >= 15)
        {
            return 0;
        }

        // At 14 or more no neighbour can do better, since a neighbour's level minus at least 1
        // tops out at 14 for levels up to 15.
        if (basic >= 14)
        {
            return basic;
        }

        // Takes the brightest neighbour minus this block's opacity; e.g. neighbours at 12 and 9
        // with opacity 1 give 11.
        for (var i = 0; i < 6; ++i)
        {
            var nextX = blockX + Facing.OffsetsXForSide[i];
            var nextY = blockY + Facing.OffsetsYForSide[i];
            var nextZ = blockZ + Facing.OffsetsZForSide[i];
            var savedLightValue = GetSavedLightValue(lightType, nextX, nextY, nextZ) - opacity;
            if (savedLightValue > basic)
            {
                basic = savedLightValue;
            }

            if (basic >= 14)
            {
                return basic;
            }
        }

        return basic;
    }

    public bool CanBlockSeeTheSky(int blockX, int blockY, int blockZ)
    {
        // Splits the block coordinate into chunk and local parts and defers to the chunk's own sky
        // test.
        return GetChunkFromChunkCoords(blockX >> 4, blockZ >> 4).CanSeeTheSky(blockX & 15, blockY, blockZ & 15);
    }

    /// <summary>
    /// このワールドに存在する全てのチャンクの座標を返します。
    /// </summary>
    /// <returns></returns>
    public List<ChunkCoord> GetAllChunkCoord(bool loadChunks = false)
    {
        // Returns coordinates in scan order for every valid chunk in every registered region,
        // cached or not; with loadChunks, uncached chunks are also parsed into _chunkCache.
        var list = new List<ChunkCoord>();
        foreach (var compound in ScanChunks(regionFiles.Values))
        {
            try
            {
                if (IsChunkNBT(compound))
                {
                    //HACK: 形式が誤った場合に対応する
                    var cx = compound.GetCompound("Level").GetInt("xPos");
                    var cz = compound.GetCompound("Level").GetInt("zPos");
                    if (!_chunkCache.ContainsKey(new ChunkCoord(cx, cz)))
                    {
                        if (loadChunks)
                        {
                            var ck = Chunk.LoadFromNBT(compound, this, SkyFlag);

                            if (ck != null)
                            {
                                _chunkCache.Add(new ChunkCoord(cx, cz), ck); //複数回抽出対策
                            }
                        }
                    }

                    list.Add(new ChunkCoord(cx, cz));
                }
            }
            catch (Exception)
            {
                throw new OutOfMemoryException("Unknown format");
            }
        }

        return list;
    }

    [Obsolete("You should use GetAndLoadAllChunks method.")]
    public List<ChunkCoord> GetAllChunks(bool _bool)
    {
        // Always empty; the argument is ignored.
        return new List<ChunkCoord>();
    }

    /// <summary>
    /// Regionファイル郡からNBTを取得する(留意点：これはLevel情報ではない)
    /// </summary>
    /// <param name="regions"></param>
    /// <returns></returns>
    protected IEnumerable<NBTTagCompound> ScanChunks(IEnumerable<RegionFile> regions)
    {
        // Lazy: regions are read one after another, only as the caller pulls tags.
        foreach (var rf in regions)
        {
            foreach (var tag in ScanRegionChunks(rf))
            {
                yield return tag;
            }
        }
    }

    protected IEnumerable<NBTTagCompound> ScanRegionChunks(RegionFile rf)
    {
        // Visits all 32×32 local slots, Z outer and X inner, and yields only the slots the region
        // file reports as present; callers vet each tag with IsChunkNBT.
        for (var y = 0; y < 32; y++)
        for (var x = 0; x < 32; x++)
        {
            if (rf.ChunkExists(x, y))
            {
                var tag = rf.GetCompound(x, y);
                yield return tag;
            }
        }
    }

    /// <summary>
    /// このワールドに存在する全てのチャンクを読み込み取り出します。
    /// </summary>
    /// <returns></returns>
    public IEnumerable<Chunk> GetAndLoadAllChunks(bool autoUnload = true)
    {
        // Lazy. With autoUnload, a chunk that is not modified is removed from the cache once the
        // caller moves past it, so memory stays bounded. A modified chunk stays cached so Save can
        // write it.
        foreach (var compound in ScanChunks(regionFiles.Values))
        {
            Chunk ck = null;
            ChunkCoord coord = null;
            if (IsChunkNBT(compound))
            {
                var cx = compound.GetCompound("Level").GetInt("xPos");
                var cz = compound.GetCompound("Level").GetInt("zPos");
                coord = new ChunkCoord(cx, cz);
                // An already cached chunk is reused, so the caller sees its unsaved edits.
                if (!_chunkCache.ContainsKey(coord))
                {
                    ck = Chunk.LoadFromNBT(compound, this, SkyFlag);
                    // With autoUnload off every parsed chunk stays cached; pruning against
                    // CacheClearMax happens only in GetChunkFromChunkCoords, so a full walk adds
                    // one entry per chunk.
                    if (!autoUnload)
                        _chunkCache.Add(coord, ck);
                }
                else
                {
                    if (_chunkCache.ContainsKey(coord))
                    {
                        ck = _chunkCache[coord];
                    }
                }
            }

            if (ck != null)
            {
                if (coord != null)
                {
                    if (!_chunkCache.ContainsKey(coord))
                    {
                        _chunkCache.Add(coord, ck);
                    }

                    yield return ck;

                    // Runs only when the caller asks for the next chunk, so if enumeration stops
                    // early the last yielded chunk stays cached.
                    if (autoUnload && !ck.IsModified)
                    {
                        _chunkCache.Remove(coord);
                    }
                }
            }
        }
    }

    private bool IsChunkNBT(NBTTagCompound compound)
    {
        // A chunk compound must hold a Level compound with xPos and zPos; null fails.
        return compound != null && compound.ContainsKey("Level") && compound.GetCompound("Level").ContainsKey("xPos") &&
               compound.GetCompound("Level").ContainsKey("zPos");
    }

    /// <summary>
    /// 周囲のチャンクがロードされているかどうかに基づいて論理値を返します。
    /// </summary>
    /// <param name="blockX"></param>
    /// <param name="blockY"></param>
    /// <param name="blockZ"></param>
    /// <param name="range"></param>
    /// <returns></returns>
    public bool DoChunksNearChunkExist(int blockX, int blockY, int blockZ, int range)
    {
        // Checks the cube of ±range blocks around the point; e.g. (100, 64, -5) with range 17
        // spans chunk X 5..7 and Z -2..0, nine chunks.
        return CheckChunksExist(blockX - range, blockY - range, blockZ - range, blockX + range, blockY + range,
            blockZ + range);
    }

    /// <summary>
    /// このそのゾーン(ブロック座標)に、チャンクが存在するかどうかを返します。
    /// </summary>
    /// <param name="x1"></param>
    /// <param name="y1"></param>
    /// <param name="z1"></param>
    /// <param name="x2"></param>
    /// <param name="y2"></param>
    /// <param name="z2"></param>
    /// <returns></returns>
    public bool CheckChunksExist(int x1, int y1, int z1, int x2, int y2, int z2)
    {
        // Fails when the Y span lies wholly outside 0–255; otherwise only X and Z matter, and the
        // first missing chunk column ends the check.
        if (y2 >= 0 && y1 < 256)
        {
            x1 >>= 4;
            z1 >>= 4;
            x2 >>= 4;
            z2 >>= 4;

            for (var cx = x1; cx <= x2; ++cx)
            {
                for (var cz = z1; cz <= z2; ++cz)
                {
                    if (!ChunkExists(cx, cz))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// 指定された座標(チャンク)にチャンクが存在しているかをブール値で返す。
    /// </summary>
    /// <param name="cx"></param>
    /// <param name="cz"></param>
    /// <returns></returns>
    public bool ChunkExists(int cx, int cz)
    {
        // Existence means the chunk can be loaded, so this also parses and caches it.
        return !(GetChunkFromChunkCoords(cx, cz) == null);
    }

    /// <summary>
    /// チャンク座標からチャンクを取得
    /// </summary>
    /// <param name="ck"></param>
    /// <returns></returns>
    public Chunk GetChunkFromChunkCoords(ChunkCoord ck)
    {
        return GetChunkFromChunkCoords(ck.X, ck.Z);
    }

    /// <summary>
    /// 座標を渡すとチャンクを返す
    /// </summary>
    /// <param name="cx"></param>
    /// <param name="cz"></param>
    /// <returns></returns>
    public Chunk GetChunkFromChunkCoords(int cx, int cz)
    {
        // Once the cache exceeds CacheClearMax, the unmodified chunks are dropped; modified ones
        // stay for Save.
        if (_chunkCache.Count > CacheClearMax)
        {
            // ToList takes a snapshot of the keys first, because removing from a Dictionary while
            // enumerating it throws. An unmodified chunk a caller still holds is no longer the
            // cached instance after a prune, so later edits to it are not seen by Save.
            foreach (var key in _chunkCache.Where(pair => !pair.Value.IsModified).Select(pair => pair.Key).ToList())
            {
                _chunkCache.Remove(key); //キャッシュをクリアしてメモリ使用量を減らす
            }
        }

        if (_chunkCache.ContainsKey(new ChunkCoord(cx, cz)))
        {
            return _chunkCache[new ChunkCoord(cx, cz)];
        }
        else
        {
            try
            {
                // GetChunkTag caches the requested chunk while scanning, so the instance parsed
                // below is normally discarded and the cached one returned.
                var compound = GetChunkTag(cx, cz);
                if (compound != null)
                {
                    var ck = Chunk.LoadFromNBT(compound, this, SkyFlag);
                    if (ck != null)
                    {
                        if (!_chunkCache.ContainsKey(ck.ChunkCoord))
                        {
                            _chunkCache.Add(ck.ChunkCoord, ck);
                        }
                    }

                    // Looked up by the requested coordinate; any exception here or above surfaces
                    // as OutOfMemoryException.
                    return _chunkCache[new ChunkCoord(cx, cz)];
                }
            }
            catch (Exception)
            {
                throw new OutOfMemoryException("ファイルの形式が有効ではありません。");
            }

            // Null when the region is not registered or holds no such chunk.
            return null;
        }
    }

    public Chunk GetChunkFromBlockCoords(int blockX, int blockZ)
    {
        return GetChunkFromChunkCoords(blockX >> 4, blockZ >> 4);
    }

    /// <summary>
    /// 生成されているかどうか返す
    /// </summary>
    /// <returns></returns>
    public bool IsGenerated()
    {
        // With LoadAllData off this stays false until LoadMCAFile registers a region.
        return regionFiles.Count > 0;
    }

    public int GetHeightValue(int x, int z)
    {
        // Out-of-range coordinates give 64 and a missing chunk gives 0.
        if (x >= -30000000 && z >= -30000000 && x < 30000000 && z < 30000000)
        {
            if (!ChunkExists(x >> 4, z >> 4))
            {
                return 0;
            }

            var chunk = GetChunkFromChunkCoords(x >> 4, z >> 4);
            return chunk.GetHeightValue(x & 15, z & 15);
        }
        else
        {
            return 64;
        }
    }

    public bool Save()
    {
        // Writes only modified chunks that are still cached, each to its region's local slot
        // (chunk & 31, so chunk -1 is slot 31); that region must be registered, or the dictionary
        // lookup throws.
        foreach (var ck in _chunkCache.Keys)
        {
            var chunk = _chunkCache[ck];
            if (chunk != null && chunk.IsModified)
            {
                var rf = regionFiles[ChunkCoordToRegionCoord(ck.X, ck.Z)];
                var ms = rf.GetChunkDataOutputStream(ck.X & 31, ck.Z & 31);
                try
                {
                    if (ms != null)
                    {
                        // The root compound holds the chunk data under Level, plus DataVersion
                        // when the chunk carries a nonzero one.
                        var compound = new NBTTagCompound();
                        var data = new NBTTagCompound();
                        compound.Add("Level", data);

                        if (chunk.DataVersion != 0)
                        {
                            compound.Add("DataVersion", chunk.DataVersion);
                        }

                        chunk.WriteChunkData(data);

                        NBTFile.SaveToStream(ms, compound);
                    }
                }
                finally
                {
                    if (ms != null)
                        ms.Dispose();
                }

                chunk.IsModified = false;
            }
        }

        // Every chunk is dropped after saving, so later reads parse again from the region files.
        _chunkCache.Clear();
        return true;
    }

    public override int GetHashCode()
    {
        // The same ID and path give the same hash, e.g. ID 1 with a 10-character path hashes to
        // 11; a null path counts as length 1.
        return _dimensionId ^ (dirPath == null ? 1 : dirPath.Length);
    }

    public override bool Equals(object obj)
    {
        // Equal when the IDs match and either both paths are set and identical, or at least one
        // path is null.
        if (obj is Dimension d)
        {
            if (_dimensionId == d.DimensionID)
            {
                if (dirPath != null && d.dirPath != null)
                {
                    return dirPath == d.dirPath;
                }

                return true;
            }
        }

        return false;
    }

    public void ClearCache()
    {
        // Modified chunks are dropped too, so a later Save never writes their edits.
        _chunkCache.Clear();
    }

    internal RegionFile GetRegionFile(int chunkX, int chunkZ)
    {
        // Null when no region file is registered for that chunk's region.
        var coord = ChunkCoordToRegionCoord(chunkX, chunkZ);
        if (regionFiles.ContainsKey(coord))
        {
            return regionFiles[coord];
        }

        return null;
    }
}
