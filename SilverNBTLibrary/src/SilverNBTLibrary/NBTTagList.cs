using System;
using System.Collections.Generic;
using System.IO;
using SilverNBTLibrary.Serialization;
using System.Xml.Serialization;

namespace SilverNBTLibrary
{
	/// <summary>
	/// A NBT object representing a list of NBT
	/// </summary>
	[XmlRoot("tagList")]
	public class NBTTagList : NBTBase, IEnumerable<NBTBase>, System.Collections.IEnumerable
	{
		/// <summary>
		/// The contained objects know their type.
		/// Useful to check if the types are correct.
		/// </summary>
		[XmlIgnore]
		public byte ListTagType { get; set; }

		/// <summary>
		/// The value of this tag
		/// </summary>
		[XmlElement("item")]
		public List<NBTBase> Value {
			get { return _tagList;}
			set { _tagList = value;}
		}

		/// <summary>
		/// The collection 
		/// </summary>
		protected List<NBTBase> _tagList = new List<NBTBase>();

		#region Constructors
		/// <summary>
		/// Creates a new empty NBT tag list object with an empty name
		/// </summary>
		public NBTTagList()
			: base("")
		{

		}

		/// <summary>
		/// Creates a new empty NBT tag list object with the given name
		/// </summary>
		/// <param name="name">The name of the tag</param>
		public NBTTagList(string name)
			: base(name)
		{

		}

		/// <summary>
		/// Creates a new empty NBT tag list object with the given name and tag type
		/// </summary>
		/// <param name="name">The name of the tag</param>
		public NBTTagList(string name, NBTTagType tagType)
			: base(name)
		{
			// Stored as the raw type id; WriteData overwrites it from the first element, so this
			// value only survives until the list is written.
			this.ListTagType = (byte)tagType;
		}

		/// <summary>
		/// Create a deep copy of a NBTTagList object
		/// </summary>
		/// <param name="original">The original object</param>
		public NBTTagList(NBTTagList original)
			: base(original.Name)
		{
			ListTagType = original.ListTagType;

			// Each element is cloned and re-owned so that edits to the copy never reach the
			// original's elements.
			for (int i = 0; i < original.Value.Count; i++)
			{
				NBTBase clone = original.Value[i].Clone();
				clone._owner = this;
				this.Add(clone);
			}
		}

		#endregion


		#region Overrides

		/// <summary>
		/// Returns the ID of the tag
		/// </summary>
		/// <returns>The ID of the tag</returns>
		public override byte GetId()
		{
			// Type id written to the stream for lists; must agree with NBTTagType.TAG_List and
			// with CreateNewTag.
			return 9;
		}

		[Obsolete("Valueプロパティを使用してください")]
		public override object GetResult()
		{
			return _tagList;
		}

		public override void WriteData(System.IO.BinaryWriter bw)
		{
			//if there are tags
			if (_tagList.Count > 0)
			{
				//get the tag type from one of the tags
				ListTagType = _tagList[0].GetId();
			}
			else
			{
				//else set the tag type to TagByte
				ListTagType = (byte)NBTTagType.TAG_Byte;
			}
			// Order is fixed: type byte, then Int32 count, then the element payloads without names
			// or ids, matching LoadData.
			StreamHelper.WriteHelper(bw, ListTagType);
			StreamHelper.WriteHelper(bw, _tagList.Count);

			//cycle through the list and write all tags
			foreach (NBTBase tag in _tagList)
			{
				// Elements write only their payload, because the element type is carried once in
				// the list header.
				tag.WriteData(bw);
			}
		}

		public override void LoadData(System.IO.BinaryReader br)
		{
			// After Clear the reference is replaced anyway, so a list handed out through Value or
			// GetCollection keeps its old contents instead of the loaded ones.
			_tagList.Clear();
			//get tag type
			ListTagType = StreamHelper.ReadByteHelper(br);
			//get size of the list
			int size = StreamHelper.ReadInt32Helper(br);

			//create a new list
			this._tagList = new List<NBTBase>();

			// A negative count from the stream makes this loop run zero times and yields an empty
			// list.
			for (int i = 0; i < size; i++)
			{
				//create a new tag and set the _owner to this
				NBTBase tag = NBTBase.CreateNewTag(ListTagType, null);
				// The owner is set before LoadData so a nested tag can see its parent while
				// reading.
				tag._owner = this;
				tag.LoadData(br);
				//add the loaded tag
				_tagList.Add(tag);
			}
		}

		[Obsolete("Valueプロパティを使用してください")]
		public override bool SetValue(object obj)
		{
			if (obj is List<NBTBase>)
			{
				// The caller's list is adopted as is, without copying and without setting _owner
				// on its elements.
				_tagList = (List<NBTBase>)obj;
				return true;
			}else{
				return false;
			}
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
				// The key is written only for a non-empty name, so list elements, which usually
				// have empty names, appear as bare values.
				sb.Append(ops.GetKeyStr(Name));
			}
			//開こうかっこ
			sb.Append("[");
			//値.
			for (int i = 0; i < _tagList.Count; i++)
			{
				//添字.
				if (ops.UseArrayIndex) {
					// With UseArrayIndex, every element is prefixed like "0:", "1:", and so on.
					sb.Append(i);
					sb.Append(":");
				}
				//値.
				NBTBase tag = _tagList[i];
				tag.WriteText(sb, ops);
				// A comma goes between elements only; nothing trails the last one, and an empty
				// list renders as "[]".
				if (i != _tagList.Count - 1)
				{
					sb.Append(",");
				}
			}
			//閉じかっこ
			sb.Append ("]");
		}
		
