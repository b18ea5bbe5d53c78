using System;
using System.IO;
using SilverNBTLibrary.Serialization;
using System.Xml.Serialization;

namespace SilverNBTLibrary
{
	/// <summary>
	/// A NBT Object representing a string value
	/// </summary>
	[XmlRoot("tagString")]
	public class NBTTagString : NBTBase
	{
		#region Declarations

		private string data;

		/// <summary>
		/// The value of this tag
		/// </summary>
		[XmlAttribute("value")]
		public string Value{
			get{return this.data;}
			set{this.data = value;}
		}
		
		#endregion
		
		#region Constructors

		public NBTTagString()
		{
			
		}

		/// <summary>
		/// Create a new NBT string object with the given name
		/// </summary>
		public NBTTagString(string name)
			: base(name)
		{
			
		}

		/// <summary>
		/// Creates a new NBT string object
		/// </summary>
		public NBTTagString(NBTTagString original)
			: this(original.Name, original.Value)
		{

		}

		/// <summary>
		/// Creates a new NBT string object
		/// </summary>
		/// <param name="name">The name to give</param>
		/// <param name="value">The String that this object will hold</param>
		public NBTTagString(string name, string value)
			: base(name)
		{
			this.data = value;
		}

		#endregion
		
		#region Overrides
		
		/// <summary>
		/// Returns the ID of the tag
		/// </summary>
		/// <returns>The ID of the tag</returns>
		public override byte GetId()
		{
			// Type id for string tags; must agree with NBTTagType.TAG_String.
			return 8;
		}

		[Obsolete("Valueプロパティを使用してください")]
		public override object GetResult()
		{
			return data;
		}
		
		public override void WriteData(System.IO.BinaryWriter bw)
		{
			// tell the StreamHelper to write a String
			StreamHelper.WriteHelper(bw, data);
		}
		
		public override void LoadData(System.IO.BinaryReader br)
		{
			data = StreamHelper.ReadStringHelper(br);
		}

		[Obsolete("Valueプロパティを使用してください")]
		public override bool SetValue(object obj)
		{
			// A non-string obj throws InvalidCastException instead of returning false.
			data = (string)obj;
			return true;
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
			//デリミタ.
			sb.Append(ops.Quotation);
			//値
			sb.Append (ops.EscapeString(data));
			//デリミタ.
			sb.Append(ops.Quotation);
		}
		
		#endregion

		public override string ToString()
		{
			// Unlike WriteText, ToString does not escape quotes inside the value.
			return Name + ":\"" + data + "\"";
		}

		public override NBTBase Clone()
		{
			return new NBTTagString(this);
		}

		public override int GetHashCode()
		{
			if (Name != null || data != null)
			{
				// Only a length is hashed, the name's if present and otherwise the value's, so
				// many unequal tags share a hash.
				return Name == null
					? data.Length
					: Name.Length;
			}
			return 0;
		}

		public override bool Equals(object obj)
		{
			NBTTagString otherTag = obj as NBTTagString;
			return (otherTag != null
				&& otherTag.Value == this.Value
				&& otherTag.Name == Name);
		}

		#endregion

		public static explicit operator String(NBTTagString tag)
		{
			return tag.Value;
		}
	}
}
