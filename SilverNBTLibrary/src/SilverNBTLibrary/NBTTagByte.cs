/*
 * Represents an NBT byte tag (id 1) holding one unsigned byte, with a signed view used for XML and
 * JSON. The value is written and read in binary through StreamHelper, compared and hashed together
 * with the name, and widened to the other numeric types through IPrimitiveAccess without sign
 * extension.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SilverNBTLibrary.NBTAccess;

namespace SilverNBTLibrary
{
    /// <summary>
    /// Byte型の値を持ったNBTTag値を表します
    /// </summary>
    [System.Xml.Serialization.XmlRoot("tagByte")]
    public class NBTTagByte : NBTBase, IPrimitiveAccess
    {
        /// <summary>
        /// Stored unsigned. SignedValue converts on every access, so Value and SignedValue always
        /// reflect the same byte.
        /// </summary>
        byte _value;

        /// <summary>
        /// Byteを取得または設定します
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public byte Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// SByteを取得または設定します
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("value")]
        public sbyte SignedValue
        {
            // XML uses this signed form, because the serializer ignores Value.
            get { return StreamHelper.ConvertToSbyte(_value); }
            set { _value = StreamHelper.ConvertToByte(value); }
        }
        /// <summary>
        /// 新規のインスタンスを初期化します。
        /// </summary>
        public NBTTagByte()
        {
            // Set explicitly here; the name-only constructor relies on the field's default of 0
            // instead.
            _value = 0;
        }

        /// <summary>
        /// 新規のインスタンスを初期化します
        /// </summary>
        /// <param name="name">名称</param>
        public NBTTagByte(string name)
            : base(name)
        {
        }

        /// <summary>
        /// 新規のインスタンスを初期化します
        /// </summary>
        /// <param name="value">値</param>
        public NBTTagByte(byte value)
            : base("")
        {
            // The name is empty, so WriteText writes no key for this tag.
            _value = value;
        }

        /// <summary>
        /// 新規のインスタンスを初期化します
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="value">値</param>
        public NBTTagByte(string name, byte value)
            : base(name)
        {
            _value = value;
        }

        /// <summary>
        /// 新規のインスタンスを初期化します
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="value">値</param>
        public NBTTagByte(string name, sbyte value)
            : base(name)
        {
            // The sbyte is mapped into the stored byte through StreamHelper, the reverse of the
            // SignedValue getter.
            _value = StreamHelper.ConvertToByte(value);
        }

        /// <summary>
        /// 新規のインスタンスを初期化します
        /// </summary>
        /// <param name="original">複製元</param>
        public NBTTagByte(NBTTagByte original)
            : this(original.Name, original.Value)
        {
        }

        /// <summary>
        /// byteの識別子を返します
        /// </summary>
        /// <returns></returns>
        public override byte GetId()
        {
            // NBTTreeView also uses id 1 to pick the byte icon, and WriteText passes it to
            // JsonOptions.GetDigit.
            return 1;
        }

        /// <summary>
        /// NBTTag値を返します
        /// </summary>
        /// <returns>NBTTag値</returns>
        [Obsolete("Valueプロパティを使用してください")]
        public override object GetResult()
        {
            return _value;
        }

        /// <summary>
        /// ペイロードを書き込みます
        /// </summary>
        /// <param name="bw">出力先BinaryWriter</param>
        public override void WriteData(BinaryWriter bw)
        {
            // Writes only the payload byte, with no id or name.
            StreamHelper.WriteHelper(bw, _value);
        }

        /// <summary>
        /// ペイロードを回復します
        /// </summary>
        /// <param name="br">入力元BinaryReader</param>
        public override void LoadData(BinaryReader br)
        {
            _value = StreamHelper.ReadByteHelper(br);
        }

        /// <summary>
        /// NBTTag値に値を設定します
        /// </summary>
        /// <param name="obj">設定する値</param>
        /// <returns>成功した場合はtrue、失敗した場合はfalse</returns>
        [Obsolete("Valueプロパティを使用してください")]
        public override bool SetValue(object obj)
        {
            byte val;
            // Parsing the text form accepts only 0 to 255. Input such as "-1" or "300" returns
            // false and leaves the stored byte unchanged, and a null obj throws.
            bool result = byte.TryParse(obj.ToString(), out val);
            if (result)
            {
                _value = val;
            }
            return result;
        }

        /// <summary>
        /// このオブジェクトのJSON形式の文字列表現を書き込みます
        /// </summary>
        public override void WriteText(StringBuilder sb, Serialization.JsonOptions ops)
        {
            if (this.Name != null && this.Name.Length > 0)
            {
                sb.Append(ops.GetKeyStr(this.Name));
            }
            // Written signed, unlike ToString, which shows the unsigned value with a B suffix.
            sb.Append(this.SignedValue);
            sb.Append(ops.GetDigit(this.GetId()));
        }

        /// <summary>
        /// このオブジェクトのディープコピーを返します
        /// </summary>
        /// <returns></returns>
        public override NBTBase Clone()
        {
            return new NBTTagByte(this);
        }

        public override int GetHashCode()
        {
            if (Name != null)
            {
                // Example: name "hp" and value 20 give 2 ^ 20 = 22. Tags that Equals treats as
                // equal share name and value, so they always get the same hash.
                return Name.Length ^ _value;
            }
            return _value;
        }

        public override bool Equals(object obj)
        {
            NBTTagByte tag = obj as NBTTagByte;
            if (tag != null)
            {
                // Only another NBTTagByte can be equal; a tag of another type holding the same
                // number is not.
                return tag.Value == this.Value && tag.Name == Name;
            }
            return false;
        }

        /// <summary>
        /// 文字列記述
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Name + ":" + _value + "B";
        }

        /// <summary>
        /// NBTTagByteからByteへの明示的な変換
        /// </summary>
        /// <param name="tag"></param>
        /// <returns>変換後のByte</returns>
        public static explicit operator byte(NBTTagByte tag)
        {
            return tag.Value;
        }

        /// <summary>
        /// NBTTagByteからSByteへの明示的な変換
        /// </summary>
        /// <param name="tag"></param>
        /// <returns>変換後のSByte</returns>
        public static explicit operator sbyte(NBTTagByte tag)
        {
            return tag.SignedValue;
        }



        /// <summary>
        /// The GetAs methods widen the unsigned byte, so a stored 200 reads as 200 and never as a
        /// negative number.
        /// </summary>
        public long GetAsLong()
        {
            return _value;
        }

        public int GetAsInt()
        {
            return _value;
        }

        public short GetAsShort()
        {
            return _value;
        }

        public byte GetAsByte()
        {
            return _value;
        }

        public double GetAsDouble()
        {
            return _value;
        }

        public float GetAsFloat()
        {
            return _value;
        }

    }
}
