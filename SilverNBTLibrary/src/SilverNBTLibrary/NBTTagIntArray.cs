/*
 * Represents an NBT int array tag (id 11) that wraps an int[]. The binary form is a 32-bit count
 * followed by each element, written and read through StreamHelper; the JSON and ToString forms are
 * bracketed, comma-separated lists. Constructors that take an array keep the caller's reference,
 * while the copy constructor and Clone make a separate array. Value, the indexer and the explicit
 * conversion all expose the stored array itself. Equality compares name and elements, while the
 * hash uses only the name length and the element count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace SilverNBTLibrary
{
    /// <summary>
    /// int型の配列を表すクラスです
    /// </summary>
    [System.Xml.Serialization.XmlRoot("tagIntArray")]
    public class NBTTagIntArray : NBTBase
    {
        /// <summary>
        /// Null after the parameterless or name-only constructor until Value is set. Before then,
        /// members that read its Length throw NullReferenceException.
        /// </summary>
        int[] _value;
        /// <summary>
        /// Int32型の配列を取得または設定します
        /// </summary>
        [System.Xml.Serialization.XmlElement("item")]
        public int[] Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// 新規のインスタンスを初期化します
        /// </summary>
        public NBTTagIntArray() { }

        /// <summary>
        /// 新規のインスタンスを初期化します
        /// </summary>
        /// <param name="name">名称</param>
        public NBTTagIntArray(string name) : base(name) { }

        /// <summary>
        /// 新規のインスタンスを初期化します
        /// </summary>
        /// <param name="value">Int32の配列</param>
        public NBTTagIntArray(Int32[] value)
            : base("")
        {
            _value = value;
        }

        /// <summary>
        /// このインスタンスを複製します。命名の変更はコピー先の状態に依存します
        /// </summary>
        /// <param name="original">複製元</param>
        public NBTTagIntArray(NBTTagIntArray original)
            : base(original.Name)
        {
            // The array is copied element by element, so later changes to either tag stay
            // separate. original.Value must not be null.
            this.Name = original.Name;
            this._value = new int[original.Value.Length];
            Array.Copy(original.Value, this._value, this._value.Length);
        }

        /// <summary>
        /// 新規のインスタンスを初期化します
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="value">Int32の配列</param>
        public NBTTagIntArray(string name, Int32[] value)
            : base(name)
        {
            // The caller's array is kept, not copied.
            _value = value;
        }

        /// <summary>
        /// byteの識別子を返します
        /// </summary>
        /// <returns></returns>
        public override byte GetId()
        {
            return 11;
        }

        /// <summary>
        /// Int32の配列を返します
        /// </summary>
        /// <returns></returns>
        [Obsolete("Valueプロパティを使用してください")]
        public override object GetResult()
        {
            return _value;
        }

        /// <summary>
        /// データを書き込みます
        /// </summary>
        /// <param name="bw"></param>
        public override void WriteData(System.IO.BinaryWriter bw)
        {
            //配列要素数を先頭に書き込む
            StreamHelper.WriteHelper(bw, _value.Length);
            //ペイロード書き込み
            for (int i = 0; i < _value.Length; i++)
            {
                // For [5, 7], the stream receives the count 2 followed by 5 and then 7.
                StreamHelper.WriteHelper(bw, _value[i]);
            }
        }

        /// <summary>
        /// データを読み込みます
        /// </summary>
        /// <param name="br"></param>
        public override void LoadData(System.IO.BinaryReader br)
        {
            //配列要素数をデシリアライズ
            int length = StreamHelper.ReadInt32Helper(br);
            // A negative count is rejected with NBTException before anything is allocated.
            if (length < 0)
            {
                throw new NBTException("Invalid array length: " + length);
            }

            // Capacity is capped at 1024, so a large count read from the stream does not reserve
            // memory up front; the list grows only as elements are actually read.
            var items = new List<int>(Math.Min(length, 1024));

            //ペイロードデシリアライズ
            for (int i = 0; i < length; i++)
            {
                items.Add(StreamHelper.ReadInt32Helper(br));
            }

            // The old array is replaced only after every element has been read, so a read that
            // throws leaves the previous value in place.
            _value = items.ToArray();
        }

        /// <summary>
        /// Int32の配列が渡された場合のみ値を設定します
        /// </summary>
        /// <param name="obj">設定する値</param>
        /// <returns></returns>
        [Obsolete("Valueプロパティを使用してください")]
        public override bool SetValue(object obj)
        {
            if (obj is int[])
            {
                // Keeps the passed array itself. Any other type, including a List<int>, returns
                // false.
                _value = (int[])obj;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 現在のインスタンスの要素数を取得します
        /// </summary>
        public int Length
        {
            get { return _value.Length; }
        }

        /// <summary>
        /// []演算子の実体。Valueプロパティを使用してください。
        /// </summary>
        /// <param name="index">要素番号</param>
        /// <returns>要素の値</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        public int Get(int index)
        {
            return _value[index];
        }

        /// <summary>
        /// []演算子の実体。Valueプロパティを使用してください。
        /// </summary>
        /// <param name="index">要素番号</param>
        /// <param name="value">設定する値</param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        public bool Set(int index, object value)
        {
            int t;
            // Parses the text form of value; a non-integer returns false, while an index out of
            // range still throws after a successful parse.
            if (int.TryParse(value.ToString(), out t))
            {
                _value[index] = t;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Value[index]と同じ
        /// </summary>
        /// <param name="index">要素番号</param>
        /// <returns></returns>
        public int this[int index]
        {
            get
            {
                return _value[index];
            }
            set
            {
                // Writes straight into the stored array, which may be shared with whoever supplied
                // it or read it through Value.
                _value[index] = value;
            }
        }

        /// <summary>
        /// このオブジェクトのJSON形式の文字列表現を書き込みます
        /// </summary>
        public override void WriteText(StringBuilder sb, Serialization.JsonOptions ops)
        {
            if (Name != null && Name.Length > 0)
            {
                sb.Append(ops.GetKeyStr(Name));
            }

            // With UseArrayIndex set, each element is prefixed by its position: [5, 7] becomes
            // [0:5,1:7] after the key text, and [5,7] otherwise.
            sb.Append("[");
            for (int i = 0; i < _value.Length; i++)
            {
                //要素番号
                if (ops.UseArrayIndex)
                {
                    sb.Append(i);
                    sb.Append(":");
                }
                sb.Append(_value[i]);
                if (i != _value.Length - 1)
                {
                    sb.Append(",");
                }
            }
            sb.Append("]");
        }

        /// <summary>
        /// このオブジェクトのディープコピーを返します
        /// </summary>
        /// <returns></returns>
        public override NBTBase Clone()
        {
            return new NBTTagIntArray(this);
        }

        public override int GetHashCode()
        {
            if (Name != null)
            {
                // Example: name "a" with two elements gives 1 ^ 2 = 3. Tags that Equals treats as
                // equal share name length and count, so their hashes match.
                return Name.Length ^ _value.Length;
            }
            return _value.Length;
        }

        public override bool Equals(object obj)
        {
            NBTTagIntArray tag = obj as NBTTagIntArray;
            if (tag != null)
            {
                // SequenceEqual compares element by element, so two separate arrays with the same
                // contents count as equal.
                return tag.Value.SequenceEqual(this.Value) && tag.Name == Name;
            }
            return false;
        }

        /// <summary>
        /// 文字列記述
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Unlike WriteText, the name is always shown and no indexes are added, for example
            // "a:[5,7]"; an empty array gives "a:[]".
            var sb = new StringBuilder(Name + ":[");
            for (int i = 0; i < _value.Length; i++)
            {
                sb.Append(_value[i]);
                if (i != _value.Length - 1)
                {
                    sb.Append(",");
                }
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// NBTTagIntArrayからInt32配列への明示的な変換
        /// </summary>
        /// <param name="tag"></param>
        /// <returns>変換後のInt32配列</returns>
        public static explicit operator Int32[](NBTTagIntArray tag)
        {
            // Returns the stored array itself, so changes made through the result change the tag.
            return tag.Value;
        }
    }

}