		#endregion

		#region tagList interface
		
		/// <summary>
		/// 内部リストにタグを追加します
		/// </summary>
		/// <param name="tag">追加するタグ</param>
		public void Add(NBTBase tag)
		{
			// Adding reassigns ownership to this list; a null tag throws here, unlike Insert,
			// which ignores null.
			tag._owner = this;
			_tagList.Add(tag);
		}
		
		public void Add(object item)
		{//IList<object>の強制実装
			// Anything that is not an NBTBase, including null, is dropped without error.
			NBTBase tag = item as NBTBase;
			if (tag != null){
				this.Add(tag);
			}
		}

		/// <summary>
		/// 内部リストから指定したタグを削除します
		/// </summary>
		/// <param name="tag">削除するタグの参照</param>
		public void Remove(NBTBase tag)
		{
			// Removal leaves the removed tag's _owner pointing at this list.
			_tagList.Remove(tag);
		}

		/// <summary>
		/// 内部リストから指定したインデクスからタグを削除します
		/// </summary>
		/// <param name="index">削除したいタグが格納されているインデクス</param>
		public void RemoveAt(int index)
		{
			_tagList.RemoveAt(index);
		}
		
		/// <summary>
		/// 内部タグリストをクリアします
		/// </summary>
		public void Clear(){
			_tagList.Clear ();
		}
		
		/// <summary>
		/// 指定したインデクスにタグを挿入します
		/// </summary>
		/// <param name="index">挿入するインデクス</param>
		/// <param name="tag">挿入するタグ</param>
		public void Insert(int index, NBTBase tag) {
			// A null tag is ignored, so the list never gains a null entry through Insert.
			if (tag == null) {
				return;
			}else{
				tag._owner = this;
				_tagList.Insert(index, tag);
			}
		}


		/// <summary>
		/// Returns value as collection
		/// </summary>
		/// <returns>This tag as it's a collection</returns>
		[Obsolete]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public List<NBTBase> GetCollection()
		{
			return _tagList;
		}

		/// <summary>
		/// Gets the NBTBase object at the given index
		/// </summary>
		/// <param name="index">The index of the object</param>
		/// <returns>The NBTBase object at the index</returns>
		[Obsolete]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public NBTBase Get(int index)
		{
			return this[index];
		}

		/// <summary>
		/// Sets a new object at the given index
		/// </summary>
		/// <param name="index">The index of the object</param>
		/// <param name="obj">The object to insert. This must be an NBT type, for example Int, Long, Custom etc.</param>
		/// <returns>If the object is successfully added. If obj is not an NBT type, returns false</returns>
		[Obsolete]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool SetAt(int index, object obj)
		{
			if (obj is NBTBase)
			{
				// Replaces the entry without setting its _owner, unlike Add and Insert.
				_tagList[index] = (NBTBase)obj;
				return true;
			}else{
				return false;
			}
		}
		
		/// <summary>
		/// インデクサ
		/// </summary>
		/// <param name="index">取得したいindex</param>
		/// <value>内部リストの_tagList[index]の要素を返す</value>
		[XmlIgnore]
		public NBTBase this[int index]
		{
			get { return _tagList[index];}
			// The indexer setter also bypasses ownership, and it stores null if given null.
			set { _tagList[index] = value;}
		}
		
		/// <summary>
		/// 内部リストの要素数を取得します
		/// </summary>
		/// <value>_tagListのCountの値を取得</value>
		[XmlIgnore]
		public int Count
		{get { return _tagList.Count;}}

		#endregion

		#region IEnumerable
		
		/// <summary>
		/// ジェネリックな内部コレクションへの列挙子を返します
		/// </summary>
		/// <returns>内部コレクションへの列挙子</returns>
		public System.Collections.Generic.IEnumerator<NBTBase> GetEnumerator () {
			// List<T>.Enumerator is a struct, so this cast boxes it; enumeration still fails if
			// the list changes meanwhile.
			return (System.Collections.Generic.IEnumerator<NBTBase>)_tagList.GetEnumerator ();
		}
		
		#endregion

		public override NBTBase Clone()
		{
			return new NBTTagList(this);
		}

		public override int GetHashCode()
		{
			if (Name != null)
			{
				// Only the name length and count feed the hash, so lists of equal size with
				// same-length names collide; this stays consistent with Equals.
				return Name.Length ^ _tagList.Count;
			}
			return _tagList.Count;
		}

		public override bool Equals(object obj)
		{
			NBTTagList otherTagList = obj as NBTTagList;
			if (otherTagList == null || otherTagList.Count != this.Count)
			{
				return false;
			}

			for (int i = 0; i < otherTagList.Count; i++)
			{
				// Comparison is element by element in order, so the same tags in a different order
				// are not equal.
				if (!otherTagList[i].Equals(this[i]))
				{
					return false;
				}
			}

			// The name is compared last, after every element already matched.
			return (otherTagList.Name == this.Name);
		}

		#endregion

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// ToString uses the default text options, not the short "name:value" form the scalar
			// tags use.
			WriteText(sb, JsonOptions.Default);
			return sb.ToString();
		}

		#region IEnumerable implementation
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
		{
			return (System.Collections.IEnumerator)_tagList.GetEnumerator ();
		}
		#endregion
	}
}
