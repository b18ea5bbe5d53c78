/*
 * Holds a set of named child tags in one dictionary and moves them between three forms: the binary
 * NBT layout, an XML element whose child elements are deserialized one at a time, and JSON-like
 * text. In the binary form each child is written as a named tag, and a zero byte closes the list.
 * The Add methods set each child's _owner to this compound and raise the internal ValueChanged
 * event. The typed Add overloads wrap plain values in the matching tag class. The Get methods
 * unwrap them, returning a default or null when the key is missing. Clone makes its copy through
 * the copy constructor, which clones each child.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using SilverNBTLibrary.Serialization;

namespace SilverNBTLibrary
{
	[XmlRoot("tagCompound")]
	public class NBTTagCompound : NBTBase, IXmlSerializable, ICollection<NBTBase>,  IEnumerable<NBTBase>
	{
		public NBTTagCompound() : base(String.Empty){}
		public NBTTagCompound(String name) : base(name) {}
		/// <summary>
		/// Rebuilds the map at the original's size, cloning each child so the copy holds its own
		/// child objects rather than sharing the original's.
		/// </summary>
		public NBTTagCompound(NBTTagCompound original) : base(original.Name)
		{
			this._tagMap = new Dictionary<string, NBTBase>(original._tagMap.Count);
			NBTBase tag;
			foreach(string name in original.Keys)
			{
				tag = original[name].Clone();
				// Each cloned child points back to the new compound, not to the original.
				tag._owner = this;
				this._tagMap.Add(name,tag);
			}
		}

		//IXmlSerializableを継承
		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// Clearing first makes a read replace the children instead of merging with them; a
			// kept key that matched an incoming name would otherwise throw in Add.
			this.Clear();
			// The reader stands on the compound's own element. An empty one has no children and
			// no closing element.
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty)
			{
				return;
			}
			// MoveToContent skips whitespace and comments, so the loop test sees either the next
			// child element or the compound's closing element.
			reader.MoveToContent();
			while(reader.NodeType != XmlNodeType.EndElement)
			{
				// Each child element is deserialized as NBTBase and handed to Add(NBTBase), which
				// ignores a null result or a tag without a name; Deserialize leaves the reader
				// past that child.
				var serializer = new XmlSerializer(typeof(SilverNBTLibrary.NBTBase));
				this.Add((SilverNBTLibrary.NBTBase)serializer.Deserialize(reader));
				reader.MoveToContent();
			}
			// Consumes the closing element so the caller's reader continues after this compound.
			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			throw new NotSupportedException();
		}

		//IDにtag_Compound型を指定
		public override byte GetId(){return NBTBase.COMPOUND;}
		//値の取得
		/// <summary>
		/// 型を持っていないため機能しなかったが修正済み。Valueを率先して使うようにしてください。
		/// </summary>
		/// <returns></returns>
		[Obsolete("Valueプロパティを使用してください")]
		public override object GetResult(){ return this._tagMap;}

		//情報の出力
		public override void WriteData(BinaryWriter bw)
		{
			// Children are written in dictionary enumeration order, each as a named tag; the final
			// 0 byte is the end tag that LoadData stops on.
			foreach (NBTBase tag in _tagMap.Values)
			{
				NBTBase.WriteNamedTag(tag, bw);
			}
			StreamHelper.WriteHelper(bw, (Byte)0);
		}
		//情報の入力
		public override void LoadData(BinaryReader br)
		{
			// Reads named tags until one reports the END id, and that end tag is not stored; a
			// name repeated in the stream throws ArgumentException from Dictionary.Add.
			this._tagMap.Clear();
			NBTBase tagbase;
			while((tagbase = NBTBase.ReadNamedTag(br)).GetId() != NBTBase.END)
			{
				tagbase._owner = this;
				_tagMap.Add(tagbase.Name,tagbase);
			}
		}
		/// <summary>
		/// 型指定をしていないため機能しなかったので修正済み。Valueプロパティを使用してください。
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		[Obsolete("Valueプロパティを使用してください")]
		public override bool SetValue(object obj)
		{
			// A matching dictionary becomes the live storage itself, not a copy; any other object
			// leaves the compound unchanged and returns false.
			if(obj is Dictionary<String, NBTBase>)
			{
				this._tagMap = (Dictionary<String, NBTBase>)obj;
				ValueChange();
				return true;
			}
			return false;
		}
		public override void WriteText(StringBuilder sb, JsonOptions ops)
		{
			// Only a non-empty name gets a key prefix, so an unnamed or root compound starts
			// directly with the brace.
			if(this.Name != null && this.Name.Length > 0){
				sb.Append(ops.GetKeyStr(this.Name));
			}

			sb.Append("{");
			int i = 0; NBTBase tag;

			// Each child writes its own key and value; i counts written children so a comma
			// follows all but the last, e.g. three children give a,b,c between the braces.
			foreach(String key in this._tagMap.Keys){
				tag = this._tagMap[key];
				tag.WriteText(sb, ops);

				if(i != this._tagMap.Count - 1){
					sb.Append(",");
				}
				i++;
			}
			
			sb.Append("}");
		}

		/// <summary>
		/// These hand out the live dictionary and its key and value collections, so changes made
		/// through them skip _owner and ValueChanged.
		/// </summary>
		[Obsolete]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Dictionary<String, NBTBase> GetCollection()	{return this._tagMap;}
		[EditorBrowsable(EditorBrowsableState.Never), Obsolete]
		public ICollection GetKeys() {return this._tagMap.Keys;}
		[EditorBrowsable(EditorBrowsableState.Never), Obsolete]
		public ICollection GetValues(){return this._tagMap.Values;}
		/// <summary>
		/// 代わりにAddメソッドを使用してください。
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		[Obsolete("You should use Add")]
		public void SetTag(string name, NBTBase value){this.Add(name, value);}
		/// <summary>
		/// true is stored as byte 1 and false as 0 in an NBTTagByte; GetBool reads any nonzero byte
		/// back as true.
		/// </summary>
		public void Add(string name, bool value){this.Add(name, value ? (byte)1 : (byte)0);}
        public void Add(string name, byte value){this.Add(name, new NBTTagByte(name, value));}
        public void Add(string name, sbyte value){this.Add(name, new NBTTagByte(name, value));}
        public void Add(string name, short value){this.Add(name, new NBTTagShort(name, value));}
        public void Add(string name, int value){this.Add(name, new NBTTagInt(name, value));}
        public void Add(string name, long value){this.Add(name, new NBTTagLong(name, value));}
        public void Add(string name, double value){this.Add(name, new NBTTagDouble(name, value));}
        public void Add(string name, float value){this.Add(name, new NBTTagFloat(name, value));}
        public void Add(string name, string value){this.Add(name, new NBTTagString(name, value));}
        public void Add(string name, int[] value){this.Add(name, new NBTTagIntArray(name, value));}
        public void Add(string name, byte[] value){this.Add(name, new NBTTagByteArray(name, value));}
        /// <summary>
        /// The cast selects Add(string, NBTBase); without it this overload would call itself
        /// forever.
        /// </summary>
        public void Add(string name, NBTTagCompound value){value.Name = name;this.Add(name, (NBTBase)value);}

		/// <summary>
		/// All of these forward to the matching Add overload.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never),Obsolete("You should use Add")] public void SetBool(string name, bool value){this.Add(name, value ? (byte)1 : (byte)0);}
        [EditorBrowsable(EditorBrowsableState.Never)][Obsolete("You should use Add")] public void SetByte(string name, byte value){this.Add(name, value);}
        [EditorBrowsable(EditorBrowsableState.Never)][Obsolete("You should use Add")] public void SetShort(string name, short value){this.Add(name, value);}
        [EditorBrowsable(EditorBrowsableState.Never)][Obsolete("You should use Add")] public void SetInt(string name, int value){this.Add(name, value);}
        [EditorBrowsable(EditorBrowsableState.Never)][Obsolete("You should use Add")] public void SetLong(string name, long value){this.Add(name, value);}
        [EditorBrowsable(EditorBrowsableState.Never)][Obsolete("You should use Add")] public void SetFloat(string name, float value){this.Add(name, value);}
        [EditorBrowsable(EditorBrowsableState.Never)][Obsolete("You should use Add")] public void SetDouble(string name, double value){this.Add(name, value);}
        [EditorBrowsable(EditorBrowsableState.Never)][Obsolete("You should use Add")] public void SetString(string name, string value){this.Add(name, value);}
        [EditorBrowsable(EditorBrowsableState.Never)][Obsolete("You should use Add")] public void SetByteArray(string name, byte[] value){this.Add(name, value);}
        [EditorBrowsable(EditorBrowsableState.Never)][Obsolete("You should use Add")] public void SetCompound(string name, NBTTagCompound value){this.Add(name, value);}
        [EditorBrowsable(EditorBrowsableState.Never)][Obsolete("You should use Add")] public void SetIntArray(string name, int[] value){this.Add(name, value);}
        [EditorBrowsable(EditorBrowsableState.Never)][Obsolete("You should use ContainsKey")] public bool HasKey(string name){return this.ContainsKey(name);}
		/// <summary>
		/// A missing key throws KeyNotFoundException here, unlike the typed getters below.
		/// </summary>
		public NBTBase GetTag(string name){return this._tagMap[name];}
        public bool GetBool(string name){return GetByte(name) != (byte)0;}
        /// <summary>
        /// A missing key gives the type's default (0, empty string, new empty array), but a key
        /// holding another tag type throws InvalidCastException, e.g. GetInt on a key stored with
        /// Add(name, (short)5).
        /// </summary>
        public byte GetByte(string name){if (!this.ContainsKey(name)){return (byte)0;}return ((NBTTagByte)this._tagMap[name]).Value;}
        public short GetShort(string name){if (!this.ContainsKey(name)){return (short)0;}return ((NBTTagShort)this._tagMap[name]).Value;}
        public int GetInt(string name){if (!this.ContainsKey(name)){return 0;}return ((NBTTagInt)this._tagMap[name]).Value;}
        public long GetLong(string name){if (!this.ContainsKey(name)){return 0;}return ((NBTTagLong)this._tagMap[name]).Value;}
        public double GetDouble(string name){if (!this.ContainsKey(name)){return 0;}return ((NBTTagDouble)this._tagMap[name]).Value;}
        public float GetFloat(string name){if (!this.ContainsKey(name)){return 0;}return ((NBTTagFloat)this._tagMap[name]).Value;}
        public string GetString(string name){if (!this.ContainsKey(name)){return String.Empty;}return ((NBTTagString)this._tagMap[name]).Value;}
        public byte[] GetByteArray(string name){if (!this.ContainsKey(name)){return (new byte[0]);}return ((NBTTagByteArray)this._tagMap[name]).Value;}
        public int[] GetIntArray(string name){if (!this.ContainsKey(name)){return (new int[0]);}return ((NBTTagIntArray)this._tagMap[name]).Value;}
		/// <summary>
		/// These use as, so both a missing key and a tag of another type give null.
		/// </summary>
		public NBTTagByte GetTagByte(string name){if (!this.ContainsKey(name)){	return null;}return this._tagMap[name] as NBTTagByte;}
        public NBTTagShort GetTagShort(string name){if (!this.ContainsKey(name)){return null;}return this._tagMap[name] as NBTTagShort;}
        public NBTTagInt GetTagInt(string name){if (!this.ContainsKey(name)){return null;}return this._tagMap[name] as NBTTagInt;}
        public NBTTagLong GetTagLong(string name){if (!this.ContainsKey(name)){return null;}return this._tagMap[name] as NBTTagLong;}
        public NBTTagDouble GetTagDouble(string name){if (!this.ContainsKey(name)){return null;}return this._tagMap[name] as NBTTagDouble;}
        public NBTTagFloat GetTagFloat(string name){if (!this.ContainsKey(name)){return null;}return this._tagMap[name] as NBTTagFloat;}
        public NBTTagString GetTagString(string name){if (!this.ContainsKey(name)){return null;}return this._tagMap[name] as NBTTagString;}
        public NBTTagByteArray GetTagByteArray(string name){if (!this.ContainsKey(name)){return null;}return this._tagMap[name] as NBTTagByteArray;}
        public NBTTagIntArray GetTagIntArray(string name){if (!this.ContainsKey(name)){return null;}return this._tagMap[name] as NBTTagIntArray;}
        /// <summary>
        /// Returns the stored list only if the key holds a LIST tag that is empty or whose element
        /// type equals id, otherwise a new unattached empty list; an empty stored list is returned
        /// for any id.
        /// </summary>
        [Obsolete]	public NBTTagList GetTagList(string name, int id)
		{
			if (this.GetTagId(name) != NBTBase.LIST)
			{
				return new NBTTagList();
			}
			NBTTagList tagList = (NBTTagList)this._tagMap[name];
			if (tagList.Count > 0 && tagList.ListTagType != id)
			{
				return new NBTTagList();
			}
			return tagList;
		}
		/// <summary>
		/// A missing key gives a new empty compound with that name that is not added here, so
		/// changes to it are lost unless it is added; a non-compound tag under the key throws
		/// InvalidCastException.
		/// </summary>
		public NBTTagCompound GetCompound(string name)
		{
			if (!this.ContainsKey(name))
			{
				return new NBTTagCompound(name);
			}
			return ((NBTTagCompound)this._tagMap[name]);
		}
		/// <summary>
		/// 代わりにRemoveメソッドを使用してください。
		/// </summary>
		/// <param name="name"></param>
		[Obsolete("You should use Remove"), EditorBrowsable(EditorBrowsableState.Never)]
		public void RemoveTag(string name){this.Remove(name);}
		/// <summary>
		/// Values are matched with the tags' Equals overrides, so a different tag object with the
		/// same name and value also counts.
		/// </summary>
		public bool ContainsValue(NBTBase name){return this._tagMap.ContainsValue(name);}

		/// <summary>
		/// 代わりにContainsKeyメソッドを使用してください。
		/// </summary>
		/// <param name="name"></param>
		/// <param name="id"></param>
		[Obsolete("You should use ContainsKey"), EditorBrowsable(EditorBrowsableState.Never)]
		public bool HasKey(string name, int id){return this.ContainsKey(name, id);}
        /// <summary>
        /// A missing key gives false before the id comparison.
        /// </summary>
        public bool ContainsKey(string name, int id){if(!this.ContainsKey(name)){return false;}return this._tagMap[name].GetId() == id;}
		public bool ContainsKey(string name, NBTTagType tagType){if(!this.ContainsKey(name)){return false;}return this._tagMap[name].TagType == tagType;}
		[XmlIgnore]public int Count{get{return this._tagMap.Count;}}
		public int GetTagId(string name)
		{
			if (this.ContainsKey(name))
			{
				NBTBase tag1 = this._tagMap[name];
				// Both a missing key and a null stored value give 0.
				if(tag1 == null){return 0;}
				return tag1.GetId();
			}
			return 0;
		}

		public override NBTBase Clone()
		{
			return new NBTTagCompound(this);
		}
		public override string ToString()
		{
			return NBTFile.ToJson(this);
		}

		/// <summary>
		/// 名前付きでNBTBase型のインスタンスを取得
		/// </summary>
		/// <param name="name"></param>
		/// <param name="tags"></param>
		/// <returns></returns>
		public static NBTTagCompound AsCompound(string name, params NBTBase[] tags)
		{
		    // Each tag is keyed by its own Name and re-parented to the new compound by Add; two
		    // tags with the same name throw ArgumentException.
		    var tagCompound = new NBTTagCompound(name);
			for( int i = 0; i < tags.Length; ++i )
		    {
				tagCompound.Add(tags[i].Name, tags[i]);
			}
			return tagCompound;
		}

		#region 使われていない変数を削除 ( 使われているのは _tagMap のみ )
		/// <summary>
		/// Sole storage for the children; entries added through Add(string, ...) have keys equal to
		/// the children's Name.
		/// </summary>
		private Dictionary<String, NBTBase> _tagMap = new Dictionary<String, NBTBase>();
		#endregion

		#region public getter setter
        /// <summary>
		/// 情報を代入
        /// </summary>
		[XmlIgnore]
		public Dictionary<String, NBTBase> Value
		{
			// The getter returns the live dictionary; the setter swaps the storage without setting
			// the children's _owner or raising ValueChanged.
			get{ return _tagMap;}
			set{_tagMap = value;}
		}

		/// <summary>
		/// tagCompoundのインデクサ。
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
        [XmlIgnore]
        public NBTBase this[string name]
		{
			get{ return _tagMap[name];}
			// The setter adds or overwrites and raises ValueChanged, but unlike Add it leaves the
			// tag's Name and _owner as they are, so the key and the tag's name may differ.
			set{ _tagMap[name] = value; ValueChange();}
		}
		[XmlIgnore]
		public ICollection Keys{get{return _tagMap.Keys;}}
		[XmlIgnore]
		public ICollection Values{get{return _tagMap.Values;}}
		#endregion

		/// <summary>
		/// 型変換のために			
		/// </summary>
		/// <param name="tag"></param>
		/// <returns></returns>
		public static explicit operator Dictionary<string, NBTBase>(NBTTagCompound tag)
		{
			// Returns the live dictionary, not a copy; a null tag throws NullReferenceException.
			return tag.Value;
		}
		
		//メソッド
		#region Addを使用
		public void Add(String key, NBTBase value)
		{
			// The tag is renamed to the key because the binary and text writers take names from
			// the tags; an existing key throws ArgumentException after _owner and Name were
			// already changed.
			value._owner = this;
			value.Name = key;
			_tagMap.Add(key, value);
            ValueChange();
		}
        /// <summary>
        /// 指定したキーが含まれているかを判定
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
		public bool ContainsKey(String key){return _tagMap.ContainsKey(key);}
		public bool Remove(String key) { return _tagMap.Remove(key);}
		public bool TryGetValue(String key, out NBTBase value){return _tagMap.TryGetValue(key, out value);}
        public void Clear(){ _tagMap.Clear(); }
		[XmlIgnore]
		public bool IsReadOnly{get{return false;}}
		#endregion

		#region いろいろプログラムが楽に
		/// <summary>
        /// ハッシュ値を取得
        /// </summary>
        /// <returns></returns>
		public override int GetHashCode()
		{
			if(this.Name != null){
				// Only the name length and the entry count are mixed, e.g. name "pos" with 3
				// entries gives 3 ^ 3 = 0; equal compounds share both, so they hash alike.
				return this.Name.Length ^ this._tagMap.Count;
			}else{
				return this._tagMap.Count;
			}
		}
        /// <summary>
        /// 比較
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
		public override bool Equals(object obj)
		{
			NBTTagCompound other = obj as NBTTagCompound;
				// Names must match and SequenceEqual must find the same key/value pairs in the
				// same enumeration order.
				return other != null && other.Value.SequenceEqual(this.Value) && other.Name == this.Name;
		}
        #endregion

        #region ICollectionフォーム
        /// <summary>
        /// Addと同様。
        /// </summary>
        /// <param name="item"></param>
        public void Add(NBTBase item)
		{
			// A null item or a null name is ignored; otherwise the item is keyed by its own name,
			// and a duplicate name throws ArgumentException.
			if (item != null && item.Name != null) {
				item._owner = this;
				_tagMap.Add(item.Name, item);
				ValueChange();
			}
		}
        /// <summary>
        /// ContainsValueと同じ
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
		public bool Contains(NBTBase item)
		{
			return this._tagMap.ContainsValue(item);
		}
		public void CopyTo(NBTBase[] array, int arrayIndex)
		{
			// A null array or a negative index copies nothing, and copying stops when the array is
			// full, e.g. length 4, index 2 and five children copy only the first two values.
			if (array == null || arrayIndex < 0)
			{
				return;
			}
			int i = arrayIndex;
            foreach(NBTBase v in Values)
            {
				if (i >= array.Length)
				{
					break;
				}
                array[i++] = v;
            }
		}
		/// <summary>
		/// キー名を削除
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool Remove(NBTBase item)
		{
			// Removes whatever entry has item's name, even if it is a different tag object;
			// ValueChanged fires whether or not anything was removed.
			bool re = _tagMap.Remove(item.Name);
			ValueChange();
			return re;
		}
		IEnumerator<NBTBase> IEnumerable<NBTBase>.GetEnumerator()
		{
			// Yields the tags themselves, while the public GetEnumerator below yields key/value
			// pairs, so a plain foreach over a compound sees pairs.
			return Values.GetEnumerator() as IEnumerator<NBTBase>;
		}
        public IEnumerator<KeyValuePair<string, NBTBase>> GetEnumerator(){
            return (IEnumerator<KeyValuePair<string, NBTBase>>)_tagMap.GetEnumerator();
        }
        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return _tagMap.GetEnumerator() as System.Collections.IEnumerator;
        }
		#endregion

        #region 内部限定コード
        /// <summary>
        /// Raised by ValueChange after Add, the indexer setter, SetValue and Remove(NBTBase).
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal event EventHandler ValueChanged;
        private void ValueChange() { if (this.ValueChanged != null) { this.ValueChanged(this, new EventArgs()); } }
        #endregion
    }
}
