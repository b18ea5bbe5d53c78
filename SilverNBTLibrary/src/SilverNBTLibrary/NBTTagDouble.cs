using System;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using SilverNBTLibrary.Serialization;

namespace SilverNBTLibrary
{
	[XmlRoot("tagDouble")]
    public class NBTTagDouble : NBTBase
    {
        #region プロパティ
        /// <summary>
        /// doubleの内容を返します。
        /// </summary>
        [XmlAttribute("value")]
        public  double Value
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
        private double _value;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NBTTagDouble():base(){}
        public NBTTagDouble(string name):base(name){}
        /// <summary>
        /// Unnamed, for list elements or later naming by Add.
        /// </summary>
        public NBTTagDouble(double value):base(String.Empty)
        {
            this._value = value;
        }
        public NBTTagDouble(NBTTagDouble original):this(original.Name, original.Value){}
        public NBTTagDouble(String name, double value):base(name)
		{
			this._value = value;
		}
        #endregion

        #region メソッド
        /// <summary>
        /// NBTの型を返します。
        /// </summary>
        /// <returns></returns>
        public override byte GetId()
        {
            return NBTBase.DOUBLE;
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

		/// <summary>
		/// バイナリ書き込み用メソッド
		/// </summary>
		/// <param name="bw"></param>
        public override void WriteData(BinaryWriter bw)
		{
			StreamHelper.WriteHelper(bw, _value);
		}

		/// <summary>
		/// バイナリ読み込み用メソッド
		/// </summary>
		/// <param name="br"></param>
        public override void LoadData(BinaryReader br)
		{
			_value = StreamHelper.ReadDoubleHelper(br);

		}

		/// <summary>
		/// 非推奨
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		[Obsolete("Valueプロパティを使用してください")]
		public override bool SetValue(object obj)
		{
            double doubleValue;
			// Parses obj.ToString() with the current culture. On failure the value is kept and
			// false is returned. A null obj throws NullReferenceException.
			bool suc = Double.TryParse(obj.ToString(), out doubleValue);
			if(suc)
                this._value = doubleValue;
			return suc;
		}
		public override void WriteText(StringBuilder sb, JsonOptions ops)
		{
			// 文字列の場合を尋ねます。
            if(this.Name != null && this.Name.Length > 0){
				sb.Append(ops.GetKeyStr(this.Name));
			}

			// A dot as the decimal separator in every culture. The type suffix comes from ops.
			sb.Append(this._value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			sb.Append(ops.GetDigit(GetId()));
		}

		/// <summary>
		/// 複製品＾ｑ＾
		/// </summary>
		/// <returns></returns>
        public override NBTBase Clone()
        {
            return new NBTTagDouble(this);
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
				// The cast truncates toward zero. Name "x" with 2.9 gives 1 ^ 2 = 3.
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
			NBTTagDouble other = obj as NBTTagDouble;
				// NaN never equals NaN, so a tag holding NaN is unequal even to itself.
				return other != null && other.Value == this.Value && other.Name == this.Name;
        }

        /// <summary>
        /// なんか上手く出力できなかった時に…
        /// </summary>
        /// <returns></returns>
		public override string ToString()
		{
			// Name "y" with 64.5 gives "y:64.5d".
			return Name+":"+_value+"d";
		}

		/// <summary>
        /// 型変換のために
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
		public static explicit operator double(NBTTagDouble tag)
		{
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
        public float GetAsFloat(){	return (float)_value;}
		#endregion
    }
}
