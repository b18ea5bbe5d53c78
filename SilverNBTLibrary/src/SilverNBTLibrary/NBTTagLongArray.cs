/*
 * NBT tag with id 12 that holds an array of 64-bit integers. The array is the only state besides
 * the inherited name. The value constructors, Value, the indexer and the explicit conversion all
 * hand out or take in the same array object, while the copy constructor and Clone make a new one.
 * LoadData reads an int32 count and then the values, checking the count against what a seekable
 * stream still holds; WriteData writes the count and the values through StreamHelper. The
 * parameterless and name-only constructors leave the array null until Value, SetValue or LoadData
 * sets it, and members that read its length need it set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Linq;
using SilverNBTLibrary.Serialization;
using System.Xml.Schema;

namespace SilverNBTLibrary
{
    /// <summary>
    /// long型配列を保持するNBTTagです。
    /// </summary>
    [XmlRoot("tagLongArray")]
    public class NBTTagLongArray : NBTBase
    {
        /// <summary>
        /// long型配列を保持する変数です
        /// </summary>
        private long[] _value;

        /// <summary>
        /// このタグの値を取得、設定します。
        /// </summary>
        [XmlElement("item")]
        public long[] Value
        {
            // Returns the stored array, so changes to its elements change this tag.
            get { return _value; }
            // Stores the given array as is, including null.
            set { _value = value; }
        }

        /// <summary>
        /// クラスを初期化します。
        /// </summary>
        public NBTTagLongArray()
            : base()
        {

        }
        /// <summary>
        /// 名前を指定し、クラスを初期化します。
        /// </summary>
        /// <param name="name">このタグの名前</param>
        public NBTTagLongArray(string name) : base(name) { }
        /// <summary>
        /// 値を指定し、クラスを初期化します。
        /// </summary>
        /// <param name="value">このタグの値</param>
        public NBTTagLongArray(long[] value) : base("") { _value = value; }
        /// <summary>
        /// 現在開いている要素を複製してクラスを初期化します。
        /// </summary>
        /// <param name="original"></param>
        public NBTTagLongArray(NBTTagLongArray original) : base(original.Name)
        {
            // Copies the elements into a new array, so the copy and the original no longer share
            // storage; a null value in the original throws here.
            Name = original.Name;
            _value = new long[original.Value.Length];
            Array.Copy(original.Value, _value, _value.Length);
        }
        /// <summary>
        /// 名前と値を指定し、クラスを初期化します。
        /// </summary>
        /// <param name="name">タグの名前</param>
        /// <param name="value">タグの値</param>
        public NBTTagLongArray(string name, long[] value) : base(name) { _value = value; }


        /// <summary>
        /// このタグのIdバイトを返します。
        /// </summary>
        /// <returns></returns>
        public override byte GetId()
        {
            // Matches index 12 of TagNames, "TAG_Long_Array".
            return 12;
        }
        /// <summary>
        /// このタグの値を取得します。
        /// </summary>
        /// <returns></returns>
        [Obsolete("Valueプロパティを使用してください")]
        public override object GetResult()
        {
            return _value;
        }

        /// <summary>
        /// このタグのデータを指定したストリームに書きこみます。
        /// </summary>
        /// <param name="bw">書きこむ先のストリーム</param>
        public override void WriteData(BinaryWriter bw)
        {
            // Count first, then each element, in the order LoadData reads them.
            StreamHelper.WriteHelper(bw, _value.Length);
            for (int n = 0; n < _value.Length; n++)
            {
                StreamHelper.WriteHelper(bw, _value[n]);
            }
        }
        /// <summary>
        /// このタグのデータを指定したストリームから読み込みます。
        /// </summary>
        /// <param name="br">書きこむ先のストリーム</param>
        public override void LoadData(BinaryReader br)
        {
            int count = StreamHelper.ReadInt32Helper(br);
            // A negative count is rejected before any allocation, so it never reaches the loop.
            if (count < 0)
            {
                throw new InvalidDataException("TAG_Long_Array length is negative.");
            }
            Stream stream = br.BaseStream;
            // The multiplication is done in long so a count near int.MaxValue does not overflow;
            // example: a count of 1000 needs 8000 bytes left. Streams that cannot seek skip this
            // check.
            if (stream != null && stream.CanSeek && stream.Length - stream.Position < (long)count * 8)
            {
                throw new EndOfStreamException("TAG_Long_Array length exceeds the remaining data.");
            }
            List<long> values = new List<long>();
            for (int n = 0; n < count; n++)
            {
                // Each value is read as two int32 halves, high first; the low half is taken as
                // uint so its sign bit does not fill the upper 32 bits. Example: high 1 and low -1
                // give (1 << 32) | 0xFFFFFFFF = 8589934591, whereas a signed low half would give
                // -1.
                long high = StreamHelper.ReadInt32Helper(br);
                uint low = (uint)StreamHelper.ReadInt32Helper(br);
                values.Add((high << 32) | low);
            }
            // _value is replaced only after every value has been read, so a read that throws
            // leaves the previous array in place.
            _value = values.ToArray();
        }
        /// <summary>
        /// 値をセットします。
        /// Valueプロパティがある場合はそちらを優先してください。
        /// </summary>
        /// <param name="obj">セットする値</param>
        /// <returns>成功かどうか</returns>
        [Obsolete("Valueプロパティを使用してください")]
        public override bool SetValue(object obj)
        {
            // Only a long[] is accepted; an int[] or a single long returns false and leaves the
            // value unchanged.
            if (obj is long[])
            {
                _value = (long[])obj;
                return true;
            }
            return false;
        }
        /// <summary>
        /// 値の長さを取得します。
        /// </summary>
        public int Length { get { return _value.Length; } }

        /// <summary>
        /// インデックスごとの該当する値を取得します。
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        public long Get(int index) { return _value[index]; }
        /// <summary>
        /// インデックスごとの該当する値を設定します
        /// (int型でパースできる値のみ)
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        public bool Set(int index, object value) 
        {
            int tmp;
            // The value's text must parse as an int, so 5000000000L is refused and returns false,
            // while the string "12" stores 12; a null value throws NullReferenceException.
            if(int.TryParse(value.ToString(), out tmp))
            {
                _value[index] = tmp;
                return true;
            }
            return false;
        }

        /// <summary>
        /// インデックスごとの該当する値を取得、設定します。
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public long this[int index]
        {
            // Bounds follow the array: an index outside it throws IndexOutOfRangeException.
            get { return _value[index]; }
            set { _value[index] = value; }
        }

        /// <summary>
        /// このタグの内容を指定したStringBuilderにテキスト形式で書き込みます。
        /// </summary>
        /// <param name="sb">タグの内容を書き込む先のStringBuilder</param>
        public override void WriteText(StringBuilder sb, JsonOptions ops)
        {
            // A tag with an empty name is written as the bare array, without a key.
            if (Name != null && Name.Length > 0)
            {
                sb.Append(ops.GetKeyStr(Name));
            }
            sb.Append(("["));
            for (int n = 0; n < _value.Length; n++)
            {
                // Example: values 7 and 9 give "[0:7,1:9]" with UseArrayIndex and "[7,9]" without
                // it.
                if (ops.UseArrayIndex)
                {
                    sb.Append(n);
                    sb.Append(":");
                }
                sb.Append(_value[n]);
                if (n != _value.Length - 1)
                {
                    sb.Append(",");
                }
            }
            sb.Append(("]"));
        }


        /// <summary>
        /// このタグの複製を返します。
        /// </summary>
        /// <returns>このタグの複製</returns>
        public override NBTBase Clone()
        {
            // The copy constructor gives the copy its own array.
            return new NBTTagLongArray(this);
        }

        /// <summary>
        /// ハッシュを取得します。
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            if (Name != null)
            {
                // Name length XOR element count. Tags that are equal share both, so they hash
                // alike, as Equals requires; example: the name "ids" with 5 values gives 3 ^ 5 =
                // 6.
                return Name.Length ^ _value.Length;
            }
            else
            {
                return _value.Length;
            }
        }
        /// <summary>
        /// 同等かどうかを判定します。
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            var o = obj as NBTTagLongArray;
            // Equal means the same name and the same elements in the same order; a null array on
            // either side makes SequenceEqual throw ArgumentNullException.
            return o != null && o.Value.SequenceEqual(Value) && o.Name == Name;
        }

        /// <summary>
        /// NBTTagLongArrayを文字列化します
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Ignores JsonOptions and always prints the name, so an unnamed tag gives ":[7,9]".
            StringBuilder sb = new StringBuilder(Name + ":[");
            for (int n = 0; n < _value.Length; n++)
            {
                sb.Append(_value[n]);
                if (n != _value.Length - 1)
                {
                    sb.Append(",");
                }
            }
            sb.Append("]");
            return sb.ToString();
        }
        /// <summary>
        /// 値を取得します。
        /// </summary>
        /// <param name="tag">値を取得するタグ</param>
        /// <returns>NBTTagLongArrayのValue</returns>
        public static explicit operator long[](NBTTagLongArray tag)
        {
            // Returns the internal array, not a copy; a null tag throws NullReferenceException.
            return tag.Value;
        }
    }
}
