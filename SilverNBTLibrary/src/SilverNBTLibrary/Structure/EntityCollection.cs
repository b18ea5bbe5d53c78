/*
 * Wraps an NBT list of compound tags used for entities, forwarding list operations to NBTTagList
 * and exposing items as NBTTagCompound.
 */
namespace SilverNBTLibrary.Structure {
	public class EntityCollection : NBTTagList {
		public EntityCollection()
			: base("", NBTTagType.TAG_Compound) {
		}
		public EntityCollection(string name)
			: base(name, NBTTagType.TAG_Compound) {
		}
		public virtual int Count {
			get {
				return base.Count;
			}
		}
		public virtual NBTTagCompound this[int index] {
			get {
				// The as cast returns null for an element that is not a compound instead of
				// throwing.
				return _tagList[index] as NBTTagCompound;
			}
			set {
				_tagList[index] = value;
			}
		}
		/// <summary>
		/// 現在のEntityをコピーして、EntityCollectionを新規作成します。
		/// </summary>
		/// <param name="original"></param>
		public EntityCollection(NBTTagList original)
			: base(original.Name) {
			ListTagType = original.ListTagType;
			for (int i = 0; i < original.Value.Count; i++) {
				var tag = original.Value[i];
				// Tags are not copied: each one is re-parented to this collection by setting
				// _owner and then appended, so the new collection holds the same tag instances as
				// the source list.
				tag._owner = this;
				this.Add(tag);
			}
		}
		public virtual void Add(NBTBase tag) {
			base.Add(tag);
		}
		public virtual void Insert(int index, NBTBase tag) {
			base.Insert(index, tag);
		}
		public virtual void Remove(NBTBase tag) {
			base.Remove(tag);
		}
		public virtual void RemoveAt(int index) {
			base.RemoveAt(index);
		}
		public virtual void Clear() {
			base.Clear();
		}
		public virtual System.Collections.IEnumerator GetEnumerator() {
			return base.GetEnumerator();
		}
	}
}
