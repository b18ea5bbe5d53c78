/*
 * Wraps one 32-bit float as an NBT FLOAT tag. StreamHelper handles its binary reads and writes. It
 * also appears as an XML value attribute and in JSON-like text, written with the invariant culture
 * plus a type suffix taken from JsonOptions. Clone goes through the copy constructor, and equality
 * and hashing combine the name with the value.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using SilverNBTLibrary.Serialization;

namespace SilverNBTLibrary
{
	[XmlRoot("tagFloat")]
	public class NBTTagFloat : NBTBase
	{

        #region プロパティ
        /// <summary>
        /// floatの内容を返します。
        /// </summary>
        [XmlAttribute("value")]
        public float Value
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
        private float _value;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NBTTagFloat():base(){}
        public NBTTagFloat(string name):base(name){}
        public NBTTagFloat(float value):base(String.Empty)
        {
            this._value = value;
        }
        /// <summary>
        /// Only the name and value are copied; the copy is not placed in any compound.
        /// </summary>
        public NBTTagFloat(NBTTagFloat original):this(original.Name, original.Value){}
        public NBTTagFloat(string name, float value):base(name)
        {
            this._value = value;
        }
        #endregion

        #region メソッド
        public override byte GetId()
        {
            return NBTBase.FLOAT;
        }

        /// <summary>
        /// 非推奨
        /// </summary>
        /// <returns></returns>
        [Obsolete("Valueプロパティを使用してください")]
        public override object GetResult()
        {
            return this._value;
        }

        public override void WriteData(BinaryWriter bw)
		{
            // Byte layout and byte order are left to StreamHelper, so WriteData and LoadData must
            // use matching float helpers for a written value to read back unchanged.
            StreamHelper.WriteHelper(bw, _value);
		}

        public override void LoadData(BinaryReader br)
		{
			_value = (StreamHelper.ReadSingleHelper(br));
		}
		public override void WriteText(StringBuilder sb, JsonOptions ops)
		{
			// 文字列の場合を尋ねます。
            if(this.Name != null && this.Name.Length > 0){
				sb.Append(ops.GetKeyStr(this.Name));
			}

			// A dot as the decimal separator in every culture. The type suffix comes from ops.
			sb.Append(this._value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			// The suffix is looked up from ops by this tag's type id.
			sb.Append(ops.GetDigit(GetId()));
		}


        /// <summary>
        /// 非推奨
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
		[Obsolete("Valueプロパティを使用してください")]
		public override bool SetValue(object obj)
        {
			float floatValue;
            // Parses the object's text with Single.TryParse in the current culture; on failure the
            // value stays as it was and false is returned, and a null obj throws
            // NullReferenceException.
            bool suc = Single.TryParse(obj.ToString(), out floatValue);
            if(suc)
                this._value = floatValue;
			return suc;
        }

		/// <summary>
		/// 複製品＾ｑ＾
		/// </summary>
		/// <returns></returns>
		public override NBTBase Clone()
		{
			return new NBTTagFloat(this);
		}
        #endregion

		#region 拡張メソッド
		/// <summary>
		/// ハッシュ値
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			if(this.Name != null){
				// The value is truncated toward zero before mixing, e.g. name "hp" with 20.7f
				// gives 2 ^ 20 = 22, so values within the same whole number share a hash.
				return this.Name.Length ^ (int)this._value;
			}else{
				return (int)this._value;
			}
		}
		/// <summary>
		///同値検査
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			NBTTagFloat other = obj as NBTTagFloat;
				// Needs the same tag class, the same value by ==, and the same name.
				return other != null && other.Value == this.Value && other.Name == this.Name;
		}
		/// <summary>
		/// なんか上手く出力できなかった時に…
		/// </summary>
		/// <returns></returns>
        public override String ToString()
        {
            // Unlike WriteText, this uses the current culture and a fixed f suffix, e.g.
            // "hp:20.5f" where the decimal separator is a dot.
            return Name+":"+_value+"f";
        }

        /// <summary>
        /// 型変換のために
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public static explicit operator float(NBTTagFloat tag)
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
 		public long GetAsLong(){return (long)_value;}
        /// <summary>
		/// int型として取得
        /// </summary>
        /// <returns></returns>
        public int GetAsInt(){return (int)_value;}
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
        public float GetAsFloat(){return _value;}
		#endregion

	}
}
