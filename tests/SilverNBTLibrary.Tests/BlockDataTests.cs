/*
 * xUnit tests for the block registry and the NgtObject structure type. They check lookups by id
 * and by name, the light, opacity and tile-entity flags, and conversion of named properties to
 * metadata and back. They also check that NgtObject keeps blocks and tile entities through a
 * SaveToNBT and LoadFromNBT round trip.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SilverNBTLibrary.Data;
using SilverNBTLibrary.Structure;
using Xunit;

namespace SilverNBTLibrary.Tests
{
    public class BlockDataTests
    {
        [Fact]
        public void RegistryFindsBlocksByIdAndName()
        {
            Assert.Equal("minecraft:stone", BlockData.GetInfo(1).FullName);
            Assert.Equal("minecraft:structure_block", BlockData.GetInfo(255).FullName);
            Assert.Equal(144, BlockData.GetInfo("minecraft:skull").BlockId);
            // A lookup by id 253 is expected to report the air name, while an unknown name gives
            // null rather than a fallback.
            Assert.Equal("minecraft:air", BlockData.GetInfo(253).FullName);
            Assert.Null(BlockData.GetInfo("minecraft:nothing"));

            var torch = BlockData.GetInfo(50);
            Assert.Equal(14, torch.LightValue);
            Assert.Equal(0, torch.Opacity);
            Assert.Equal(255, BlockData.GetInfo(1).Opacity);
            Assert.True(BlockData.GetInfo(54).HasTileEntity);
            Assert.False(BlockData.GetInfo(1).HasTileEntity);
        }

        /// <summary>
        /// Pairs up alternating key and value arguments, so Props("color", "red") gives one entry,
        /// color to red. A key given twice makes Add throw.
        /// </summary>
        private static Dictionary<string, string> Props(params string[] pairs)
        {
            var props = new Dictionary<string, string>();
            for (var i = 0; i < pairs.Length; i += 2)
            {
                props.Add(pairs[i], pairs[i + 1]);
            }
            return props;
        }

        [Fact]
        public void PropertiesGiveMetadata()
        {
            var wool = BlockData.GetFromProperties("minecraft:wool", Props("color", "red"));
            Assert.Equal(35, wool.BlockID);
            Assert.Equal(14, wool.Metadata);
            Assert.Equal(7, BlockData.GetFromProperties("minecraft:oak_stairs", Props("facing", "north", "half", "top", "shape", "outer_left")).Metadata);
            // Missing properties are expected to fall back to defaults, which here give metadata 3
            // rather than 0.
            Assert.Equal(3, BlockData.GetFromProperties("minecraft:oak_stairs", Props()).Metadata);
            Assert.Equal(6, BlockData.GetFromProperties("minecraft:log", Props("variant", "birch", "axis", "x")).Metadata);
            Assert.Equal(9, BlockData.GetFromProperties("minecraft:wooden_door", Props("half", "upper", "facing", "east", "hinge", "right", "open", "true")).Metadata);
            Assert.Equal(6, BlockData.GetFromProperties("minecraft:wooden_door", Props("half", "lower", "facing", "west", "hinge", "right", "open", "true")).Metadata);
            // Assert.Same checks reference identity, so unknown names must return the shared
            // BlockSet.Air instance itself.
            Assert.Same(BlockSet.Air, BlockData.GetFromProperties("minecraft:unknown", Props("color", "red")));
            // The HashSet lookup expects BlockSet equality and hashing to treat the red wool
            // result and a plain BlockSet(35) as equal, despite metadata 14 on one side.
            Assert.Contains(wool, new HashSet<BlockSet> { new BlockSet(35) });
        }

        [Theory]
        [InlineData(18, 12, "variant", "oak", "check_decay", "true")]
        [InlineData(154, 13, "facing", "east", "enabled", "false")]
        [InlineData(175, 10, "half", "upper", "facing", "north")]
        [InlineData(170, 8, "axis", "z", "axis", "z")]
        [InlineData(50, 5, "facing", "up", "facing", "up")]
        public void MetadataAndPropertiesAgree(int id, int metadata, string key1, string value1, string key2, string value2)
        {
            var info = BlockData.GetInfo(id);
            var props = info.GetProperties(metadata);

            Assert.Equal(value1, props[key1]);
            Assert.Equal(value2, props[key2]);
            // Completes the round trip: properties produced from metadata must map back to the
            // same metadata.
            Assert.Equal(metadata, info.GetMetadata(props));
        }

        [Fact]
        public void NgtObjectKeepsBlocksThroughNbt()
        {
            var ngt = new NgtObject(2, 2, 2);
            ngt.SetBlock(0, 0, 0, 35, 14);
            ngt.SetBlock(1, 1, 1, 1, 3);
            ngt.SetBlock(1, 0, 1, 35, 14);

            var loaded = NgtObject.LoadFromNBT(ngt.SaveToNBT());

            Assert.Equal(35, loaded.GetBlockId(0, 0, 0));
            Assert.Equal(14, loaded.GetBlockMetadata(0, 0, 0));
            Assert.Equal(35, loaded.GetBlockId(1, 0, 1));
            Assert.Equal(1, loaded.GetBlockId(1, 1, 1));
            Assert.Equal(3, loaded.GetBlockMetadata(1, 1, 1));
            // Cells never set are expected to read back as id 0.
            Assert.Equal(0, loaded.GetBlockId(0, 1, 0));
        }

        [Fact]
        public void NgtObjectKeepsEachTileEntityUnderItsBlockIndex()
        {
            var ngt = new NgtObject(2, 2, 2);
            ngt.SetBlock(0, 1, 1, 54, 2);
            ngt.AddTileEntityTag(0, 1, 1, new NBTTagCompound { { "id", "minecraft:chest" } });
            ngt.SetBlock(1, 0, 0, 61, 2);
            ngt.AddTileEntityTag(1, 0, 0, new NBTTagCompound { { "id", "minecraft:furnace" } });
            ngt.SetBlock(1, 1, 1, 54, 2);

            var saved = ngt.SaveToNBT();
            var loaded = NgtObject.LoadFromNBT(saved);

            Assert.Equal("minecraft:chest", loaded.GetTileEntityTag(0, 1, 1).GetString("id"));
            Assert.Equal("minecraft:furnace", loaded.GetTileEntityTag(1, 0, 0).GetString("id"));
            // Block (1,1,1) has a chest id, but no tile entity was added for it, so none may
            // appear after loading.
            Assert.Null(loaded.GetTileEntityTag(1, 1, 1));
            // The saved ByteData is itself an NBT stream whose NBTs compound must hold exactly the
            // keys 3 and 4, one for each added tile entity. The keys are sorted as strings, so
            // their save order does not matter.
            var tiles = NBTFile.LoadFromStream(new MemoryStream(saved.GetByteArray("ByteData")), true).GetCompound("NBTs");
            Assert.Equal(new[] { "3", "4" }, tiles.Keys.Cast<string>().OrderBy(n => n));
        }
    }
}
