/*
 * Base for block-attached entities whose position and id live in one NBT compound rather than in
 * fields. The coordinate properties read and write that compound through GetPosition and
 * SetPosition, adding keys on demand. ReadFromNBT and WriteToNBT copy the coordinates between it
 * and an outside compound, and subclasses extend both with their own keys. Equality and hashing
 * depend on the coordinates, so changing them alters an instance's hash after it has been stored.
 */
using SilverNBTLibrary.Data;

namespace SilverNBTLibrary.World
{
    public class TileEntity
    {
        private NBTTagCompound tag;

        private string _id;

        /// <summary>
        /// Template with zero coordinates and an empty id, cloned by the parameterless constructor.
        /// </summary>
        public static NBTTagCompound TagCompoundBase = new NBTTagCompound {
            new NBTTagInt("x", 0),
            new NBTTagInt("y", 0),
            new NBTTagInt("z", 0),
            new NBTTagString("id", ""),
        };

        public NBTTagCompound NBTData
        {
            get { return tag; }
            set { tag = value; }
        }


        /// <summary>
        /// The x coordinate for this TileEntity instance.
        /// </summary>
        public int XCoord
        {
            get { return GetPosition("x"); }
            set { SetPosition("x", value); }
        }

        /// <summary>
        /// The y coordinate for this TileEntity instance.
        /// </summary>
        public int YCoord {
            get { return GetPosition("y"); }
            set { SetPosition("y", value); }
        }

        /// <summary>
        /// The z coordinate for this TileEntity instance.
        /// </summary>
        public int ZCoord {
            get { return GetPosition("z"); }
            set { SetPosition("z", value); }
        }

        public string Id {
            get { return _id; }
        }

        public TileEntity(NBTTagCompound nbt)
        {
            // A missing id is added to the cloned tag, not to nbt, and Id then reads as an empty
            // string.
            tag = (NBTTagCompound)nbt.Clone();
            if (nbt.ContainsKey("id")) {
                _id = nbt.GetString("id");
            }
            else {
                tag.Add("id", "");
                _id = "";
            }
        }

        public TileEntity()
        {
            tag = (NBTTagCompound)TagCompoundBase.Clone();
            _id = "";
        }

        /// <summary>
        /// Reads a tile entity from NBT.
        /// </summary>
        internal virtual void ReadFromNBT(NBTTagCompound compound)
        {
            // Coordinates go into the held tag rather than into fields, creating the keys if they
            // are absent.
            XCoord = compound.GetInt("x");
            YCoord = compound.GetInt("y");
            ZCoord = compound.GetInt("z");
        }

        /// <summary>
        /// Writes a tile entity to NBT.
        /// </summary>
        internal virtual void WriteToNBT(NBTTagCompound compound)
        {
            compound.Add("x", XCoord);
            compound.Add("y", YCoord);
            compound.Add("z", ZCoord);
        }

        /// <summary>
        /// Hash Code based on location
        /// </summary>
        public override int GetHashCode()
        {
            // Multiplication and addition bind tighter than ^, so X=1, Y=2, Z=3 gives (16 + 512) ^
            // 3 = 531.
            return XCoord * 16 + YCoord * 16*16 ^ ZCoord;
        }

        /// <summary>
        /// check for the same instance with a location and ID
        /// </summary>
        public override bool Equals(object obj)
        {
            var e = obj as TileEntity;

            // Ids are compared only when both are non-null, so a null id matches any id at the
            // same position.
            return e != null &&
                   (e.XCoord == XCoord && e.YCoord == YCoord && e.ZCoord == ZCoord &&
                   (Id == null || e.Id == null || Id == e.Id));
        }

        public override string ToString()
        {
            return string.Format("{0}({1},{2},{3})", Id, XCoord, YCoord, ZCoord);
        }

        /// <summary>
        /// Even a read changes the tag: a missing key is first inserted with the default value.
        /// </summary>
        protected int GetPosition(string str, int defalutValue = 0) {
            if (!tag.ContainsKey(str)) {
                tag.Add(str, defalutValue);
            }
            return tag.GetInt(str);
        }

        /// <summary>
        /// An existing key must hold an NBTTagInt; otherwise the as cast yields null and setting
        /// Value throws a NullReferenceException.
        /// </summary>
        protected void SetPosition(string str, int value) {
            if (!tag.ContainsKey(str)) {
                tag.Add(str, value);
            }
            else {
                (tag[str] as NBTTagInt).Value = value;
            }
        }
    }
}
