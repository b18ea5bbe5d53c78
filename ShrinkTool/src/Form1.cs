/*
 * Converts dropped Minecraft schematic or structure-template files into armor stand entities, each
 * wearing or holding one block, which together form a scaled-down copy of the build. A drop on
 * panel1 loads each file in turn. Shrink then walks every block and asks GenArmorStand for one
 * entity per kept block, and the result is saved beside the source file. The convert type, the
 * surface-only and invisible options and the output format are read from the form's controls
 * during conversion, so changes apply to files dropped afterwards. IsNormal and CheckSolid provide
 * the surface-only test.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using SilverNBTLibrary;
using SilverNBTLibrary.Data;
using SilverNBTLibrary.Structure;

namespace ShrinkTool;

public class Form1 : Form
{
    private IContainer components;

    /// <summary>
    /// Its four radio buttons share one container, so only one convert type is checked at a time;
    /// Shrink and GenArmorStand branch on which one it is.
    /// </summary>
    private GroupBox groupBox1;

    private RadioButton radioSmallHandheld;

    private RadioButton radioHandheld;

    private RadioButton radioSmallHead;

    private RadioButton radioHead;

    private GroupBox groupBox2;

    /// <summary>
    /// When checked, Shrink drops every block that CheckSolid reports as fully enclosed.
    /// </summary>
    private CheckBox checkOnlySurface;

    private CheckBox checkInvisible;

    private GroupBox groupBox3;

    private RadioButton radioSchematic;

    /// <summary>
    /// When checked, output is a structure template saved with the .nbt extension; otherwise it is
    /// a schematic.
    /// </summary>
    private RadioButton radioStructureBlock;

    /// <summary>
    /// Drop target whose DragEnter and DragDrop handlers start every conversion.
    /// </summary>
    private Panel panel1;

    private Label label1;

    public Form1()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Only file drops get a copy effect; any other drag data gets None and is not accepted by the
    /// panel.
    /// </summary>
    private void panel1_DragEnter(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            e.Effect = DragDropEffects.Copy;
        }
        else
        {
            e.Effect = DragDropEffects.None;
        }
    }

    private void panel1_DragDrop(object sender, DragEventArgs e)
    {
        string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, false);
        // Returns without converting anything when the first dropped path is null or empty.
        if (string.IsNullOrEmpty(files[0]))
        {
            return;
        }
        StructualBase structure = null;
        for (int i = 0; i < files.Length; i++)
        {
            // Reset for each file so that a failed load leaves null and skips shrinking, rather
            // than reusing the previous file's structure.
            structure = null;
            // Output goes in the input's folder with the chosen extension, e.g.
            // C:\maps\house.schematic with Structure Block selected becomes
            // C:\maps\houseshurinked.nbt.
            string path = Path.GetDirectoryName(files[i]) + "\\" + Path.GetFileNameWithoutExtension(files[i]) + "shurinked." + (radioStructureBlock.Checked ? "nbt" : "schematic");
            // Only the exact lowercase .schematic ending loads as a schematic; any other file is
            // read as a structure template.
            if (files[i].EndsWith(".schematic"))
            {
                try
                {
                    structure = Schematic.LoadFromNBT(NBTFile.LoadFromFile(files[i]));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                try
                {
                    structure = StructureTemplate.LoadFromNBT(NBTFile.LoadFromFile(files[i]));
                    ((StructureTemplate)structure).DataVersion = 1139;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            // A load failure has already been shown to the user. A shrinking or saving failure is
            // shown too, and the remaining files continue.
            if (structure != null)
            {
                try
                {
                    StructualBase shrunk = Shrink(structure);
                    NBTFile.SaveToFile(path, shrunk.SaveToNBT(), true);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// Out-of-bounds positions and ids 0 and 217 return false; any other block is a solid
    /// neighbour and returns true.
    /// </summary>
    private bool IsNormal(int x, int y, int z, StructualBase sb)
    {
        if (x < 0 || y < 0 || z < 0 || x >= sb.Width || y >= sb.Height || z >= sb.Length)
        {
            return false;
        }
        int blockId = sb.GetBlockId(x, y, z);
        if (blockId == 0 || blockId == 217)
        {
            return false;
        }
        BlockData.GetInfo(blockId);
        return true;
    }

    /// <summary>
    /// Returns true only when all six face neighbours pass IsNormal. A block on the structure's
    /// outer face has an out-of-range neighbour, so it always returns false and is kept as surface.
    /// </summary>
    private bool CheckSolid(int x, int y, int z, StructualBase box)
    {
        bool above = IsNormal(x, y + 1, z, box);
        bool below = IsNormal(x, y - 1, z, box);
        bool left = IsNormal(x - 1, y, z, box);
        bool right = IsNormal(x + 1, y, z, box);
        bool back = IsNormal(x, y, z - 1, box);
        bool front = IsNormal(x, y, z + 1, box);
        if (above && below && left && right && back && front)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds one armor stand per block whose id is not 0 or 217, skipping enclosed blocks when the
    /// surface option is on, and tracks the largest entity coordinates to size the new container.
    /// No blocks are copied into that container; it holds only the entities.
    /// </summary>
    private StructualBase Shrink(StructualBase sb)
    {
        NBTTagList entities = new NBTTagList("Entities", NBTTagType.TAG_Compound);
        double maxX = 0.0;
        double maxY = 0.0;
        double maxZ = 0.0;
        for (int i = 0; i < sb.Width; i++)
        {
            for (int j = 0; j < sb.Height; j++)
            {
                for (int k = 0; k < sb.Length; k++)
                {
                    int blockId = sb.GetBlockId(i, j, k);
                    if (blockId == 0 || blockId == 217)
                    {
                        continue;
                    }
                    string fullName = BlockData.GetInfo(blockId).FullName;
                    double scaleX = 0.0;
                    double scaleY = 0.0;
                    double scaleZ = 0.0;
                    double offsetY = 0.0;
                    // Each convert type picks a scale, which sets the spacing between neighbouring
                    // stands, and a vertical offset; the skull block gets a slightly smaller head
                    // scale and offset.
                    if (radioHead.Checked)
                    {
                        scaleX = 0.625;
                        scaleZ = 0.625;
                        scaleY = 0.625;
                        offsetY = 1.75;
                        if (fullName == "minecraft:skull")
                        {
                            scaleX = 0.595;
                            scaleZ = 0.595;
                            scaleY = 0.595;
                            offsetY = 1.65;
                        }
                    }
                    else if (radioSmallHead.Checked)
                    {
                        scaleX = 0.465;
                        scaleZ = 0.465;
                        scaleY = 0.465;
                        offsetY = 0.4675;
                        if (i != 0)
                        {
                            scaleX = 0.4375;
                        }
                        if (k != 0)
                        {
                            scaleZ = 0.4375;
                        }
                    }
                    else if (radioHandheld.Checked)
                    {
                        scaleX = 0.37;
                        scaleZ = 0.37;
                        scaleY = 0.37;
                        offsetY = 0.4675;
                    }
                    else if (radioSmallHandheld.Checked)
                    {
                        scaleX = 0.188;
                        scaleZ = 0.188;
                        scaleY = 0.185;
                        offsetY = 0.4675;
                        if (i != 0)
                        {
                            scaleX = 0.185;
                        }
                        if (k != 0)
                        {
                            scaleZ = 0.185;
                        }
                    }
                    // For Handheld and block (2,4,0): x = 2*0.37+0.25 = 0.99, y = (4-0.4675)*0.37
                    // = 1.307025, z = 0.25. Low layers can go negative, e.g. Head at j=0 gives
                    // (0-1.75)*0.625 = -1.09375.
                    double x = i * scaleX + 0.25;
                    double y = (j - offsetY) * scaleY;
                    double z = k * scaleZ + 0.25;
                    bool keep = true;
                    if (checkOnlySurface.Checked)
                    {
                        // Keeps a block only when at least one neighbour is air, id 217 or outside
                        // the structure.
                        keep = !CheckSolid(i, j, k, sb);
                    }
                    if (keep)
                    {
                        entities.Add(GenArmorStand(i, j, k, x, y, z, fullName, sb.GetBlockMetadata(i, j, k)));
                        // The maxima start at 0, so negative coordinates never reduce the
                        // container size.
                        maxX = Math.Max(maxX, x);
                        maxY = Math.Max(maxY, y);
                        maxZ = Math.Max(maxZ, z);
                    }
                }
            }
        }
        if (radioStructureBlock.Checked)
        {
            // Each dimension is its maximum rounded up, with a floor of 1; maxX 0.99 gives width
            // 1, and an input with no kept blocks still yields a 1x1x1 container.
            StructureTemplate structureTemplate = new StructureTemplate(Math.Max(1, (int)Math.Ceiling(maxX)), Math.Max(1, (int)Math.Ceiling(maxY)), Math.Max(1, (int)Math.Ceiling(maxZ)));
            foreach (NBTTagCompound item in entities)
            {
                structureTemplate.Entities.Add(item);
            }
            return structureTemplate;
        }
        Schematic schematic = new Schematic(Math.Max(1, (int)Math.Ceiling(maxX)), Math.Max(1, (int)Math.Ceiling(maxY)), Math.Max(1, (int)Math.Ceiling(maxZ)));
        foreach (NBTTagCompound item in entities)
        {
            schematic.Entities.Add(item);
        }
        return schematic;
    }

    /// <summary>
    /// Returns a gravity-free, invulnerable, persistent armor stand placed at (k, l, m), invisible
    /// when that option is checked, that carries block with damage as its item Damage value.
    /// </summary>
    private NBTTagCompound GenArmorStand(int x, int y, int z, double k, double l, double m, string block, int damage)
    {
        NBTTagCompound armorStand = new NBTTagCompound();
        armorStand.Add("id", "minecraft:armor_stand");
        armorStand.Add("NoGravity", (byte)1);
        armorStand.Add("Invisible", (byte)(checkInvisible.Checked ? 1 : 0));
        armorStand.Add("PersistenceRequired", (byte)1);
        armorStand.Add("Invulnerable", (byte)1);
        NBTTagCompound item = new NBTTagCompound();
        // The convert-type radios are exclusive, so only one of these two branches runs and the
        // shared item compound is added to a single list.
        if (radioHandheld.Checked || radioSmallHandheld.Checked)
        {
            item.Add("id", block);
            item.Add("Damage", (short)damage);
            item.Add("Count", (byte)1);
            // The item goes in the first hand slot; the second slot stays an empty compound.
            armorStand.Add(new NBTTagList("HandItems", NBTTagType.TAG_Compound)
            {
                item,
                new NBTTagCompound()
            });
        }
        if (radioHead.Checked || radioSmallHead.Checked)
        {
            item.Add("id", block);
            item.Add("Damage", (short)damage);
            item.Add("Count", (byte)1);
            // Four slots are written and the item fills the last one, the head slot; the other
            // three are empty compounds.
            armorStand.Add(new NBTTagList("ArmorItems", NBTTagType.TAG_Compound)
            {
                new NBTTagCompound(),
                new NBTTagCompound(),
                new NBTTagCompound(),
                item
            });
        }
        NBTTagCompound pose = new NBTTagCompound("Pose");
        // Both small types set Small, and their spacing scales in Shrink are smaller than those of
        // the full-size types.
        if (radioSmallHead.Checked || radioSmallHandheld.Checked)
        {
            armorStand.Add("Small", (byte)1);
        }
        if (radioHandheld.Checked || radioSmallHandheld.Checked)
        {
            // The right-arm pose is written only for handheld types, so head types leave Pose
            // empty and keep the default stance.
            NBTTagList rightArm = new NBTTagList("RightArm", NBTTagType.TAG_Float);
            rightArm.Add(new NBTTagFloat(-14.05f));
            rightArm.Add(new NBTTagFloat(-46f));
            rightArm.Add(new NBTTagFloat(0f));
            pose.Add(rightArm);
        }
        armorStand.Add("Pose", pose);
        // Zero yaw and pitch make every stand face the same direction, so the held or worn blocks
        // line up.
        armorStand.Add(new NBTTagList("Rotation", NBTTagType.TAG_Float)
        {
            new NBTTagFloat(0f),
            new NBTTagFloat(0f)
        });
        NBTTagList position = new NBTTagList("Pos", NBTTagType.TAG_Double);
        position.Add(new NBTTagDouble(k));
        position.Add(new NBTTagDouble(l));
        position.Add(new NBTTagDouble(m));
        armorStand.Add(position);
        return armorStand;
    }

    /// <summary>
    /// The components container is disposed only on explicit disposal, and the base Form then
    /// releases its child controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Defaults are Handheld, Invisible on, surface-only off and Structure Block output, and panel1
    /// accepts drops through the two drag handlers.
    /// </summary>
    private void InitializeComponent()
    {
        groupBox1 = new System.Windows.Forms.GroupBox();
        radioHead = new System.Windows.Forms.RadioButton();
        radioSmallHead = new System.Windows.Forms.RadioButton();
        radioHandheld = new System.Windows.Forms.RadioButton();
        radioSmallHandheld = new System.Windows.Forms.RadioButton();
        groupBox2 = new System.Windows.Forms.GroupBox();
        checkInvisible = new System.Windows.Forms.CheckBox();
        checkOnlySurface = new System.Windows.Forms.CheckBox();
        groupBox3 = new System.Windows.Forms.GroupBox();
        radioStructureBlock = new System.Windows.Forms.RadioButton();
        radioSchematic = new System.Windows.Forms.RadioButton();
        panel1 = new System.Windows.Forms.Panel();
        label1 = new System.Windows.Forms.Label();
        groupBox1.SuspendLayout();
        groupBox2.SuspendLayout();
        groupBox3.SuspendLayout();
        panel1.SuspendLayout();
        SuspendLayout();
        groupBox1.Controls.Add(radioSmallHandheld);
        groupBox1.Controls.Add(radioHandheld);
        groupBox1.Controls.Add(radioSmallHead);
        groupBox1.Controls.Add(radioHead);
        groupBox1.Location = new System.Drawing.Point(12, 12);
        groupBox1.Name = "groupBox1";
        groupBox1.Size = new System.Drawing.Size(224, 66);
        groupBox1.TabIndex = 0;
        groupBox1.TabStop = false;
        groupBox1.Text = "Convert Type";
        radioHead.AutoSize = true;
        radioHead.Location = new System.Drawing.Point(6, 18);
        radioHead.Name = "radioHead";
        radioHead.Size = new System.Drawing.Size(49, 16);
        radioHead.TabIndex = 0;
        radioHead.Text = "Head";
        radioHead.UseVisualStyleBackColor = true;
        radioSmallHead.AutoSize = true;
        radioSmallHead.Location = new System.Drawing.Point(61, 18);
        radioSmallHead.Name = "radioSmallHead";
        radioSmallHead.Size = new System.Drawing.Size(81, 16);
        radioSmallHead.TabIndex = 1;
        radioSmallHead.Text = "Small Head";
        radioSmallHead.UseVisualStyleBackColor = true;
        radioHandheld.AutoSize = true;
        radioHandheld.Checked = true;
        radioHandheld.Location = new System.Drawing.Point(6, 40);
        radioHandheld.Name = "radioHandheld";
        radioHandheld.Size = new System.Drawing.Size(70, 16);
        radioHandheld.TabIndex = 2;
        radioHandheld.TabStop = true;
        radioHandheld.Text = "Handheld";
        radioHandheld.UseVisualStyleBackColor = true;
        radioSmallHandheld.AutoSize = true;
        radioSmallHandheld.Location = new System.Drawing.Point(82, 40);
        radioSmallHandheld.Name = "radioSmallHandheld";
        radioSmallHandheld.Size = new System.Drawing.Size(102, 16);
        radioSmallHandheld.TabIndex = 3;
        radioSmallHandheld.Text = "Small Handheld";
        radioSmallHandheld.UseVisualStyleBackColor = true;
        groupBox2.Controls.Add(checkOnlySurface);
        groupBox2.Controls.Add(checkInvisible);
        groupBox2.Location = new System.Drawing.Point(12, 84);
        groupBox2.Name = "groupBox2";
        groupBox2.Size = new System.Drawing.Size(224, 73);
        groupBox2.TabIndex = 1;
        groupBox2.TabStop = false;
        groupBox2.Text = "Options";
        checkInvisible.AutoSize = true;
        checkInvisible.Checked = true;
        checkInvisible.CheckState = System.Windows.Forms.CheckState.Checked;
        checkInvisible.Location = new System.Drawing.Point(6, 18);
        checkInvisible.Name = "checkInvisible";
        checkInvisible.Size = new System.Drawing.Size(66, 16);
        checkInvisible.TabIndex = 0;
        checkInvisible.Text = "Invisible";
        checkInvisible.UseVisualStyleBackColor = true;
        checkOnlySurface.AutoSize = true;
        checkOnlySurface.Location = new System.Drawing.Point(6, 40);
        checkOnlySurface.Name = "checkOnlySurface";
        checkOnlySurface.Size = new System.Drawing.Size(140, 16);
        checkOnlySurface.TabIndex = 1;
        checkOnlySurface.Text = "Lighten - Only surface";
        checkOnlySurface.UseVisualStyleBackColor = true;
        groupBox3.Controls.Add(radioSchematic);
        groupBox3.Controls.Add(radioStructureBlock);
        groupBox3.Location = new System.Drawing.Point(12, 163);
        groupBox3.Name = "groupBox3";
        groupBox3.Size = new System.Drawing.Size(224, 78);
        groupBox3.TabIndex = 2;
        groupBox3.TabStop = false;
        groupBox3.Text = "Output";
        radioStructureBlock.AutoSize = true;
        radioStructureBlock.Checked = true;
        radioStructureBlock.Location = new System.Drawing.Point(6, 18);
        radioStructureBlock.Name = "radioStructureBlock";
        radioStructureBlock.Size = new System.Drawing.Size(141, 16);
        radioStructureBlock.TabIndex = 0;
        radioStructureBlock.TabStop = true;
        radioStructureBlock.Text = "*.nbt - Structure Block";
        radioStructureBlock.UseVisualStyleBackColor = true;
        radioSchematic.AutoSize = true;
        radioSchematic.Location = new System.Drawing.Point(6, 40);
        radioSchematic.Name = "radioSchematic";
        radioSchematic.Size = new System.Drawing.Size(196, 16);
        radioSchematic.TabIndex = 1;
        radioSchematic.Text = "*.schematic - MC Edit and others";
        radioSchematic.UseVisualStyleBackColor = true;
        panel1.AllowDrop = true;
        panel1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        panel1.Controls.Add(label1);
        panel1.Location = new System.Drawing.Point(242, 12);
        panel1.Name = "panel1";
        panel1.Size = new System.Drawing.Size(288, 229);
        panel1.TabIndex = 3;
        panel1.DragDrop += new System.Windows.Forms.DragEventHandler(panel1_DragDrop);
        panel1.DragEnter += new System.Windows.Forms.DragEventHandler(panel1_DragEnter);
        label1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        label1.AutoSize = true;
        label1.Location = new System.Drawing.Point(79, 102);
        label1.Name = "label1";
        label1.Size = new System.Drawing.Size(123, 12);
        label1.TabIndex = 0;
        label1.Text = "Drag and drop your file";
        base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
        base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        base.ClientSize = new System.Drawing.Size(542, 253);
        base.Controls.Add(panel1);
        base.Controls.Add(groupBox3);
        base.Controls.Add(groupBox2);
        base.Controls.Add(groupBox1);
        base.Name = "Form1";
        base.Text = "ShrinkTool";
        groupBox1.ResumeLayout(false);
        groupBox1.PerformLayout();
        groupBox2.ResumeLayout(false);
        groupBox2.PerformLayout();
        groupBox3.ResumeLayout(false);
        groupBox3.PerformLayout();
        panel1.ResumeLayout(false);
        panel1.PerformLayout();
        ResumeLayout(false);
    }
}
