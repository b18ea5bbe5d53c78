/*
 * Holds one item's id, damage, stack size and optional tag compound, and moves them to and from an
 * NBT compound under the keys "id", "Count", "Damage" and "tag". FromNBT builds an empty stack
 * through the private constructor and fills it with ReadFromNBT, while WriteToNBT does the reverse
 * and overwrites those keys in the caller's compound. The tag compound is shared by DisplayName,
 * HasNBTTag, WriteToNBT and Clone. DisplayName reads and writes the "Name" string inside the
 * "display" child of that compound. Damage is kept non-negative both through the property and when
 * reading.
 */
using System;
using System.Text;
using SilverNBTLibrary;

namespace SilverNBTLibrary.Data
{
    /// <summary>
    /// アイテムごとのNBT
    /// MinecraftForgeを参考にし、NBT対応
    /// </summary>
    public class ItemStack : ICloneable
    {
        private int _stackSize;

        private int _itemDamage;

        private int _itemId;
        
        private NBTTagCompound _itemTagCompound;

        /// <summary>
        /// アイテムのNBTタグ。
        /// Displayタグも格納されている。
        /// </summary>
        public NBTTagCompound TagCompound
        {
            get { return _itemTagCompound; }
            set { _itemTagCompound = value; }
        }

        /// <summary>
        /// アイテムのスタック数
        /// </summary>
        public int StackSize
        {
            get { return _stackSize; }
            set { _stackSize = value; }
        }
   
        /// <summary>
        /// アイテムのID
        /// </summary>
        public int ItemID
        {
            get { return _itemId; }
            set { _itemId = value; }
        }

        /// <summary>
        /// アイテムのダメージ値（またはアイテムのメタデータ）
        /// </summary>
        public int ItemDamage
        {
            get { return _itemDamage; }
            set
            {
                if (value < 0)
                {
                    // Negative damage is stored as 0, so setting -3 reads back 0; there is no
                    // upper bound.
                    value = 0;
                }
                _itemDamage = value;
            }
        }
       
        /// <summary>
        /// アイテムのカスタム表示名
        /// NBTにアクセスし返却、代入を行う。
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Returns null when there is no tag compound, no "display" compound, or no "Name"
                // string inside it; each level is checked before it is read.
                if (_itemTagCompound != null)
                {
                    if (_itemTagCompound.ContainsKey("display", NBTTagType.TAG_Compound))
                    {
                        NBTTagCompound displayCompound = _itemTagCompound.GetCompound("display");
                        if (displayCompound != null)
                        {
                            if (displayCompound.ContainsKey("Name", NBTTagType.TAG_String))
                            {
                                return displayCompound.GetString("Name");
                            }
                        }
                    }
                }
                return null;
            }
            set
            {
                if (_itemTagCompound == null)
                {
                    // Setting a name on a stack with no tag creates the tag and its "display"
                    // child, so HasNBTTag returns true afterwards.
                    _itemTagCompound = new NBTTagCompound();
                }
                if (!_itemTagCompound.ContainsKey("display", NBTTagType.TAG_Compound))
                {
                    _itemTagCompound.Add("display", new NBTTagCompound());
                }
                // A new name replaces the old one.
                _itemTagCompound.GetCompound("display").Remove("Name");
                _itemTagCompound.GetCompound("display").Add("Name", value);
            }
        }

        /// <summary>
        /// ItemStackのコンストラクタ
        /// </summary>
        /// <param name="itemId">アイテムのID</param>
        /// <param name="damage">アイテムのダメージ値（デフォルトは0）</param>
        /// <param name="size">スタックサイズはデフォルトは1</param>
        public ItemStack(int itemId, int damage = 0, int size = 1)
        {
            _itemId = itemId;
            // Goes through the property rather than the field so a negative damage is clamped to
            // 0; the stack size is stored without any check.
            ItemDamage = damage;
            _stackSize = size;
        }

        private ItemStack() 
        {
            // Only FromNBT uses this constructor, and ReadFromNBT overwrites the size, so the 1
            // lasts only until then.
            _stackSize = 1;
        }

        /// <summary>
        /// NBTタグコンパウンドの内容からアイテムを作成。
        /// </summary>
        /// <param name="compound">アイテムNBT</param>
        /// <returns>アイテム</returns>
        public static ItemStack FromNBT(NBTTagCompound compound)
        {
            ItemStack istack = new ItemStack();
            istack.ReadFromNBT(compound);
            return istack;
        }

        /// <summary>
        /// この関数はアイテムの情報をタグコンパウンドに書き出し、既存の同名の情報を上書きします。
        /// </summary>
        /// <param name="compound">アイテムの情報が書かれるタグコンパウンド</param>
        /// <returns>この関数は情報が書かれたタグコンパウンドを戻り値として返します。</returns>
        public NBTTagCompound WriteToNBT(NBTTagCompound compound)
        {
            // Each key is removed before it is added so an existing entry of the same name is
            // replaced.
            compound.Remove("id");
            compound.Remove("Count");
            compound.Remove("Damage");
            // In the default unchecked context the casts keep only the low bits, so a stack size
            // of 300 is written as a byte of 44, and ids or damage above 32767 change as well.
            compound.Add("id", (short)_itemId);
            compound.Add("Count", (byte)_stackSize);
            compound.Add("Damage", (short)_itemDamage);
            // With no tag, any "tag" entry already in the compound is left as it was.
            if (_itemTagCompound != null)
            {
                compound.Remove("tag");
                // The stack's own compound object is passed to Add; no clone is made here.
                compound.Add("tag", _itemTagCompound);
            }
            return compound;
        }

        /// <summary>
        /// アイテムにNBTを読み込む
        /// </summary>
        /// <param name="compound"></param>
        public void ReadFromNBT(NBTTagCompound compound)
        {
            _itemId = compound.GetShort("id");
            _stackSize = compound.GetByte("Count");
            _itemDamage = compound.GetShort("Damage");
            // A negative short on disk, such as -1, is read as damage 0, matching the ItemDamage
            // setter.
            if (_itemDamage < 0)
            {
                _itemDamage = 0;
            }

            // When "tag" is absent or is not a compound, the previous tag compound is kept; on a
            // stack from FromNBT it stays null.
            if (compound.ContainsKey("tag", NBTTagType.TAG_Compound))
            {
                _itemTagCompound = compound.GetCompound("tag");
            }
        }

        /// <summary>
        /// このアイテムにNBTが含まれてるかを判定する
        /// </summary>
        /// <returns>含まれているかどうか</returns>
        public bool HasNBTTag()
        {
            return _itemTagCompound != null;
        }
        public object Clone()
        {
            ItemStack @is = new ItemStack(_itemId, _itemDamage, _stackSize);
            if (HasNBTTag())
            {
                // The tag compound is cloned through NBTBase.Clone and cast back, so edits to the
                // copy's tag do not reach this stack; the numeric fields go through the
                // constructor.
                @is._itemTagCompound = (NBTTagCompound)_itemTagCompound.Clone();
            }
            return @is;
        }

    }
}
