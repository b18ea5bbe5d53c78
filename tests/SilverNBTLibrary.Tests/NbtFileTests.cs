/*
 * Exercises the binary NBT format and the helpers built on it. A tree with every tag type is saved
 * gzip-compressed to a file and uncompressed to a stream and must load back equal. Exact bytes and
 * a bad array length are checked, and the XML form is inspected. Further tests round-trip plain
 * classes, a struct and a list of objects through NBTSerializer, walk nested tags with Search, and
 * read and write ItemStack fields through a compound.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SilverNBTLibrary;
using SilverNBTLibrary.Data;
using SilverNBTLibrary.NBTAccess;
using SilverNBTLibrary.Serialization;
using Xunit;

namespace SilverNBTLibrary.Tests
{
    public class NbtFileTests
    {
        /// <summary>
        /// The byte 200 lies above sbyte range, so its signed view is 200 - 256 = -56, as checked
        /// after loading.
        /// </summary>
        internal static NBTTagCompound EveryType()
        {
            var nested = new NBTTagCompound();
            nested.Add("s", "text");
            var list = new NBTTagList();
            list.Add(new NBTTagDouble(1.5));
            list.Add(new NBTTagDouble(-2));
            return new NBTTagCompound("root")
            {
                { "byte", (byte)200 },
                { "short", (short)-300 },
                { "int", 123456 },
                { "long", 1L << 40 },
                { "float", 0.25f },
                { "double", 3.5 },
                { "bytes", new byte[] { 1, 255 } },
                { "string", "é日本" },
                { "list", list },
                { "compound", nested },
                { "ints", new[] { -1, 7 } },
                new NBTTagLongArray("longs", new[] { long.MinValue, 5L }),
            };
        }

        [Fact]
        public void SavedTreeLoadsBackEqual_GzipFileAndPlainStream()
        {
            var root = EveryType();
            // Rename returns true and moves the tag to the new key, so saving must use the renamed
            // key.
            Assert.True(root["int"].Rename("number"));
            Assert.False(root.ContainsKey("int"));
            var path = Path.GetTempFileName();
            NBTFile.SaveToFile(path, root);
            // 0x1f 0x8b is the gzip header, showing that SaveToFile compresses.
            Assert.Equal(new byte[] { 0x1f, 0x8b }, File.ReadAllBytes(path).Take(2));
            Assert.Equal(123456, NBTFile.LoadFromFile(path).GetInt("number"));
            Assert.Equal(root, NBTFile.LoadFromFile(path));

            var ms = new MemoryStream();
            NBTFile.SaveToStream(ms, root);
            var loaded = NBTFile.LoadFromStream(new MemoryStream(ms.ToArray()));
            Assert.Equal(root, loaded);
            Assert.Equal(-56, loaded.GetTagByte("byte").SignedValue);
            Assert.Equal(new[] { long.MinValue, 5L }, ((NBTTagLongArray)loaded["longs"]).Value);
        }

        [Fact]
        public void PlainFileIsBigEndian()
        {
            var ms = new MemoryStream();
            NBTFile.SaveToStream(ms, new NBTTagCompound { { "a", 1 } });
            // Bytes: 0x0A compound tag, 0x0000 empty root name, 0x03 int tag, 0x0001 name length,
            // 0x61 'a', 0x00000001 the value with its high byte first, 0x00 end of compound.
            Assert.Equal(new byte[] { 0x0A, 0x00, 0x00, 0x03, 0x00, 0x01, 0x61, 0x00, 0x00, 0x00, 0x01, 0x00 }, ms.ToArray());
        }

        [Fact]
        public void NegativeArrayLengthThrows()
        {
            // Same layout with a byte array tag (0x07) named "b" whose length field 0xFFFFFFFE is
            // -2 as a signed int; loading must throw an NBTException.
            var data = new byte[] { 0x0A, 0, 0, 0x07, 0, 1, 0x62, 0xFF, 0xFF, 0xFF, 0xFE, 0 };
            Assert.Throws<NBTException>(() => NBTFile.LoadFromStream(new MemoryStream(data), false));
        }

        [Fact]
        public void ToXmlHoldsLongByteArrayAndNestedList()
        {
            var inner = new NBTTagList();
            inner.Add(new NBTTagInt(42));
            var outer = new NBTTagList();
            outer.Add(inner);
            var root = new NBTTagCompound { { "big", 1234567890123L }, { "bytes", new byte[] { 9, 8 } }, { "nested", outer } };

            var xml = NBTFile.ToXml(root);

            Assert.Contains("<tag xsi:type=\"tagLong\" key=\"big\" value=\"1234567890123\" />", xml);
            // "CQg=" is the Base64 form of the bytes 9 and 8, so byte arrays are written as Base64
            // items.
            Assert.Contains("<item>CQg=</item>", xml);
            // The inner list's int has no name, so its key attribute is empty.
            Assert.Contains("<tag xsi:type=\"tagInt\" key=\"\" value=\"42\" />", xml);
            var serializer = new XmlSerializer(typeof(NBTTagCompound));
            // Both a self-closing element and one holding only whitespace must deserialize to an
            // empty compound.
            Assert.Empty((NBTTagCompound)serializer.Deserialize(new StringReader("<tagCompound />")));
            Assert.Empty((NBTTagCompound)serializer.Deserialize(new StringReader("<tagCompound>\n</tagCompound>")));
        }

        public class Inner
        {
            public string Label { get; set; }
        }

        public class Sample
        {
            public int Number { get; set; }
            public string Text { get; set; }
            public bool Flag { get; set; }
            public byte[] Bytes { get; set; }
            public List<int> Values { get; set; }
            public Dictionary<string, int> Scores { get; set; }
            public Inner Child { get; set; }
        }

        public struct Point
        {
            public int X { get; set; }
            public bool Flag { get; set; }
            public char Mark { get; set; }
            public Inner Child { get; set; }
        }

        [Fact]
        public void SerializerRoundTripsAClass()
        {
            var serializer = new NBTSerializer<Sample>();
            var sample = new Sample { Number = 5, Text = "hi", Flag = true, Bytes = new byte[] { 3, 4 }, Values = new List<int> { 1, 2, 3 }, Scores = new Dictionary<string, int> { { "a", 7 } }, Child = new Inner { Label = "in" } };

            // The class is serialized under the name "sample" and cast to a compound for saving.
            // It is then read back after a binary round trip, so each property kind passes through
            // real NBT tags.
            var tag = serializer.Serialize(sample, "sample");
            var ms = new MemoryStream();
            NBTFile.SaveToStream(ms, (NBTTagCompound)tag);
            var back = serializer.Deserialize(NBTFile.LoadFromStream(new MemoryStream(ms.ToArray())));

            Assert.Equal(5, back.Number);
            Assert.Equal("hi", back.Text);
            Assert.True(back.Flag);
            Assert.Equal(new byte[] { 3, 4 }, back.Bytes);
            Assert.Equal(new List<int> { 1, 2, 3 }, back.Values);
            Assert.Equal(new Dictionary<string, int> { { "a", 7 } }, back.Scores);
            Assert.Equal("in", back.Child.Label);

            var points = new NBTSerializer<Point>();
            // A struct with a bool, a char and a nested class is serialized without a name and
            // read straight back.
            var point = points.Deserialize(points.Serialize(new Point { X = 2, Flag = true, Mark = 'm', Child = new Inner { Label = "p" } }));
            Assert.Equal(2, point.X);
            Assert.True(point.Flag);
            Assert.Equal('m', point.Mark);
            Assert.Equal("p", point.Child.Label);
        }

        public class Holder
        {
            public List<Inner> Items { get; set; }
        }

        [Fact]
        public void SerializerReadsAListOfObjectsBack()
        {
            var serializer = new NBTSerializer<Holder>();
            var holder = new Holder { Items = new List<Inner> { new Inner { Label = "a" }, new Inner { Label = "b" } } };

            var back = serializer.Deserialize(serializer.Serialize(holder, "holder"));

            Assert.Equal(new[] { "a", "b" }, back.Items.Select(i => i.Label));
        }

        [Fact]
        public void SearchFindsTagsInNestedCompoundsAndLists()
        {
            var inList = new NBTTagCompound { { "deep", 3 } };
            var list = new NBTTagList();
            list.Add(inList);
            var root = new NBTTagCompound { { "top", 1 }, { "child", new NBTTagCompound { { "mid", 2 }, { "name", "x" } } }, { "list", list } };

            // Search descends into nested compounds and into compounds inside lists, yielding the
            // ints in order 1, 2, 3; the string tag is skipped by type.
            var found = root.Search<NBTTagInt>().Select(t => t.Value).ToList();
            Assert.Equal(new[] { 1, 2, 3 }, found);
            // With both flags false, only the top-level int is returned.
            Assert.Equal(new[] { 1 }, root.GetSearch<NBTTagInt>(t => true, false, false).Select(t => t.Value));
            Assert.Equal(3, list.GetCompound(0).GetInt("deep"));
        }

        [Fact]
        public void ItemStackReadsAndWritesNbt()
        {
            var stack = ItemStack.FromNBT(new NBTTagCompound { { "id", (short)276 }, { "Count", (byte)3 }, { "Damage", (short)-5 } });
            Assert.Equal(276, stack.ItemID);
            Assert.Equal(3, stack.StackSize);
            // A negative Damage of -5 is read as ItemDamage 0.
            Assert.Equal(0, stack.ItemDamage);
            // The source has no "tag" compound, so there is no display name.
            Assert.Null(stack.DisplayName);

            stack.DisplayName = "Blade";
            var tag = stack.WriteToNBT(new NBTTagCompound());
            // The name is written under tag, then display, then Name.
            Assert.Equal("Blade", tag.GetCompound("tag").GetCompound("display").GetString("Name"));
            Assert.Equal("Blade", ItemStack.FromNBT(tag).DisplayName);
        }

        [Fact]
        public void ItemStackRenamesAndWritesBackIntoItsCompound()
        {
            var compound = new NBTTagCompound { { "id", (short)276 }, { "Count", (byte)3 }, { "Damage", (short)1 } };
            var stack = ItemStack.FromNBT(compound);
            stack.DisplayName = "Blade";
            // Setting the name twice and writing into the source compound must leave only the
            // latest name and replace Count and Damage in place.
            stack.DisplayName = "Edge";
            stack.StackSize = 2;
            stack.ItemDamage = 7;

            stack.WriteToNBT(compound);

            Assert.Equal("Edge", compound.GetCompound("tag").GetCompound("display").GetString("Name"));
            Assert.Equal(2, compound.GetByte("Count"));
            Assert.Equal(7, compound.GetShort("Damage"));
        }
    }
}
