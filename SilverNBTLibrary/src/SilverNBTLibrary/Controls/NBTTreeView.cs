/*
 * Shows an NBT compound as a WinForms tree and keeps the tree in step with the compound. Assigning
 * NBTTag subscribes to the compound's ValueChanged event and builds the nodes at once. Each later
 * change clears the tree and rebuilds it through CreateNode, which recurses into compound and list
 * children. Icons are cut from one sprite sheet in 16-pixel squares and kept in a static array
 * ordered by tag id, which each instance copies into its own ImageList.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace SilverNBTLibrary.Controls
{
    /// <summary>
    /// SilverNBTLibraryで提供されているNBTデータを扱うラッパーTreeView
    /// </summary>
    class NBTTreeView : TreeView
    {
        /// <summary>
        /// 画像の指定範囲を切り出します
        /// </summary>
        /// <param name="origin">切り出し元の画像</param>
        /// <param name="x">左上のX座標</param>
        /// <param name="y">左上のY座標</param>
        /// <param name="w">幅</param>
        /// <param name="h">高さ</param>
        /// <returns>切り出した画像</returns>
        static Bitmap GetTrimmedImage(Image origin, int x, int y, int w, int h)
        {
            // The rectangle must lie inside the sheet; Bitmap.Clone throws OutOfMemoryException
            // when it does not.
            var rect = new Rectangle(x, y, w, h);
            return ((Bitmap)origin).Clone(rect, origin.PixelFormat);
        }

        /// <summary>
        /// Static initializers run in text order, so the sheet has to be declared before the fields
        /// that cut it.
        /// </summary>
        static Image nbtImg = Properties.Resources.Nbtsheet;
        static Image tagNone = GetTrimmedImage(nbtImg, 16 * 3, 16 * 3, 16, 16);
        static Image tagByte = GetTrimmedImage(nbtImg, 0, 0, 16, 16);
        static Image tagDouble = GetTrimmedImage(nbtImg, 16, 0, 16, 16);
        static Image tagFloat = GetTrimmedImage(nbtImg, 16 * 2, 0, 16, 16);
        static Image tagInt = GetTrimmedImage(nbtImg, 16 * 3, 0, 16, 16);
        static Image tagLong = GetTrimmedImage(nbtImg, 0, 16, 16, 16);
        static Image tagShort = GetTrimmedImage(nbtImg, 16, 16, 16, 16);
        static Image tagString = GetTrimmedImage(nbtImg, 16 * 2, 16, 16, 16);
        static Image tagCompound = GetTrimmedImage(nbtImg, 16 * 3, 16, 16, 16);
        static Image tagByteArray = GetTrimmedImage(nbtImg, 0, 16 * 2, 16, 16);
        static Image tagIntArray = GetTrimmedImage(nbtImg, 16, 16 * 2, 16, 16);
        static Image tagList = GetTrimmedImage(nbtImg, 16 * 2, 16 * 2, 16, 16);
        /// <summary>
        /// The index equals the tag id: 0 none, 1 byte, 2 short, 3 int, 4 long, 5 float, 6 double,
        /// 7 byte array, 8 string, 9 list, 10 compound, 11 int array. The array must come after the
        /// icon fields, or it would hold nulls.
        /// </summary>
        static Image[] imgList = new Image[]
        { 
            tagNone, tagByte, tagShort, tagInt, tagLong, tagFloat, tagDouble, tagByteArray,
            tagString, tagList, tagCompound, tagIntArray
        };

        private NBTTagCompound nbt;

        public NBTTagCompound NBTTag
        {
            get { return nbt; }
            set
            {
                // Detach from the old compound first, so its changes stop rebuilding this view.
                if (nbt != null)
                {
                    nbt.ValueChanged -= Nbt_ValueChanged;
                }

                nbt = value;
                if (nbt == null)
                {
                    // Null clears the view.
                    Nodes.Clear();
                    return;
                }
                nbt.ValueChanged += Nbt_ValueChanged;
                // Build the nodes now rather than waiting for the first change.
                Nbt_ValueChanged(nbt, EventArgs.Empty);
            }
        }

        ImageList tagImgList = new ImageList();

        public NBTTreeView()
        {
            // The array copy is shallow, so every view shares the same Image objects.
            tagImgList.Images.AddRange((Image[])imgList.Clone());
            this.ImageList = tagImgList;
            this.ImageIndex = 0;
        }
        

        /// <summary>
        /// Rebuilds every node from the compound.
        /// </summary>
        void Nbt_ValueChanged(object sender, EventArgs e)
        {
            // A full rebuild drops any expanded or selected state the user had.
            Nodes.Clear();
            foreach (NBTBase tag in (IEnumerable<NBTBase>)nbt)
            {
                Nodes.Add(CreateNode(tag));
            }
        }

        /// <summary>
        /// A compound or list shows its name and holds a node per child; any other tag shows its
        /// ToString, such as "hp:20s". The icon is the tag id where the list has one.
        /// </summary>
        static TreeNode CreateNode(NBTBase tag)
        {
            var node = new TreeNode();
            int id = tag.GetId();
            // Ids past the end of the table fall back to icon 0. For example, id 11 maps to 11,
            // and id 12 maps to 0.
            node.ImageIndex = node.SelectedImageIndex = id < imgList.Length ? id : 0;
            // This conversion needs NBTTagList to be enumerable as NBTBase. Any other tag type
            // gives null here and becomes a leaf.
            var children = tag is NBTTagCompound ? (IEnumerable<NBTBase>)tag : tag as NBTTagList;
            if (children == null)
            {
                node.Text = tag.ToString();
                return node;
            }
            node.Text = tag.Name;
            foreach (NBTBase child in children)
            {
                node.Nodes.Add(CreateNode(child));
            }
            return node;
        }
    }
}
