/*
 * Base type for every NBT tag: each subclass supplies its id, binary payload read and write, text
 * output and Clone, while this class holds the name, the parent link and the shared id tables.
 * Named tags are written as an id byte, then the name, then the payload. ReadNamedTag reads them
 * back in that order, using CreateNewTag to pick the subclass from the id before LoadData fills
 * it. The id returned by GetId indexes the TagNames and TagTypes arrays, so ids 0 to 12 are the
 * valid range. Owner links let GetPath and Rename walk up to the containing compound or list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using SilverNBTLibrary;
using System.ComponentModel;
using SilverNBTLibrary.Serialization;

namespace SilverNBTLibrary
{
    /// <summary>
    /// NBTTagを表現す型です。
    /// </summary>
    public abstract class NBTBase : ICloneable
    {
        /// <summary>
        /// ライブラリのバージョンです
        /// </summary>
        public const string SilverNBTLibraryVersion = "Anvil";

        /// <summary>
        /// 各NBTタグのIDです。
        /// </summary>
        public const byte END = 0, INT = 3, FLOAT = 5, DOUBLE = 6, LIST = 9, COMPOUND = 10;

        /// <summary>
        /// NBTTagList.ListTagTypeに指定するタグのIDです。
        /// </summary>
        public static class NBTTypes
        {
            /// <summary>
            /// Same value as the DOUBLE constant above.
            /// </summary>
            public const byte NBTTagDouble = 6;
        }

        /// <summary>
        /// IdからTagの名前を参照する配列です。
        /// </summary>
        private static string[] _tagNames = new string[]
        {
            "TAG_End",
            "TAG_Byte",
            "TAG_Short",
            "TAG_Int",
            "TAG_Long",
            "TAG_Float",
            "TAG_Double",
            "TAG_Byte_Array",
            "TAG_String",
            "TAG_List",
            "TAG_Compound",
            "TAG_Int_Array",
            "TAG_Long_Array"
        };

        /// <summary>
        /// Idから型を参照するための配列です。
        /// </summary>
        private static NBTTagType[] _tagTypes = new NBTTagType[]
        {
            NBTTagType.TAG_End, NBTTagType.TAG_Byte, NBTTagType.TAG_Short, 
            NBTTagType.TAG_Int, NBTTagType.TAG_Long, NBTTagType.TAG_Float, 
            NBTTagType.TAG_Double, NBTTagType.TAG_Byte_Array, NBTTagType.TAG_String, 
            NBTTagType.TAG_List, NBTTagType.TAG_Compound, NBTTagType.TAG_Int_Array, 
            NBTTagType.LongArray
        };

        /// <summary>
        /// id順に並べたNBTタグの名前を取得します。
        /// </summary>
        [XmlIgnore]
        public static string[] TagNames
        {
            // Returns the shared array itself, so writing into it changes TagTypeName for every
            // tag.
            get { return _tagNames; }
        }

        /// <summary>
        /// id順に並べたNBTタグの特別列挙型を返します。
        /// </summary>
        [XmlIgnore]
        public static NBTTagType[] TagTypes
        {
            // Shared the same way as TagNames; the entry at each index is the type for that id.
            get { return _tagTypes; }
        }

        /// <summary>
        /// この要素の親要素です。
        /// </summary>
        internal NBTBase _owner;

        /// <summary>
        /// 名前を保持する要素
        /// </summary>
        private string _name = string.Empty;

        /// <summary>
        /// このNBTタグのIDを返します。
        /// </summary>
        /// <returns>このNBTタグのID</returns>
        public abstract byte GetId();

        /// <summary>
        /// この要素の親要素を取得します。
        /// 親要素がない場合はnullを返します。
        /// </summary>
        [XmlIgnore]
        public virtual NBTBase Owner
        {
            // Null for a tag that is not inside a compound or list.
            get { return _owner; }
        }

        /// <summary>
        /// このNBTタグの名前を取得、設定します。
        /// </summary>
        [XmlAttribute("key")]
        public virtual string Name
        {
            get { return _name; }
            set
            {
                // Null is turned into an empty string, so this setter never leaves the name null.
                if (value == null)
                {
                    _name = string.Empty;
                    return;
                }
                _name = value;
            }
        }

        /// <summary>
        /// このNBTタグの特別列挙型を取得します。
        /// </summary>
        [XmlIgnore]
        public virtual NBTTagType TagType
        {
            get
            {
                // An id outside 0 to 12 throws IndexOutOfRangeException here.
                return TagTypes[GetId()];
            }
        }

        /// <summary>
        /// このNBTタグの型の名前を取得します。
        /// </summary>
        [XmlIgnore]
        public virtual string TagTypeName
        {
            get
            {
                return TagNames[GetId()];
            }
        }

        /// <summary>
        /// 新しいNBTタグを作成します。
        /// </summary>
        public NBTBase()
        {
            // Sets the name through the property; together with the field initializer it is empty
            // either way.
            Name = "";
        }
        /// <summary>
        /// 名前を指定して新しいNBTタグを作成します。
        /// </summary>
        public NBTBase(string name)
        {
            // A null name falls back to "", as the setter would also do.
            if(name != null)
                Name = name;
            else
                Name = "";
        }

        /// <summary>
        /// 取得します。
        /// </summary>
        /// <returns>取得する値</returns>
        [Obsolete("Valueプロパティを使用してください")]
        public virtual object GetResult()
        {
            // Default for tag types with no value; subclasses that hold a value override it.
            return null;
        }

        /// <summary>
        /// 値を設定します。
        /// Valueプロパティがある場合はそちらを優先して使用する。
        /// </summary>
        /// <param name="obj">入れる値</param>
        /// <returns>成功したかどうかを返却</returns>
        [Obsolete("Valueプロパティを使用してください")]
        public virtual bool SetValue(object obj)
        {
            // False means this tag type took no value.
            return false;
        }

        /// <summary>
        /// 指定したストリームに名前付きタグを書き込みます。
        /// </summary>
        /// <param name="tag">書き込むタグ</param>
        /// <param name="bw">書き込むストリーム</param>
        public static void WriteNamedTag(NBTBase tag, BinaryWriter bw)
        {
            // The id byte comes first even for an End tag, which has no name or payload.
            StreamHelper.WriteHelper(bw, tag.GetId());
            if (tag.GetId() == END)
            {
                return;
            }
            // The name comes before the payload; ReadNamedTag depends on this order.
            StreamHelper.WriteHelper(bw, tag.Name);
            tag.WriteData(bw);
        }

        /// <summary>
        /// 名前を設定します。
        /// Nameプロパティを使用してください。
        /// </summary>
        /// <param name="name">名前</param>
        /// <returns>このNBTタグのインスタンス</returns>
        [Obsolete]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NBTBase SetName(string name)
        {
            // Same null handling as the Name setter; returning this allows chained calls.
            if (name == null)
            {

                Name = string.Empty;
            }
            else
            {
                Name = name;
            }

            return this;
        }

        /// <summary>
        /// idに対応する新しいタグを作ります
        /// </summary>
        /// <param name="type">id</param>
        /// <param name="name">名前</param>
        /// <returns></returns>
        public static NBTBase CreateNewTag(byte type, string name)
        {
            if(name == null)
            {
                name = string.Empty;
            }

            // An End tag carries no name, so the name argument is not used for it.
            if(type == 0)
            {
                return new NBTTagEnd();
            }
            else if(type == 1)
            {
                return new NBTTagByte(name);
            }
            else if(type == 2)
            {
                return new NBTTagShort(name);
            }
            else if(type == 3)
            {
                return new NBTTagInt(name);
            }
            else if(type == 4)
            {
                return new NBTTagLong(name);
            }
            else if(type == 5)
            {
                return new NBTTagFloat(name);
            }
            else if(type == 6)
            {
                return new NBTTagDouble(name);
            }
            else if(type == 7)
            {
                return new NBTTagByteArray(name);
            }
            else if(type == 8)
            {
                return new NBTTagString(name);
            }
            else if(type == 9)
            {
                return new NBTTagList(name);
            }
            else if(type == 10)
            {
                return new NBTTagCompound(name);
            }

            else if (type == 11)
            {
                return new NBTTagIntArray(name);
            }
            else if (type == 12)
            {
                return new NBTTagLongArray(name);
            }
            
            
            // Ids above 12 have no tag class and yield null.
            return null;
        }

        /// <summary>
        /// ストリームから名前付きタグを読み込みます
        /// </summary>
        /// <param name="br">ストリーム</param>
        /// <returns>NBTタグ</returns>
        public static NBTBase ReadNamedTag(BinaryReader br)
        {
            // The type byte decides the rest: 0 means an End tag with no name to read.
            byte btype = StreamHelper.ReadByteHelper(br);

            if(btype == 0)
            {
                return new NBTTagEnd();
            }
            string name = StreamHelper.ReadStringHelper(br);
            // An unknown id makes CreateNewTag return null, and the next line then throws
            // NullReferenceException, so malformed input surfaces as that exception.
            NBTBase tag = CreateNewTag(btype, name);
            tag.LoadData(br);
            return tag;
        }

        /// <summary>
        /// このNBTTagの名前を取得します
        /// </summary>
        /// <returns>このNBTタグの名前</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        public string GetTagName()
        {
            return TagNames[GetId()];
        }

        /// <summary>
        /// このNBTタグの特別列挙型を返します。
        /// </summary>
        /// <returns>このNBTタグの特別列挙型</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        public NBTTagType GetTagType()
        {
            return TagTypes[GetId()];
        }

        /// <summary>
        /// ICloneableインターフェースのメソッドです。
        /// このインスタンスの複製を返します。
        /// </summary>
        /// <returns></returns>
        object ICloneable.Clone()
        {
            // The explicit interface method forwards to the abstract Clone, so callers through
            // ICloneable get the subclass's own copy.
            return Clone();
        }

        /// <summary>
        /// 文字列化する 継承クラスはオーバーライドする
        /// </summary>
        /// <returns>文字列化したもの</returns>
        public override string ToString()
        {
            // Shown only when a subclass does not override ToString.
            return string.Format("[{0}] {1}:{2}", TagTypeName, Name, "ABSTRACT_CLASS_NBT_BASE");
        }

        /// <summary>
        /// NBTTagのパスを返します。
        /// 親NBTTagから名前をセパレータで結合します
        /// </summary>
        /// <returns>NBTTagのパス</returns>
        public string GetPath()
        {
            // Builds the path from the owners' names only; the tag's own name is left out.
            // Example: for a tag b inside a compound a inside an unnamed root, the first step
            // gives "/a" and the next gives "/" + "" + "/a", so the result is "//a". A tag with no
            // owner gives "".
            string path = "";
            NBTBase p = this;
            while (p != null)
            {
                if (p.Owner == null)
                {
                    break;
                }
                path = "/" + p.Owner.Name + path;
                p = p.Owner;
            }
            return path;
        }

        /// <summary>
        /// このNBTタグの名前を変更します。
        /// Nameプロパティにアクセス可能な場合はそちらから行ってください。
        /// </summary>
        /// <param name="newName">新しい名前</param>
        /// <returns>名前変更に成功した場合はtrue。失敗した場合はfalse</returns>
        public bool Rename(string newName)
        {
            // Works only under an owner: a tag with no owner, or whose owner is neither a compound
            // nor a list, returns false.
            if (Owner != null)
            {
                NBTTagCompound tc = Owner as NBTTagCompound;
                if (tc != null)
                {
                    // Fails when the compound already holds a key equal to newName, including when
                    // newName is the current name.
                    if (!tc.ContainsKey(newName))
                    {
                        NBTBase b = this;
                        // The tag is removed under the old name and added back under the new one,
                        // so the compound's key and the tag's Name stay the same string.
                        tc.Remove(Name);
                        b.Name = newName;
                        tc.Add(newName, b);
                        return true;
                    }
                    return false;
                }
                NBTTagList tl = Owner as NBTTagList;
                if (tl != null)
                {
                    // A list does not key its elements by name, so only the name changes.
                    Name = newName;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// NBTTagのハッシュを取得します。
        /// </summary>
        /// <returns>ハッシュ</returns>
        public override int GetHashCode()
        {
            // Only the name length and the id are used, so tags of one type whose names have the
            // same length get the same hash; example: "Count" (length 5) on an id-1 tag gives 5 ^
            // 2 = 7.
            if (Name != null)
            {
                return Name.Length ^ (GetId() + 1);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 指定したストリームにNBTデータを書きこみます。
        /// </summary>
        /// <param name="bw">データを書きこむストリーム</param>
        public abstract void WriteData(BinaryWriter bw);
        /// <summary>
        /// 指定したストリームからNBTデータを読み込みます。
        /// </summary>
        /// <param name="br">データを読みこむストリーム</param>
        public abstract void LoadData(BinaryReader br);
        /// <summary>
        /// このインスタンスをテキスト形式で書き込みを行います。
        /// </summary>
        /// <param name="sb">書き込む</param>
        public abstract void WriteText(StringBuilder sb, JsonOptions ops);
        /// <summary>
        /// Each subclass returns its own copy; ICloneable.Clone above forwards here.
        /// </summary>
        public abstract NBTBase Clone();
    }
}
