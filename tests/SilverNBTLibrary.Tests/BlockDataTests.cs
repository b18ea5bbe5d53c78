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
            Assert.Equal("minecraft:air", BlockData.GetInfo(253).FullName);
            Assert.Null(BlockData.GetInfo("minecraft:nothing"));

            var torch = BlockData.GetInfo(50);
            Assert.Equal(14, torch.LightValue);
            Assert.Equal(0, torch.Opacity);
            Assert.Equal(255, BlockData.GetInfo(1).Opacity);
            Assert.True(BlockData.GetInfo(54).HasTileEntity);
            Assert.False(BlockData.GetInfo(1).HasTileEntity);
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
            Assert.Equal(0, loaded.GetBlockId(0, 1, 0));
        }
    }
}
