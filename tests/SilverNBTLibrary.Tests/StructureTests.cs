/*
 * Round-trips block ids, metadata, tile entity tags and entities through both Schematic and
 * StructureTemplate, and converts between the two with StructureConverter. The template test also
 * inspects the saved NBT directly: a fixed DataVersion, palette entries with Name and optional
 * Properties, block entries and entity block positions. It then loads the NBT back and checks
 * bounds and bad input.
 */
using System;
using System.IO;
using SilverNBTLibrary;
using SilverNBTLibrary.NBTAccess;
using SilverNBTLibrary.Structure;
using System.Linq;
using Xunit;

namespace SilverNBTLibrary.Tests
{
    public class StructureTests
    {
        /// <summary>
        /// Builds a minimal entity with an id and a three-double Pos list; WorldTests uses it too.
        /// </summary>
        internal static NBTTagCompound Zombie(double x, double y, double z)
        {
            var pos = new NBTTagList();
            pos.Add(new NBTTagDouble(x));
            pos.Add(new NBTTagDouble(y));
            pos.Add(new NBTTagDouble(z));
            return new NBTTagCompound { { "id", "minecraft:zombie" }, { "Pos", pos } };
        }

        [Fact]
        public void SchematicSavesAndLoadsBlocksTileEntitiesAndEntities()
        {
            var schematic = new Schematic(2, 3, 4);
            schematic.SetBlock(1, 2, 3, 35, 14);
            schematic.SetBlock(0, 0, 0, 54);
            schematic.AddTileEntityTag(0, 0, 0, new NBTTagCompound { { "id", "minecraft:chest" } });
            schematic.Entities.Add(Zombie(0.5, 1, 0.5));

            var path = Path.GetTempFileName();
            NBTFile.SaveToFile(path, schematic.SaveToNBT());
            var loaded = Schematic.LoadFromNBT(NBTFile.LoadFromFile(path));

            // The third constructor argument is the length, so the size survives the round trip.
            Assert.Equal(4, loaded.Length);
            Assert.Equal(35, loaded.GetBlockId(1, 2, 3));
            Assert.Equal(14, loaded.GetBlockMetadata(1, 2, 3));
            Assert.Equal(54, loaded.GetBlockId(0, 0, 0));
            Assert.Equal("minecraft:chest", loaded.GetTileEntityTag(0, 0, 0).GetString("id"));
            // Positions without a tile entity return null rather than throwing.
            Assert.Null(loaded.GetTileEntityTag(1, 0, 0));
            Assert.Equal("minecraft:zombie", loaded.Entities[0].GetString("id"));
        }

        [Fact]
        public void StructureTemplateKeepsStatesTileEntitiesAndEntities()
        {
            var template = new StructureTemplate(2, 2, 2);
            template.SetBlock(0, 0, 0, 35, 14);
            template.SetBlock(1, 0, 0, 53, 7);
            template.SetBlock(0, 1, 1, 54, 3);
            template.SetBlock(1, 1, 1, 0);
            template.AddTileEntityTag(0, 1, 1, new NBTTagCompound { { "id", "minecraft:chest" } });
            template.Entities.Add(Zombie(1.5, 0.2, -0.5));

            var root = template.SaveToNBT();
            // The saver writes the fixed DataVersion 1139. The 4 block entries match the four
            // SetBlock calls, so the four unset positions are not stored.
            Assert.Equal(1139, root.GetInt("DataVersion"));
            Assert.Equal(4, ((NBTTagList)root["blocks"]).Count);
            var wool = ((NBTTagList)root["palette"]).GetCompound(0);
            // Id 35 with metadata 14 is saved as the named state minecraft:wool with color red.
            Assert.Equal("minecraft:wool", wool.GetString("Name"));
            Assert.Equal("red", wool.GetCompound("Properties").GetString("color"));
            // The fourth palette entry has no Properties compound at all, rather than an empty
            // one.
            Assert.False(((NBTTagList)root["palette"]).GetCompound(3).ContainsKey("Properties"));
            var entity = ((NBTTagList)root["entities"]).GetCompound(0);
            // blockPos is the floor of Pos, so z -0.5 becomes -1.
            Assert.Equal(-1, ((NBTTagList)entity["blockPos"]).GetInt(2));

            var ms = new MemoryStream();
            NBTFile.SaveToStream(ms, root);
            var loaded = StructureTemplate.LoadFromNBT(NBTFile.LoadFromStream(new MemoryStream(ms.ToArray())));

            Assert.Equal(14, loaded.GetBlockMetadata(0, 0, 0));
            Assert.Equal(53, loaded.GetBlockId(1, 0, 0));
            Assert.Equal(7, loaded.GetBlockMetadata(1, 0, 0));
            Assert.Equal(3, loaded.GetBlockMetadata(0, 1, 1));
            Assert.Equal(0, loaded.GetBlockId(1, 1, 1));
            // Position 0,1,0 was never set and is not in the blocks list, so it loads with id 217
            // rather than air.
            Assert.Equal(217, loaded.GetBlockId(0, 1, 0));
            Assert.Equal("minecraft:chest", loaded.GetTileEntityTag(0, 1, 1).GetString("id"));
            Assert.Null(loaded.GetTileEntityTag(0, 0, 0));
            Assert.Equal(-0.5, ((NBTTagList)loaded.Entities[0]["Pos"]).GetDouble(2));
            // x 2 lies outside the size-2 template.
            Assert.Throws<ArgumentOutOfRangeException>(() => loaded.GetBlockId(2, 0, 0));
            // An empty size list is rejected.
            Assert.Throws<ArgumentException>(() => StructureTemplate.LoadFromNBT(new NBTTagCompound { { "size", new NBTTagList() } }));
        }

