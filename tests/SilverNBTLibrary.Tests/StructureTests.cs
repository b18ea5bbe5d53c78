using System.IO;
using SilverNBTLibrary;
using SilverNBTLibrary.Structure;
using Xunit;

namespace SilverNBTLibrary.Tests
{
    public class StructureTests
    {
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

            Assert.Equal(4, loaded.Length);
            Assert.Equal(35, loaded.GetBlockId(1, 2, 3));
            Assert.Equal(14, loaded.GetBlockMetadata(1, 2, 3));
            Assert.Equal(54, loaded.GetBlockId(0, 0, 0));
            Assert.Equal("minecraft:chest", loaded.GetTileEntityTag(0, 0, 0).GetString("id"));
            Assert.Null(loaded.GetTileEntityTag(1, 0, 0));
            Assert.Equal("minecraft:zombie", loaded.Entities[0].GetString("id"));
        }
    }
}
