/*
 * Loads a furnace's three item slots, burn time, cook time and optional custom name from an NBT
 * compound, on top of the base coordinates. Items are placed by the Slot byte stored in each list
 * entry, not by their order in the list.
 */
using SilverNBTLibrary.Data;

namespace SilverNBTLibrary.World.TileEntities
{
    internal class TileEntityFurnace : TileEntity
    {
        private ItemStack[] _items;

        private string _customName;

        private int _burnTime;

        private int _cookTime;

        public string TileID
        {
            get { return "Furnace"; }
        }

        public int BurnTime
        {
            get { return _burnTime; }
            set { _burnTime = value; }
        }

        public int CookTime
        {
            get { return _cookTime; }
            set { _cookTime = value; }
        }

        public string CustomName
        {
            get { return _customName; }
            set { _customName = value; }
        }

        /// <summary>
        /// ItemStack[] of this furnace.
        /// Slot0: Source
        /// Slot1: FUEL
        /// Slot2: Result (unable to put in, auto detach)
        /// </summary>
        public ItemStack[] Inventory
        {
            get { return _items; }
            set { _items = value; }
        }

        internal override void ReadFromNBT(NBTTagCompound compound)
        {
            base.ReadFromNBT(compound);
            // Without an Items list the method returns here, so the burn time, cook time and name
            // are left unread as well.
            var list = compound["Items"] as NBTTagList;
            if (list == null)
            {
                return;
            }
            // A fresh three-slot array replaces any earlier inventory, and slots absent from the
            // list stay null.
            _items = new ItemStack[3];

            for (var i = 0; i < list.Count; i++)
            {
                var nbttagcompound = list[i] as NBTTagCompound;
                var b = nbttagcompound.GetByte("Slot");

                // Entries whose Slot byte falls outside 0 to 2, such as 5, are skipped rather than
                // stored.
                if (b >= 0 && b < _items.Length)
                {
                    _items[b] = ItemStack.FromNBT(nbttagcompound);
                }
            }
            // Both times are read as short tags and widened to int.
            _burnTime = compound.GetShort("BurnTime");
            _cookTime = compound.GetShort("CookTime");

            if (compound.ContainsKey("CustomName", NBTTagType.TAG_String))
            {
                _customName = compound.GetString("CustomName");
            }
        }

        internal override void WriteToNBT(NBTTagCompound compound)
        {
            base.WriteToNBT(compound);
        }
    }
}