        [Fact]
        public void UnknownPaletteNameBecomesAir()
        {
            var palette = new NBTTagList();
            palette.Add(new NBTTagCompound { { "Name", "othermod:thing" } });
            var pos = new NBTTagList();
            foreach (var v in new[] { 0, 0, 0 })
            {
                pos.Add(new NBTTagInt(v));
            }
            var blocks = new NBTTagList();
            blocks.Add(new NBTTagCompound { { "state", 0 }, { "pos", pos } });
            // The size list is cloned from pos and set to 1,1,1. The block's pos stays 0,0,0 only
            // if Clone copies the int tags rather than sharing them.
            var size = (NBTTagList)pos.Clone();
            ((NBTTagInt)size[0]).Value = 1;
            ((NBTTagInt)size[1]).Value = 1;
            ((NBTTagInt)size[2]).Value = 1;

            var loaded = StructureTemplate.LoadFromNBT(new NBTTagCompound { { "size", size }, { "palette", palette }, { "blocks", blocks } });

            // The palette name is not one the loader knows, so the block reads as id 0 with
            // metadata 0.
            Assert.Equal(0, loaded.GetBlockId(0, 0, 0));
            Assert.Equal(0, loaded.GetBlockMetadata(0, 0, 0));
        }

        [Fact]
        public void ConverterCopiesBetweenSchematicAndStructureTemplate()
        {
            var schematic = new Schematic(2, 1, 2);
            schematic.SetBlock(1, 0, 1, 17, 6);
            schematic.AddTileEntityTag(0, 0, 1, new NBTTagCompound { { "id", "minecraft:sign" } });
            schematic.Entities.Add(Zombie(1, 0, 1));

            // CovertTo copies blocks, metadata, tile entity tags and entities into a new structure
            // of the target type.
            var template = StructureConverter.CovertTo<StructureTemplate>(schematic);
            Assert.Equal(17, template.GetBlockId(1, 0, 1));
            Assert.Equal(6, template.GetBlockMetadata(1, 0, 1));
            Assert.Equal("minecraft:sign", template.GetTileEntityTag(0, 0, 1).GetString("id"));
            Assert.Single(template.Entities.Cast<NBTTagCompound>());

            // Converting back after an NBT save and load checks that the template's stored form
            // feeds the conversion too.
            var back = StructureConverter.CovertTo<Schematic>(StructureTemplate.LoadFromNBT(template.SaveToNBT()));
            Assert.Equal(17, back.GetBlockId(1, 0, 1));
            Assert.Equal(6, back.GetBlockMetadata(1, 0, 1));
            Assert.Equal("minecraft:sign", back.GetTileEntityTag(0, 0, 1).GetString("id"));
            Assert.Equal("minecraft:zombie", back.Entities[0].GetString("id"));
        }
    }
}
