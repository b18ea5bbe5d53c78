/*
 * Checks RegionFile. Chunks written through its output stream must read back as equal compounds,
 * and rewriting a chunk with larger data must leave other chunks intact. The file must stay a
 * whole number of 4096-byte sectors. A region file is also built by hand with one gzip chunk, and
 * a block storage section is checked for block ids above 255 and packed nibble values.
 */
using System;
using System.IO;
using System.IO.Compression;
using SilverNBTLibrary;
using SilverNBTLibrary.World;
using Xunit;

namespace SilverNBTLibrary.Tests
{
    public class RegionFileTests
    {
        /// <summary>
        /// Random bytes keep the chunk large, so it needs more than one 4096-byte sector.
        /// </summary>
        private static NBTTagCompound Noise(int size, int seed)
        {
            var bytes = new byte[size];
            new Random(seed).NextBytes(bytes);
            return new NBTTagCompound { { "noise", bytes } };
        }

        private static void Write(RegionFile region, int x, int z, NBTTagCompound root)
        {
            using (var stream = region.GetChunkDataOutputStream(x, z))
            {
                NBTFile.SaveToStream(stream, root);
            }
        }

        [Fact]
        public void ChunksAreStoredReadBackAndRewritten()
        {
            var path = Path.GetTempFileName();
            var small = new NBTTagCompound { { "v", 1 } };
            using (var region = new RegionFile(path))
            {
                Write(region, 3, 4, small);
                Write(region, 31, 31, Noise(10000, 1));
                // Chunk coordinates run 0 to 31 on each axis, so 32 yields no stream.
                Assert.Null(region.GetChunkDataOutputStream(32, 0));
            }

            using (var region = new RegionFile(path))
            {
                Assert.True(region.ChunkExists(3, 4));
                Assert.False(region.ChunkExists(4, 3));
                Assert.False(region.ChunkExists(-1, 0));
                Assert.Null(region.GetCompound(4, 3));
                Assert.Equal(small, region.GetCompound(3, 4));
                Assert.Equal(Noise(10000, 1), region.GetCompound(31, 31));

                // Rewriting 3,4 with 9000 random bytes needs more room than its small first
                // version, and chunk 31,31 must still read back unchanged.
                Write(region, 3, 4, Noise(9000, 2));
                Assert.Equal(Noise(9000, 2), region.GetCompound(3, 4));
                Assert.Equal(Noise(10000, 1), region.GetCompound(31, 31));
            }
            Assert.Equal(0, new FileInfo(path).Length % 4096);
        }

        [Fact]
        public void GzipChunkIsRead()
        {
            var plain = new MemoryStream();
            NBTFile.SaveToStream(plain, new NBTTagCompound { { "g", "zip" } });
            var gz = new MemoryStream();
            using (var zip = new GZipStream(gz, CompressionMode.Compress))
            {
                var nbt = plain.ToArray();
                zip.Write(nbt, 0, nbt.Length);
            }
            var data = gz.ToArray();

            var file = new byte[4096 * 3];
            // The header entry for chunk x 1, z 2 sits at (1 + 2 * 32) * 4 = 260. Its first three
            // bytes are the sector offset, here 2, and the last byte is the sector count, 1.
            file[(1 + 2 * 32) * 4 + 2] = 2;
            file[(1 + 2 * 32) * 4 + 3] = 1;
            // The big-endian length at byte 8192 (sector 2) counts the compression-type byte plus
            // the gzip data; type 1 at byte 8196 marks gzip.
            var length = BitConverter.GetBytes(data.Length + 1);
            Array.Reverse(length);
            length.CopyTo(file, 8192);
            file[8196] = 1;
            data.CopyTo(file, 8197);
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, file);

            using (var region = new RegionFile(path))
            {
                Assert.Equal("zip", region.GetCompound(1, 2).GetString("g"));
            }
        }

        [Fact]
        public void SectionKeepsHighBlockIdsAndNibbles()
        {
            var section = new ExtendedBlockStorage(0, true);
            section.SetBlockByExtId(3, 2, 5, 300);
            section.SetExtBlockMetadata(3, 2, 5, 9);
            section.SetExtBlockMetadata(2, 2, 5, 6);
            section.SetExtBlocklightValue(15, 15, 15, 14);

            Assert.Equal(300, section.GetBlockByExtId(3, 2, 5));
            Assert.Equal(9, section.GetExtBlockMetadata(3, 2, 5));
            Assert.Equal(6, section.GetExtBlockMetadata(2, 2, 5));
            // Index (y << 8) | (z << 4) | x gives 595 for 3,2,5 and 594 for 2,2,5, both in byte
            // 297. The odd index takes the high nibble, so 9 and 6 pack as 0x96.
            Assert.Equal(0x96, section.BlockMetadataArray.Data[595 >> 1]);
            Assert.Equal(14, section.GetExtBlocklightValue(15, 15, 15));
            // 4096 nibbles pack into 2048 bytes.
            Assert.Equal(2048, section.SkylightArray.Data.Length);
        }
    }
}
