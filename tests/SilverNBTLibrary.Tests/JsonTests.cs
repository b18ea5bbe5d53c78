/*
 * Checks the text form of NBT trees in both directions. One sample compound holding each value
 * kind is written with NBTFile.ToJson and must equal a fixed text. That text, and a variant with
 * indexed arrays and single quotes, are read back by both JsonEngine values into an equal tree.
 * Malformed input must fail with an NBTException whose message ends with the failing character
 * position. The Fuzzy engine is also shown to read unquoted words as strings.
 */
using System.Globalization;
using SilverNBTLibrary;
using SilverNBTLibrary.Serialization;
using Xunit;

namespace SilverNBTLibrary.Tests
{
    public class JsonTests
    {
        private static NBTTagCompound Sample()
        {
            var pos = new NBTTagList();
            pos.Add(new NBTTagDouble(1.5));
            pos.Add(new NBTTagDouble(2));
            return new NBTTagCompound
            {
                { "name", "a\"b" },
                { "hp", (short)20 },
                { "n", 3 },
                { "big", 5L },
                { "f", 0.5f },
                { "d", 2.0 },
                { "b", (sbyte)-1 },
                { "pos", pos },
                { "ints", new[] { 1, 2 } },
                { "bytes", new byte[] { 1, 254 } },
                { "c", new NBTTagCompound() },
            };
        }

        /// <summary>
        /// Each number carries its type suffix except int, which has none. The byte 254 prints as
        /// -2b because bytes are written signed, and the quote inside name is escaped with a
        /// backslash.
        /// </summary>
        private const string DefaultText =
            "{name:\"a\\\"b\",hp:20s,n:3,big:5L,f:0.5f,d:2d,b:-1b,pos:[1.5d,2d],ints:[1,2],bytes:[1b,-2b],c:{}}";

        [Fact]
        public void ToJsonWritesTheDefaultText()
        {
            Assert.Equal(DefaultText, NBTFile.ToJson(Sample()));
            Assert.Equal("pos:[1.5d,2d]", Sample()["pos"].ToString());

            var culture = CultureInfo.CurrentCulture;
            try
            {
                // German culture uses a comma as decimal separator, so this run fails if any float
                // or double is formatted with the current culture.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(DefaultText, NBTFile.ToJson(Sample()));
            }
            finally
            {
                // Restoring in finally keeps the changed culture from leaking into later code on
                // this thread.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ArrayIndexAndOtherQuotationAreWrittenAndReadBack()
        {
            var ops = new JsonOptions { UseArrayIndex = true, Quotation = "'" };
            var text = NBTFile.ToJson(Sample(), ops);

            // With a single quote as quotation, the double quote inside the value needs no escape.
            Assert.Contains("name:'a\"b',", text);
            Assert.Contains("pos:[0:1.5d,1:2d],ints:[0:1,1:2],bytes:[0:1b,1:-2b]", text);
            Assert.Equal(Sample(), NBTFile.FromJson(text));
            Assert.Equal(Sample(), NBTFile.FromJson(text, JsonEngine.Fuzzy));
        }

        [Theory]
        [InlineData(JsonEngine.Accurate)]
        [InlineData(JsonEngine.Fuzzy)]
        public void BothEnginesReadTheDefaultTextBack(JsonEngine engine)
        {
            // The leading space and trailing newline check that whitespace around the root is
            // skipped.
            var root = NBTFile.FromJson(" " + DefaultText + "\n", engine);

            Assert.Equal(Sample(), root);
            Assert.Equal(-1, root.GetTagByte("b").SignedValue);
            Assert.Equal(NBTBase.DOUBLE, ((NBTTagList)root["pos"]).ListTagType);
        }

        [Fact]
        public void BracketsBecomeArraysOrLists()
        {
            // Plain ints in brackets become an int array. An empty pair, suffixed numbers, strings
            // or compounds become a list of that element type, and list elements get an empty
            // name.
            var root = NBTFile.FromJson("{ 'odd key' : [ 1 , 2 ] , e:[], s:[2s,3s], l:[1L], q:[\"x\"], m:[{a:1},{}] }");

            Assert.Equal(new[] { 1, 2 }, root.GetIntArray("odd key"));
            Assert.Equal(0, ((NBTTagList)root["e"]).Count);
            Assert.Equal(2, ((NBTTagList)root["s"]).ListTagType);
            Assert.Equal(4, ((NBTTagList)root["l"]).ListTagType);
            Assert.Equal("x", ((NBTTagString)((NBTTagList)root["q"])[0]).Value);
            Assert.Equal("", ((NBTTagList)root["q"])[0].Name);
            Assert.Equal(1, ((NBTTagCompound)((NBTTagList)root["m"])[0]).GetInt("a"));
        }

        [Fact]
        public void LongArrayBeyondIntIsReadBack()
        {
            // Both values lie outside int range, so they must survive as longs on the round trip.
            var root = new NBTTagCompound { new NBTTagLongArray("l") { Value = new[] { long.MaxValue, -4294967296L } } };

            var back = NBTFile.FromJson(NBTFile.ToJson(root));

            Assert.Equal(new[] { long.MaxValue, -4294967296L }, ((NBTTagLongArray)back["l"]).Value);
        }

        /// <summary>
        /// Positions are zero-based character indexes. In "{a:stone}" the bare word starts at 3,
        /// unterminated text fails at the text length 9, and in "{a:[1,2s]}" the mixed list is
        /// rejected at 9, just after its closing bracket.
        /// </summary>
        [Theory]
        [InlineData("{a:stone}", 3)]
        [InlineData("{a:\"open}", 9)]
        [InlineData("{a 1}", 3)]
        [InlineData("{a:1,b:2", 8)]
        [InlineData("{a:[1,2}", 7)]
        [InlineData("{a:[1,2s]}", 9)]
        [InlineData("{a:1} x", 6)]
        public void AccurateRejectsMalformedTextAtItsPosition(string json, int position)
        {
            var e = Assert.Throws<NBTException>(() => NBTFile.FromJson(json));
            Assert.EndsWith("(position at : " + position + ")", e.Message);
        }

        [Fact]
        public void FuzzyReadsBareValuesAsStrings()
        {
            // The bare id keeps its colon, and the space-padded list item is trimmed to "a b".
            var root = NBTFile.FromJson("{id:minecraft:stone,Count:1b,tags:[ a b ]}", JsonEngine.Fuzzy);

            Assert.Equal("minecraft:stone", root.GetString("id"));
            Assert.Equal(1, root.GetByte("Count"));
            Assert.Equal("a b", ((NBTTagString)((NBTTagList)root["tags"])[0]).Value);
            Assert.Throws<NBTException>(() => NBTFile.FromJson("{id:}", JsonEngine.Fuzzy));
        }
    }
}
