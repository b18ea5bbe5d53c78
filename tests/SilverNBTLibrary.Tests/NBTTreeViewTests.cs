/*
 * Checks that an NBTTreeView shows one node per tag of the compound it is given, with child nodes
 * for compounds and lists. Adding a tag to that compound afterwards must add a node without
 * setting NBTTag again.
 */
using System.Linq;
using System.Windows.Forms;
using SilverNBTLibrary.Controls;
using Xunit;

namespace SilverNBTLibrary.Tests
{
    public class NBTTreeViewTests
    {
        [Fact]
        public void ViewShowsTheCompoundAndRedrawsOnAdd()
        {
            var list = new NBTTagList();
            list.Add(new NBTTagInt(7));
            var root = new NBTTagCompound
            {
                { "hp", (short)20 },
                { "child", new NBTTagCompound { { "name", "x" } } },
                { "list", list },
                new NBTTagLongArray("longs", new[] { 1L }),
            };

            using (var view = new NBTTreeView())
            {
                view.NBTTag = root;

                var nodes = view.Nodes.Cast<TreeNode>().ToList();
                Assert.Equal(new[] { "hp:20s", "child", "list", "longs:[1]" }, nodes.Select(n => n.Text));
                // The expected indexes equal the NBT type ids (short 2, compound 10, list 9,
                // string 8, int 3, byte array 7), while the long array gets 0.
                Assert.Equal(new[] { 2, 10, 9, 0 }, nodes.Select(n => n.ImageIndex));
                Assert.Equal(10, nodes[1].SelectedImageIndex);
                Assert.Equal("name:\"x\"", nodes[1].Nodes[0].Text);
                Assert.Equal(8, nodes[1].Nodes[0].ImageIndex);
                Assert.Equal(":7", nodes[2].Nodes[0].Text);
                Assert.Equal(3, nodes[2].Nodes[0].ImageIndex);

                root.Add("bytes", new byte[] { 1 });
                Assert.Equal(5, view.Nodes.Count);
                Assert.Equal(7, view.Nodes[4].ImageIndex);
            }
        }
    }
}
