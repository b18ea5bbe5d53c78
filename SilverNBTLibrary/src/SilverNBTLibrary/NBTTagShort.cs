using System;
using System.IO;
using SilverNBTLibrary.Serialization;
using System.Xml.Serialization;

namespace SilverNBTLibrary
{
	/// <summary>
	/// A NBT Object representing a short integer value (int16)
	/// </summary>
	[XmlRoot("tagShort")]
	public class NBTTagShort : NBTBase
	{
		#region Declarations

		private short _value;

		/// <summary>
		/// The value of this tag
		/// </summary>
		[XmlAttribute("value")]
		public short Value{
			get{return _value;}
			set{_value = value;}
		}
		
		#endregion
		
		#region Constructors


		public NBTTagShort()
		{
			
		}

		/// <summary>
		/// Create a new NBT short object with the given name
		/// </summary>
		public NBTTagShort(string name)
			: base(name)
		{
			
		}

		/// <summary>
		/// Creates a new NBT short object with empty name and a given value
		/// </summary>
		/// <param name="value">The short integer value that this object will hold</param>
		public NBTTagShort(short value)
			: base("")
		{
			this._value = value;
		}

		/// <summary>
		/// Create a clone of an NBTTagShort tag
		/// </summary>
		/// <param name="original">The original object</param>
		public NBTTagShort(NBTTagShort original)
			: this(original.Name, original.Value)
		{

		}

		/// <summary>
		/// Creates a new NBT short object with the given name and value
		/// </summary>
		/// <param name="name">The name to give</param>
		/// <param name="value">The short integer value that this object will hold</param>
		public NBTTagShort(string name, short value)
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
			// Type id for short tags; must agree with NBTTagType.TAG_Short.
			return 2;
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
			_value = StreamHelper.ReadInt16Helper(br);
		}

		[Obsolete("Valueプロパティを使用してください")]
		public override bool SetValue(object obj)
		{
			short shortValue;

			// A value outside -32768..32767 fails to parse and leaves the old value unchanged.
			bool success = short.TryParse(obj.ToString(), out shortValue);
			
			if (success)
			{
				this._value = shortValue;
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

		public override string ToString()
		{
			return Name + ":" + _value + "s";
		}

		public override NBTBase Clone()
		{
			return new NBTTagShort(this);
		}

		public override int GetHashCode()
		{
			if (Name != null)
			{
				return Name.Length ^ _value;
			}
			return _value;
		}

		public override bool Equals(object obj)
		{
			NBTTagShort otherTag = obj as NBTTagShort;
			return (otherTag != null
				&& otherTag.Value == this.Value
				&& otherTag.Name == Name);
		}

		#endregion

		public static explicit operator Int16(NBTTagShort tag)
		{
			return tag.Value;
		}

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
			// A negative short wraps, so -1 gives 255.
			return (byte)_value;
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
