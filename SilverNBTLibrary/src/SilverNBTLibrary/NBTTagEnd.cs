using System;
using System.Text;
using System.IO;
using SilverNBTLibrary.Serialization;

namespace SilverNBTLibrary
{
	/// <summary>
	/// Marks the end of a compound in the binary form and carries no payload, so reading and
	/// writing move no bytes.
	/// </summary>
	public class NBTTagEnd : NBTBase
	{
		public NBTTagEnd() : base(String.Empty){}
		//IDにTAG_Endを指定
		public override byte GetId(){return NBTBase.END;}
		/// <summary>
		/// 書き出し
		/// </summary>
		/// <param name="bw"></param>
		public override void WriteData(BinaryWriter bw) { }

		/// <summary>
		/// 読み込み
		/// </summary>
		/// <param name="br"></param>
		public override void LoadData(BinaryReader br) { }


		/// <summary>
		/// 非推奨
		/// </summary>
		/// <returns></returns>
		[Obsolete("Valueプロパティを使用してください")]
		public override object GetResult() { return null; }

		/// <summary>
		/// Prints nothing, so an END tag adds no text to the output.
		/// </summary>
		public override void WriteText(StringBuilder sb, JsonOptions ops)
		{
		}

		/// <summary>
		/// 非推奨
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		[Obsolete("Valueプロパティを使用してください")]
		public override bool SetValue(object obj){return false;}

        /// <summary>
        /// Cloneを返します。
        /// </summary>
        /// <returns></returns>
        public override NBTBase Clone()
        {
            // The copy always has an empty name, whatever this tag's name is.
            return (NBTBase)new NBTTagEnd();
        }


        /// <summary>
        /// toStringを拡張
        /// </summary>
        /// <returns></returns>
		public override String ToString()
		{
			// An unnamed tag prints ":TAG_END".
			return Name+":"+"TAG_END";
		}
	}
}
