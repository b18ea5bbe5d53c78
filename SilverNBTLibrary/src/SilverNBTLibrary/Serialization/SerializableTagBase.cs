/*
 * Mirrors an NBT tree as classes that XmlSerializer can write. Each nested subclass holds one tag
 * kind, with its value as an XML attribute or as item elements, and Key carries the tag's name.
 * From walks a root compound's members through CreateNewTag, which switches on each tag's own type
 * and recurses into lists and compounds. Compounds and lists keep their children in a Raw list
 * that the Value array property exposes to the serializer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace SilverNBTLibrary.Serialization
{
	/// <summary>
	/// NBTのxmlシリアライズ用途単体。NBTTagCompoundと対になる必要があります。ソートはされていないことに注意してください。
	/// </summary>
	[XmlRoot("tag")]
	[XmlType("tag")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public class SerializableTagBase
	{
		internal static TagCompound From(NBTTagCompound c)
		{
			TagCompound tc = new TagCompound();

			// The root always gets an empty key, whatever the compound's own name is.
			tc.Key = "";

			//Convert members
			tc.Raw = new List<SerializableTagBase>();
			foreach (NBTBase mem in c.Values)
			{
				// The first argument is not consulted; CreateNewTag switches on the member's own
				// TagType.
				SerializableTagBase tag = CreateNewTag(c.TagType, mem);
				tag.Key = mem.Name;
				tc.Raw.Add(tag);
			}

			return tc;
		}

		internal static SerializableTagBase CreateNewTag(NBTTagType t, NBTBase b)
		{
			byte type = (byte)b.TagType;
			switch (type)
			{
				case (byte)NBTTagType.TAG_Byte:
					// The byte is stored through SignedValue, matching the sbyte type of
					// TagByte.Value.
					return new TagByte() { Value = ((NBTTagByte)b).SignedValue };
					
				case (byte)NBTTagType.TAG_Short:
					return new TagShort() { Value = ((NBTTagShort)b).Value };
					
				case (byte)NBTTagType.TAG_Int:
					return new TagInt() { Value = ((NBTTagInt)b).Value };
					
				case (byte)NBTTagType.TAG_Long:
					return new TagLong() { Value = ((NBTTagLong)b).Value };
					
				case (byte)NBTTagType.TAG_Float:
					return new TagFloat() { Value = ((NBTTagFloat)b).Value };
					
				case (byte)NBTTagType.TAG_Double:
					return new TagDouble() { Value = ((NBTTagDouble)b).Value };
				case (byte)NBTTagType.TAG_Byte_Array:
					return new TagByteArray() { Value = ((NBTTagByteArray)b).Value };

				case (byte)NBTTagType.TAG_String:
					return new TagString() { Value = ((NBTTagString)b).Value };

				case (byte)NBTTagType.TAG_List:
					TagList tl = new TagList();

					//Convert members
					tl.Raw = new List<SerializableTagBase>();
					// List members recurse through the same switch, so nested lists and compounds
					// are converted to any depth.
					foreach (NBTBase mem in (NBTTagList)b)
					{
						SerializableTagBase tag = CreateNewTag(mem.TagType, mem);
						tag.Key = mem.Name;
						tl.Raw.Add(tag);
					}

					return tl;
					
				case (byte)NBTTagType.TAG_Compound:
					TagCompound tc = new TagCompound();

					//Convert members
					tc.Raw = new List<SerializableTagBase>();
					foreach (NBTBase mem in ((NBTTagCompound)b).Values)
					{
						SerializableTagBase tag = CreateNewTag(mem.TagType, mem);
						tag.Key = mem.Name;
						tc.Raw.Add(tag);
					}

					return tc;

				case (byte)NBTTagType.TAG_Int_Array:
					return new TagIntArray() { Value = ((NBTTagIntArray)b).Value };
					
				case (byte)NBTTagType.LongArray:
					return new TagLongArray() { Value = ((NBTTagLongArray)b).Value };
				default:
					// Tag types without a case here give null.
					return null;
			}
		}
		
		/// <summary>
		/// タグの名前です。
		/// </summary>
		[XmlAttribute("key")]
		public string Key { get; set; }
	
		[XmlRoot("tagByte")]
		[XmlType("tagByte")]
		public class TagByte : SerializableTagBase
		{
			[XmlAttribute("value")]
			public sbyte Value { get; set;}
		}
		
		[XmlRoot("tagShort")]
		[XmlType("tagShort")]
		public class TagShort : SerializableTagBase
		{
			[XmlAttribute("value")]
			public short Value { get; set;}
		}
		
		[XmlRoot("tagInt")]
		[XmlType("tagInt")]
		public class TagInt : SerializableTagBase
		{
			[XmlAttribute("value")]
			public int Value { get; set;}
		}
		
		[XmlRoot("tagLong")]
		[XmlType("tagLong")]
		public class TagLong : SerializableTagBase
		{
			[XmlAttribute("value")]
			public long Value { get; set;}
		}
		
		[XmlRoot("tagDouble")]
		[XmlType("tagDouble")]
		public class TagDouble : SerializableTagBase
		{
			[XmlAttribute("value")]
			public double Value { get; set;}
		}
		
		[XmlRoot("tagFloat")]
		[XmlType("tagFloat")]
		public class TagFloat : SerializableTagBase
		{
			[XmlAttribute("value")]
			public float Value { get; set;}
		}
		
		[XmlRoot("tagString")]
		[XmlType("tagString")]
		public class TagString : SerializableTagBase
		{
			[XmlAttribute("value")]
			public string Value { get; set;}
		}
		
		[XmlRoot("tagByteArray")]
		[XmlType("tagByteArray")]
		public class TagByteArray : SerializableTagBase
		{
			[XmlElement("item")]
			public byte[] Value { get; set;}
		}
		
		[XmlRoot("tagIntArray")]
		[XmlType("tagIntArray")]
		public class TagIntArray : SerializableTagBase
		{
			[XmlElement("item")]
			public int[] Value { get; set;}
		}
		
		[XmlRoot("tagLongArray")]
		[XmlType("tagLongArray")]
		public class TagLongArray : SerializableTagBase
		{
			[XmlElement("item")]
			public long[] Value { get; set;}
		}
		
		[XmlRoot("tagCompound")]
		[XmlType("tagCompound")]
		public class TagCompound : SerializableTagBase
		{
			/// <summary>
			/// Raw is the working list and is hidden from XML; only the Value array below is
			/// serialized.
			/// </summary>
			[XmlIgnore]
			public List<SerializableTagBase> Raw { get; set; }
			
			/// <summary>
			/// 値
			/// </summary>
			public SerializableTagBase[] Value {
				// Each get builds a new array, so changing that array leaves Raw unchanged, and
				// the setter wraps an incoming array in a new list.
				get { return this.Raw.ToArray(); }
				set { this.Raw = new List<SerializableTagBase>(value);}
			}
		}

		[XmlRoot("tagList")]
		public class TagList : SerializableTagBase
		{
			/// <summary>
			/// 値
			/// </summary>
			[XmlIgnore]
			public List<SerializableTagBase> Raw { get; set; }

			/// <summary>
			/// 値
			/// </summary>
			[XmlArrayItem("tag")]
			public SerializableTagBase[] Value {
				// XmlArrayItem names each array element "tag".
				get { return this.Raw.ToArray(); }
				set { this.Raw = new List<SerializableTagBase>(value);}
			}
		}
	}
}
