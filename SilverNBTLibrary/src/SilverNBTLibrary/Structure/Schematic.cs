/*
 * Holds a block region as two parallel byte arrays, one for block ids and one for metadata, plus
 * NBT lists of tile entities and entities. These are read and written under the Width, Height,
 * Length, Materials, Blocks, Data, Entities and TileEntities keys. Coordinates map to array
 * positions through ToIndex, and tile entities are found by scanning the list for matching
 * coordinates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Compression;
using SilverNBTLibrary.World;
using SilverNBTLibrary.Data;

namespace SilverNBTLibrary.Structure {
	/// <summary>
	/// schematicファイルを表すクラスです。
	/// </summary>
	/// <remarks>
	/// Width,Height,Lengthの値はint型ではなくshortで保存されます。
	/// </remarks>
	public class Schematic : StructualBase, IEntityContainer {
		private byte[] _blocks;
		private byte[] _metadata;
		private NBTTagList _tileEntities;
		private EntityCollection _entities;
		private string _materials = "Alpha";
		public string Materials {
			get { return _materials; }
			set { _materials = value; }
		}
		/// <summary>
		/// このオブジェクトに登録されているEntityを取得します。
		/// </summary>
		public EntityCollection Entities {
			get { return this._entities; }
		}
		/// <summary>
		/// TileEntityに登録されているNBTタグを取得／設定を行います。
		/// </summary>
		public NBTTagList TileEntities {
			get { return _tileEntities; }
			set { _tileEntities = value; }
		}
		/// <summary>
		/// Leaves the block arrays and tag lists null; the sized constructor allocates them.
		/// </summary>
		public Schematic()
			: base() {
		}
		public Schematic(int w, int h, int l)
			: base(w, h, l) {
			// Both arrays hold width*height*length bytes, all starting at zero.
			_blocks = new byte[_width * _height * _length];
			_metadata = new byte[_width * _height * _length];
			_tileEntities = new NBTTagList("TileEntities");
			_entities = new EntityCollection("Entities");
		}
		/// <summary>
		/// 指定した座標に存在するブロックのIDを返します。
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <returns></returns>
		public override int GetBlockId(int x, int y, int z) {
			return _blocks[ToIndex(x, y, z)];
		}
		/// <summary>
		/// 指定した座標に存在するブロックのmetadataの値を返します。
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <returns></returns>
		public override int GetBlockMetadata(int x, int y, int z) {
			return _metadata[ToIndex(x, y, z)];
		}
		public override void SetBlock(int x, int y, int z, int blockId, int meta) {
			// Ids and metadata are cast to byte, so an id of 300 is stored as 44; values wrap
			// rather than throw.
			_blocks[ToIndex(x, y, z)] = (byte)blockId;
			_metadata[ToIndex(x, y, z)] = (byte)meta;
		}
		public override void SetBlock(int x, int y, int z, int blockId) {
			SetBlock(x, y, z, blockId, 0);
		}
		/// <summary>
		/// 指定した座標がどの配列のインデックスになるか返します。
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <returns></returns>
		protected int ToIndex(int x, int y, int z) {
			if (!Contains(x, y, z))
				throw new ArgumentOutOfRangeException();
			// x is the fastest axis, then z, then y: for width 4 and length 3, cell (1,2,2) maps
			// to 1 + 2*4 + 2*12 = 33.
			return x + z * _width + y * _length * _width;
		}
		public override bool Contains(int x, int y, int z) {
			return
				x >= 0 && y >= 0 && z >= 0 &&
				x < Width && y < Height && z < Length;
		}
		/// <see cref="StructualBase.AddTileEntityTag"/>
		public override void AddTileEntityTag(int x, int y, int z, NBTTagCompound compound) {
			// Any existing entry at the same coordinates is removed first, so this method leaves
			// at most one tile entity per position.
			var old = GetTileEntityTag(x, y, z);
			if (old != null) {
				_tileEntities.Remove(old);
			}
			// The compound is wrapped in TileEntity so the target coordinates can be stamped on it
			// before it is appended.
			var te = new TileEntity(compound);
			te.XCoord = x;
			te.YCoord = y;
			te.ZCoord = z;
			_tileEntities.Add(te.NBTData);
		}
		/// <see cref="StructualBase.RemoveTileEntityTag"/>
		public override void RemoveTileEntityTag(int x, int y, int z) {
			var old = GetTileEntityTag(x, y, z);
			if (old != null) {
				_tileEntities.Remove(old);
			}
		}
		/// <see cref="StructualBase.GetTileEntityTag"/>
		public override NBTTagCompound GetTileEntityTag(int x, int y, int z) {
			// Scans the list in order; each element must be a compound, and the first one with
			// matching coordinates is returned.
			foreach (NBTTagCompound tag in _tileEntities) {
				var te = new TileEntity(tag);
				if (te.XCoord == x && te.YCoord == y && te.ZCoord == z) {
					return te.NBTData;
				}
			}
			return null;
		}
		public override bool IsLoadable(NBTTagCompound root) {
			return
				root.ContainsKey("Width") &&
				root.ContainsKey("Height") &&
				root.ContainsKey("Length") &&
				root.ContainsKey("Materials") &&
				root.ContainsKey("Blocks") &&
				root.ContainsKey("Data");
		}
		public override NBTTagCompound SaveToNBT() {
			// Sizes are narrowed to short, so a width of 40000 would be written as -25536.
			return new NBTTagCompound("Schematic") {
				{"Width",(short)_width},
				{"Height",(short)_height},
				{"Length",(short)_length},
				{"Materials",_materials},
				new NBTTagByteArray("Blocks",_blocks),
				new NBTTagByteArray("Data",_metadata),
				{"Entities",_entities},
				{"TileEntities",_tileEntities},
			};
		}
		/// <summary>
		/// NBTタグから新規にschematicオブジェクトを作成します。
		/// </summary>
		/// <param name="root"></param>
		/// <returns></returns>
		public static Schematic LoadFromNBT(NBTTagCompound root) {
			if (
				!root.ContainsKey("Width") ||
				!root.ContainsKey("Height") ||
				!root.ContainsKey("Length") ||
				!root.ContainsKey("Materials") ||
				!root.ContainsKey("Blocks") ||
				!root.ContainsKey("Data")) {
				throw new ArgumentException("Unknown format");
			}
			// Only the Alpha materials value is accepted.
			if (root.GetString("Materials") != "Alpha") {
				throw new ArgumentException("Unknown format");
			}
			int w = root.GetShort("Width");
			int h = root.GetShort("Height");
			int l = root.GetShort("Length");
			var blocks = ((NBTTagByteArray)root["Blocks"]).Value;
			var metadata = ((NBTTagByteArray)root["Data"]).Value;
			// The volume is computed as a long, so a large product of three shorts cannot overflow
			// int before it is compared with the array lengths. Arrays longer than the volume are
			// accepted, and the extra bytes are dropped.
			long volume = (long)w * h * l;
			if (w < 0 || h < 0 || l < 0 ||
				blocks == null || metadata == null ||
				blocks.Length < volume || metadata.Length < volume) {
				throw new ArgumentException("Unknown format");
			}
			var data = new Schematic(w, h, l);
			// Copying through SetBlock with the same ToIndex keeps the layout while filling the
			// new arrays rather than reusing the ones in root.
			for (int z = 0; z < data.Length; z++)
				for (int y = 0; y < data.Height; y++)
					for (int x = 0; x < data.Width; x++) {
						data.SetBlock(
							x, y, z,
							blocks[data.ToIndex(x, y, z)],
							metadata[data.ToIndex(x, y, z)]);
					}
			if (root.ContainsKey("TileEntities", NBTTagType.TAG_List)) {
				// The TileEntities list is taken by reference from root, while Entities is
				// re-wrapped in an EntityCollection. A missing list leaves the empty one from the
				// constructor in place.
				data._tileEntities = (NBTTagList)root["TileEntities"];
			}
			if (root.ContainsKey("Entities", NBTTagType.TAG_List)) {
				data._entities = new EntityCollection(root["Entities"] as NBTTagList);
			}
			return data;
		}
	}
}
