/*
 * Wraps one 32-bit integer as an NBT INT tag. StreamHelper handles its binary form, and the value
 * also appears as an XML value attribute and as plain digits in JSON-like text. The GetAs methods
 * convert it to the other numeric types, narrowing by cast where the target is smaller.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using SilverNBTLibrary.Serialization;

namespace SilverNBTLibrary
{
	[XmlRoot("tagInt")]
    public class NBTTagInt : NBTBase
    {


        #region プロパティ
        /// <summary>
		/// intの内容を返します。
        /// </summary>
        [XmlAttribute("value")]
        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }
        #endregion

        #region プライベート変数
        private int _value;
        #endregion


		#region コンストラクタ
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public NBTTagInt():base(String.Empty){}

		/// <summary>
		/// Sets only the name; the value stays 0.
		/// </summary>
		public NBTTagInt(string name) : base(name) { }
		public NBTTagInt(Int32 value):base(String.Empty)
		{
			this._value = value;
		}
		/// <summary>
		/// Only the name and value are copied; the copy is not placed in any compound.
		/// </summary>
		public NBTTagInt(NBTTagInt original):this(original.Name, original.Value){}
		public NBTTagInt(String name, Int32 value) : base(name)
		{
			this._value = value;
		}
		#endregion

		//IDにTAG_Intを指定
		public override byte GetId(){return NBTBase.INT;}

		/// <summary>
		/// 値を返す
		/// </summary>
		/// <returns></returns>
		[Obsolete("Valueプロパティを使用してください")]
		public override object GetResult() { return _value; }
		//情報の出力
		public override void WriteData(BinaryWriter bw)
		{
			// StreamHelper decides byte order; LoadData must read with the matching Int32 helper.
			StreamHelper.WriteHelper(bw, _value);
		}
		//情報の入力
        public override void LoadData(BinaryReader br)
		{
			_value = StreamHelper.ReadInt32Helper(br);
		}
		/// <summary>
		/// 非推奨
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		[Obsolete("Valueプロパティを使用してください")]
		public override bool SetValue(object obj)
        {
			int intValue;
			// Int32.TryParse on obj.ToString(): text such as "12.5" or numbers out of Int32 range
			// fail and leave the value unchanged, and a null obj throws NullReferenceException.
			bool suc = Int32.TryParse(obj.ToString(), out intValue);
			if(suc)
                this._value = intValue;
			return suc;
        }

		public override void WriteText(StringBuilder sb, JsonOptions ops)
		{
			// 文字列の場合を尋ねます。
            if(this.Name != null && this.Name.Length > 0){
				sb.Append(ops.GetKeyStr(this.Name));
			}

			// No type suffix from ops is appended, unlike float and double, so the text shows the
			// bare number, e.g. 42.
			sb.Append(_value);
			//INTは見た目重視 数字は不要
		}
				#region 拡張した上で関連したメソッド

		//複製品
		public override NBTBase Clone()
		{
			return new NBTTagInt(this);
		}

        /// <summary>
        /// いい感じに比較
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
			if(this.Name != null){
            	// e.g. name "x" (length 1) with value 5 gives 1 ^ 5 = 4.
            	return this.Name.Length ^ this._value;
			}else{
				return this._value;
			}
        }
        /// <summary>
        /// 同値検査
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
			NBTTagInt other = obj as NBTTagInt;
				// Needs the same tag class, the same value and the same name.
				return other != null && other.Value == this.Value && other.Name == this.Name;
        }

		/// <summary>
		/// なんか上手く出力できなかった時に…
		/// </summary>
		/// <returns></returns>
        public override String ToString()
		{
			// e.g. "x:5"; a null or empty name gives ":5".
			return Name+":"+_value;
		}

        /// <summary>
		/// 型変換のために
        /// </summary>
		/// <param name="tag"></param>
		/// <returns></returns>
		public static explicit operator int(NBTTagInt tag)
		{
			// A null tag throws NullReferenceException.
			return tag.Value;
		}
		#endregion

        #region As***
        /// <summary>
        /// Long型として取得
        /// </summary>
        /// <returns></returns>
		public long GetAsLong(){return _value;}
        /// <summary>
		/// int型として取得
        /// </summary>
        /// <returns></returns>
        public int GetAsInt(){return _value;}
        /// <summary>
		/// short型として取得
        /// </summary>
        /// <returns></returns>
        public short GetAsShort(){return (short)_value;}
        /// <summary>
		/// byte型として取得
        /// </summary>
        /// <returns></returns>
        public byte GetAsByte(){return (byte)_value;}
        /// <summary>
		/// double型として取得
        /// </summary>
        /// <returns></returns>
        public double GetAsDouble(){return _value;}
        /// <summary>
		/// float型として取得
        /// </summary>
        /// <returns></returns>
        public float GetAsFloat(){	return _value;}
		#endregion
    }
}
