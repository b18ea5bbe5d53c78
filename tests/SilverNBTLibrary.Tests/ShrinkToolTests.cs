/*
 * Drives the ShrinkTool window without user input. Options are set by finding controls by name,
 * and a file drop is simulated by invoking the form's private drop handler through reflection with
 * a one-file FileDrop payload. Each test writes a schematic or structure file into its own
 * temporary folder and drops it. It then loads the file the tool writes beside the input, named as
 * the input plus "shurinked" with the chosen output extension, and checks the armor stand entities
 * it contains.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ShrinkTool;
using SilverNBTLibrary;
using SilverNBTLibrary.NBTAccess;
using SilverNBTLibrary.Structure;
using Xunit;

namespace SilverNBTLibrary.Tests
{
    public class ShrinkToolTests
    {
        private static void Pick(Form1 form, string name, bool value)
        {
            // Single throws unless exactly one control, searched through all nested controls, has
            // this name.
            var control = form.Controls.Find(name, true).Single();
            if (control is RadioButton radio)
            {
                radio.Checked = value;
            }
            else
            {
                ((CheckBox)control).Checked = value;
            }
        }

        private static void Drop(Form1 form, string path)
        {
            var data = new DataObject(DataFormats.FileDrop, new[] { path });
            var args = new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
            // The handler is private, so it is looked up by name; renaming it in the form breaks
            // these tests.
            typeof(Form1).GetMethod("panel1_DragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, args });
        }

        private static string TempFile(string name)
        {
            // The output is named after the input, so a fresh random folder keeps it apart from
            // other runs.
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        [Fact]
        public void WindowOpensWithItsOptions()
        {
            using (var form = new Form1())
            {
                form.Show();
                Assert.Equal("ShrinkTool", form.Text);
                Assert.True(((RadioButton)form.Controls.Find("radioHandheld", true).Single()).Checked);
                Assert.True(((CheckBox)form.Controls.Find("checkInvisible", true).Single()).Checked);
                Assert.True(((RadioButton)form.Controls.Find("radioStructureBlock", true).Single()).Checked);
                Assert.True(form.Controls.Find("panel1", true).Single().AllowDrop);
            }
        }

        [Fact]
        public void SchematicDropWritesHandheldStandsAsStructure()
        {
            var input = TempFile("house.schematic");
            var schematic = new Schematic(3, 1, 1);
            // Two separated blocks yield two armor stands; the stand at index 1 carries the second
            // block's metadata 3 as its item Damage.
            schematic.SetBlock(0, 0, 0, 35, 14);
            schematic.SetBlock(2, 0, 0, 1, 3);
            NBTFile.SaveToFile(input, schematic.SaveToNBT());

            using (var form = new Form1())
            {
                Drop(form, input);
            }

            var root = NBTFile.LoadFromFile(Path.Combine(Path.GetDirectoryName(input), "houseshurinked.nbt"));
            // The structure output keeps no blocks at all; each block is represented only by a
            // stand entity.
            Assert.Equal(0, ((NBTTagList)root["palette"]).Count);
            Assert.Equal(0, ((NBTTagList)root["blocks"]).Count);
            var output = StructureTemplate.LoadFromNBT(root);
            Assert.Equal(2, output.Entities.Count);
            var stand = output.Entities[1];
            Assert.Equal("minecraft:armor_stand", stand.GetString("id"));
            Assert.Equal(1, stand.GetByte("Invisible"));
            var item = ((NBTTagList)stand["HandItems"]).GetCompound(0);
            Assert.Equal("minecraft:stone", item.GetString("id"));
            Assert.Equal(3, item.GetShort("Damage"));
            var pos = (NBTTagList)stand["Pos"];
            Assert.Equal(0.99, pos.GetDouble(0), 6);
            Assert.Equal(-0.4675 * 0.37, pos.GetDouble(1), 6);
            Assert.Equal(0.25, pos.GetDouble(2), 6);
            // The handheld option puts the block in the first hand slot and leaves Small unset.
            Assert.False(stand.ContainsKey("Small"));
        }

        [Fact]
        public void StructureDropWritesSmallHeadStandsAsSchematic()
        {
            var input = TempFile("tower.nbt");
            var template = new StructureTemplate(1, 2, 1);
            template.SetBlock(0, 0, 0, 144, 1);
            // The air block at y 1 produces no stand, so exactly one stand is expected.
            template.SetBlock(0, 1, 0, 0);
            NBTFile.SaveToFile(input, template.SaveToNBT());

            using (var form = new Form1())
            {
                Pick(form, "radioSmallHead", true);
                Pick(form, "checkInvisible", false);
                Pick(form, "radioSchematic", true);
                Drop(form, input);
            }

            var output = Schematic.LoadFromNBT(NBTFile.LoadFromFile(Path.Combine(Path.GetDirectoryName(input), "towershurinked.schematic")));
            var stand = output.Entities.Cast<NBTTagCompound>().Single();
            Assert.Equal(0, stand.GetByte("Invisible"));
            Assert.Equal(1, stand.GetByte("Small"));
            // The head option places the item in armor slot 3.
            var head = ((NBTTagList)stand["ArmorItems"]).GetCompound(3);
            Assert.Equal("minecraft:skull", head.GetString("id"));
            Assert.Equal(1, head.GetShort("Damage"));
            Assert.Equal(-0.4675 * 0.465, ((NBTTagList)stand["Pos"]).GetDouble(1), 6);
        }

        [Fact]
        public void OnlySurfaceDropsTheHiddenCenterOfACube()
        {
            var input = TempFile("cube.schematic");
            var schematic = new Schematic(3, 3, 3);
            for (var x = 0; x < 3; x++)
                for (var y = 0; y < 3; y++)
                    for (var z = 0; z < 3; z++)
                        schematic.SetBlock(x, y, z, 1);
            NBTFile.SaveToFile(input, schematic.SaveToNBT());

            using (var form = new Form1())
            {
                Pick(form, "checkOnlySurface", true);
                Drop(form, input);
            }

            var output = StructureTemplate.LoadFromNBT(NBTFile.LoadFromFile(Path.Combine(Path.GetDirectoryName(input), "cubeshurinked.nbt")));
            // A 3 by 3 by 3 cube has 27 blocks; only the center touches no air, so 26 stands
            // remain.
            Assert.Equal(26, output.Entities.Count);
        }
    }
}
