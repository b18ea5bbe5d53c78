/*
 * Builds a small save on disk, reads it through World and Dimension, and edits a block. It then
 * checks that the edit and its block light survive Save and a fresh load. ChunkTag makes a
 * one-section chunk with a floor layer, and WriteRegion fills region r.0.0.mca with a square of
 * such chunks for the overworld and the nether.
 */
using System.IO;
using System.Linq;
using SilverNBTLibrary;
using SilverNBTLibrary.Data;
using SilverNBTLibrary.World;
using Xunit;

namespace SilverNBTLibrary.Tests
{
    public class WorldTests
    {
        private static NBTTagCompound ChunkTag(int cx, int cz, int floorId)
        {
            // Blocks are indexed (y << 8) | (z << 4) | x, so indexes 0 to 255 are the whole y 0
            // layer.
            var blocks = new byte[4096];
            for (var i = 0; i < 256; i++)
            {
                blocks[i] = (byte)floorId;
            }
            var section = new NBTTagCompound
            {
                { "Y", (byte)0 },
                { "Blocks", blocks },
                { "Data", new byte[2048] },
                { "BlockLight", new byte[2048] },
                { "SkyLight", new byte[2048] },
            };
            var sections = new NBTTagList();
            sections.Add(section);
            var entities = new NBTTagList();
            var tileEntities = new NBTTagList();
            if (cx == 1 && cz == 1)
            {
                // A chest facing south (metadata 3) at 19,1,20 and a zombie above the floor.
                blocks[(1 << 8) | (4 << 4) | 3] = 54;
                // Index (1 << 8) | (4 << 4) | 3 is 323, which is odd, so the high nibble of byte
                // 161 holds the metadata; 0x30 sets it to 3.
                section.GetByteArray("Data")[((1 << 8) | (4 << 4) | 3) >> 1] = 0x30;
                // Local x 3, z 4 in chunk 1,1 is world x 16 + 3 = 19, z 16 + 4 = 20.
                tileEntities.Add(new NBTTagCompound { { "id", "minecraft:chest" }, { "x", 19 }, { "y", 1 }, { "z", 20 } });
                entities.Add(StructureTests.Zombie(20.5, 1, 21.5));
            }
            var heightMap = Enumerable.Repeat(1, 256).ToArray();
            var level = new NBTTagCompound
            {
                { "xPos", cx },
                { "zPos", cz },
                { "Sections", sections },
                { "HeightMap", heightMap },
                { "Entities", entities },
                { "TileEntities", tileEntities },
            };
            return new NBTTagCompound { { "Level", level } };
        }

        private static void WriteRegion(string dir, int size, int floorId)
        {
            Directory.CreateDirectory(dir);
            using (var region = new RegionFile(Path.Combine(dir, "r.0.0.mca")))
            {
                for (var x = 0; x < size; x++)
                {
                    for (var z = 0; z < size; z++)
                    {
                        using (var stream = region.GetChunkDataOutputStream(x, z))
                        {
                            NBTFile.SaveToStream(stream, ChunkTag(x, z, floorId));
                        }
                    }
                }
            }
        }

        [Fact]
        public void WorldReadsEditsRelightsAndSaves()
        {
            var save = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "DIMENSIONS save");
            // Three by three chunks cover overworld x and z 0 to 47 with floor id 1; the nether
            // gets one chunk with floor 87.
            WriteRegion(Path.Combine(save, "region"), 3, 1);
            WriteRegion(Path.Combine(save, "DIM-1", "region"), 1, 87);

            using (var world = World.World.FromDirectory(save))
            {
                Assert.True(world.ExistsOverWorld);
                Assert.True(world.ExistsNether);
                Assert.False(world.ExistsTheEnd);
                Assert.Equal(87, world.Nether.GetBlockId(5, 0, 5));
                Assert.True(world.Nether.IsGenerated());
                Directory.CreateDirectory(Path.Combine(save, "DIM1", "region"));
                // DIM1 has an empty region folder, so it exists but holds no generated chunks.
                using (var end = new Dimension(Path.Combine(save, "DIM1")))
                {
                    Assert.False(end.IsGenerated());
                }

                var overWorld = world.OverWorld;
                // x 40 lies in chunk 2,0, within the written square.
                Assert.Equal(1, overWorld.GetBlockId(40, 0, 3));
                Assert.Equal(0, overWorld.GetBlockId(40, 1, 3));
                Assert.Equal(54, overWorld.GetBlockId(19, 1, 20));
                Assert.Equal(3, overWorld.GetBlockMetadata(19, 1, 20));
                Assert.Equal("minecraft:chest", overWorld.GetTileEntity(19, 1, 20).Id);
                Assert.Equal("minecraft:zombie", overWorld.GetEntitiesFromChunk(1, 1).Single().NBTData.GetString("id"));
                // Chunk 1,1 covers world blocks 16 to 31, so 32 falls outside.
                Assert.True(overWorld.GetChunkFromChunkCoords(1, 1).Contains(20, 31));
                Assert.False(overWorld.GetChunkFromChunkCoords(1, 1).Contains(20, 32));

                // SetBlock returns true here. Relighting then gives block light 14 at the placed
                // block and one less a step away.
                Assert.True(overWorld.SetBlock(24, 1, 24, 50, 5));
                Assert.Equal(14, overWorld.GetSavedLightValue(LightType.Block, 24, 1, 24));
                Assert.Equal(13, overWorld.GetSavedLightValue(LightType.Block, 25, 1, 24));
                // Past the cache limit, only unmodified chunks leave the cache.
                var cacheClearMax = Dimension.CacheClearMax;
                Dimension.CacheClearMax = 0;
                try
                {
                    // Reading chunk 2,2 with the limit at zero triggers a cache clear. The edited
                    // chunk 1,1 must survive it for the Save below to write the edit.
                    Assert.Equal(1, overWorld.GetBlockId(40, 0, 40));
                }
                finally
                {
                    Dimension.CacheClearMax = cacheClearMax;
                }
                // Save writes the edited chunk, including its light, back to the region file.
                world.Save();
            }

            using (var world = World.World.FromDirectory(save))
            {
                var overWorld = world.OverWorld;
                Assert.Equal(50, overWorld.GetBlockId(24, 1, 24));
                Assert.Equal(5, overWorld.GetBlockMetadata(24, 1, 24));
                // Block light read after reopening must match the value computed before saving.
                Assert.Equal(13, overWorld.GetSavedLightValue(LightType.Block, 25, 1, 24));
                Assert.Equal(54, overWorld.GetBlockId(19, 1, 20));
            }
        }
    }
}
