using System;
using System.IO;
using SilverNBTLibrary.Serialization;
using System.Xml.Serialization;

namespace SilverNBTLibrary
{
	/// <summary>
	/// A NBT Object representing a long integer value (int64)
	/// </summary>
	[XmlRoot("tagLong")]
	public class NBTTagLong : NBTBase
	{
		#region Declarations

		private long _value;

		/// <summary>
		/// The value of this tag
		/// </summary>
		[XmlAttribute("value")]
		public long Value{
			get{return _value;}
			set{_value = value;}
		}
		#endregion

		#region Constructors

		public NBTTagLong()
		{

		}

		/// <summary>
		/// Create a new NBT long object with the given name
		/// </summary>
		public NBTTagLong(string name)
			: base(name)
		{
			
		}

		/// <summary>
		/// Creates a new NBT long object with empty name and a given value
		/// </summary>
		/// <param name="value">The long integer value that this object will hold</param>
		public NBTTagLong(long value)
			: base("")
		{
			this._value = value;
		}

		public NBTTagLong(NBTTagLong original)
			: this(original.Name, original.Value)
		{

		}

		/// <summary>
		/// Creates a new NBT long object with the given name and value
		/// </summary>
		/// <param name="name">The name to give</param>
		/// <param name="value">The long integer value that this object will hold</param>
		public NBTTagLong(string name, long value)
			: base(name)
		{
			this._value = value;
		}

		#endregion
		
		#region Overrides
		
		/// <summary>
		/// Returns the ID of the tag
		/// </summary>
		/// <returns>The ID of the tag</returns>
		public override byte GetId()
		{
			// Type id for long tags; must agree with NBTTagType.TAG_Long.
			return 4;
		}

		[Obsolete("Valueプロパティを使用してください")]
		public override object GetResult()
		{
			return _value;
		}
		
		public override void WriteData(System.IO.BinaryWriter bw)
		{
			StreamHelper.WriteHelper(bw, _value);
		}
		
		public override void LoadData(System.IO.BinaryReader br)
		{
			_value = StreamHelper.ReadInt64Helper(br);
		}

		[Obsolete("Valueプロパティを使用してください")]
		public override bool SetValue(object obj)
		{
			long longValue;
			// Goes through text, so a long, an int or a numeric string all parse; a null obj
			// throws rather than returning false.
			bool success = long.TryParse(obj.ToString(), out longValue);

			if (success)
			{
				this._value = longValue;
			}
			return success;
		}
		
		#region tag interface
		
		/// <summary>
		/// エンコードされたStringBuilderに出力します
		/// </summary>
		/// <param name="sb">エンコードされたStringBuilder</param>
		public override void WriteText(System.Text.StringBuilder sb, JsonOptions ops)
		{
			//名前.
			if (Name != null && Name.Length > 0)
			{
				sb.Append(ops.GetKeyStr(Name));
			}
			//値
			sb.Append(_value);
			//桁指定子.
			sb.Append (ops.GetDigit(GetId()));
		}
		
		#endregion

		public override NBTBase Clone()
		{
			return new NBTTagLong(this);
		}

		public override int GetHashCode()
		{
			if (Name != null)
			{
				// Casting to int keeps only the low 32 bits, so values that differ only in their
				// high bits hash alike.
				return Name.Length ^ (int)_value;
			}
			return (int)_value;
		}

		public override bool Equals(object obj)
		{
			NBTTagLong otherTag = obj as NBTTagLong;
			return (otherTag != null
				&& otherTag.Value == this.Value
				&& otherTag.Name == Name);
		}

		#endregion

		public override string ToString()
		{
			// The "l" suffix marks the long type, as "s" does for short.
			return Name + ":" + _value + "l";
		}
		
		public static explicit operator Int64(NBTTagLong tag)
		{
			return tag.Value;
		}

		public long GetAsLong()
		{
			return _value;
		}

		public int GetAsInt()
		{
			// The narrowing casts in these getters wrap instead of throwing: a value of 300 gives
			// 44 from GetAsByte.
			return (int)_value;
		}

		public short GetAsShort()
		{
			return (short)_value;
		}

		public byte GetAsByte()
		{
			return (byte)_value;
		}

		public double GetAsDouble()
		{
			return _value;
		}

		public float GetAsFloat()
		{
			// Long to float can lose precision beyond 24 bits of mantissa; 16777217 becomes
			// 16777216.
			return _value;
		}
	}
}
