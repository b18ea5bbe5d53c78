/*
 * Stores a block structure as a flat list of BlockSet cells and converts it to and from a compact
 * NBT form. Cells are addressed through ToIndex, and writes mutate the BlockSet at that index in
 * place. SaveToNBT builds a palette that gives each distinct id/metadata pair a small number and
 * writes one palette number per cell, plus tile entity tags keyed by cell index. It then tries to
 * wrap the whole compound as serialized bytes. LoadFromNBT reverses both steps and rebuilds cells
 * from the palette.
 */
using System.Collections.Generic;
using System.IO;
using SilverNBTLibrary.Data;
using System;

namespace SilverNBTLibrary.Structure {
	/// <summary>
	/// modファイルに保存できるブロック情報を持つオブジェクトです。
	/// </summary>
	public class NgtObject : StructualBase {
		/// <summary>
		/// Identifier written to and read from ObjId; new objects take it from
		/// Environment.TickCount.
		/// </summary>
		private long _objId;
		/// <summary>
		/// One BlockSet per cell in ToIndex order. Its length is width*height*length for new
		/// objects, but for loaded objects it comes straight from the stored data.
		/// </summary>
		private List<BlockSet> _blockList;
		/// <summary>
		/// このModオブジェクトに設定されているID値を取得します。
		/// </summary>
		public long ObjectId {
			get { return _objId; }
		}
		/// <summary>
		/// 新規Modオブジェクトをnbtデータから作成する時に使われます。
		/// </summary>
		private NgtObject(long id, List<BlockSet> blocks, int x, int y, int z)
			: base(x, y, z) {
			_objId = id;
			_blockList = blocks;
			_width = x;
			_height = y;
			_length = z;
		}
		/// <summary>
		/// 新規Modオブジェクトを作成します。指定された大きさのオブジェクトを作成します。
		/// </summary>
		/// <param name="width">横幅</param>
		/// <param name="height">高さ</param>
		/// <param name="length">奥行き</param>
		public NgtObject(int width, int height, int length)
			: base(width, height, length) {
			// Every cell starts as Air with metadata 0, each as a separate BlockSet, so SetBlock
			// can mutate one cell without affecting the others.
			_blockList = new List<BlockSet>(_width * _height * _length);
			for (int i = 0; i < _width * _height * _length; i++) {
				_blockList.Add(new BlockSet(Blocks.Air, 0));
			}
			// TickCount is milliseconds since system start as an int, widened to long.
			_objId = System.Environment.TickCount;
		}
		/// <summary>
		/// ブロックのIDを返します。無いときは0（Air）を返します。
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <returns></returns>
		public override int GetBlockId(int x, int y, int z) {
			return this.GetAt(x, y, z).BlockId;
		}
		/// <summary>
		/// 指定したブロックのmetadata値を返します。無いときは0を返します。
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <returns></returns>
		public override int GetBlockMetadata(int x, int y, int z) {
			return this.GetAt(x, y, z).Metadata;
		}
		/// <summary>
		/// 対象の座標のBlockSetオブジェクトを返します。
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <returns></returns>
		private BlockSet GetAt(int x, int y, int z) {
			// Throws ArgumentOutOfRangeException through ToIndex for coordinates outside the size.
			return _blockList[ToIndex(x, y, z)];
		}
		protected int ToIndex(int x, int y, int z) {
			if (!Contains(x, y, z))
				throw new ArgumentOutOfRangeException();
			// x is the slowest axis and z the fastest: for width 2, height 3 and length 4, cell
			// (1,2,3) maps to 1*12 + 2*4 + 3 = 23.
			return x * _height * _length + y * _length + z;
		}
		/// <summary>
		/// 指定した座標がオブジェクト内に存在するかチェックします。
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <returns></returns>
		public override bool Contains(int x, int y, int z) {
			return
				x >= 0 && y >= 0 && z >= 0 &&
				x < Width && y < Height && z < Length;
		}
		public override void SetBlock(int x, int y, int z, int blockId, int meta) {
			int i = ToIndex(x, y, z);
			// The list of a loaded object can be shorter than the declared size, so writes past
			// its end are dropped rather than thrown.
			if (i < _blockList.Count) {
				_blockList[i].BlockId = blockId;
				_blockList[i].Metadata = meta;
			}
		}
		public override void SetBlock(int x, int y, int z, int blockId) {
			SetBlock(x, y, z, blockId, 0);
		}
		public override void AddTileEntityTag(int x, int y, int z, NBTTagCompound compound) {
			// The compound is stored by reference on the cell. It is not part of BlockSet
			// equality, so tile data never affects palette grouping in SaveToNBT.
			GetAt(x, y, z).NBT = compound;
		}
		public override void RemoveTileEntityTag(int x, int y, int z) {
			GetAt(x, y, z).NBT = null;
		}
		public override NBTTagCompound GetTileEntityTag(int x, int y, int z) {
			return GetAt(x, y, z).NBT;
		}
		public override bool IsLoadable(NBTTagCompound root) {
			// Accepts either the byte-wrapped form produced by SaveToNBT or a plain compound that
			// carries the palette.
			return
				root.ContainsKey("ByteData", NBTTagType.TAG_Byte_Array) ||
				root.ContainsKey("IdList", NBTTagType.TAG_List);
		}
		public override NBTTagCompound SaveToNBT() {
			var nbt = new NBTTagCompound();
			//現在使用してるblockID/meta値のリストを作る
			var tempDict = new Dictionary<BlockSet, int>();
			// Air is pre-registered as palette number 0, so Air cells encode as 0 and LoadFromNBT
			// can use 0 as its fallback.
			tempDict.Add(new BlockSet(Blocks.Air, 0), 0);
			int uniqueId = 1;
			var nbtDict = new NBTTagCompound();
			var idData = new int[_blockList.Count];
			for (int i = 0; i < idData.Length; i++) {
				var block = this._blockList[i];
				// Lookup uses BlockSet.Equals and GetHashCode. Every cell here sits at coordinate
				// 0,0,0, so two cells share a number when their resolved BlockId and Metadata
				// match. Example: cells Air, stone, stone, dirt give the palette Air=0, stone=1,
				// dirt=2 and IData 0,1,1,2.
				if (!tempDict.ContainsKey(block)) {
					tempDict.Add(block, uniqueId);
					uniqueId++;
				}
				//各blockのIDを割り当てる
				idData[i] = tempDict[block];
				//tileがあればキープ
				if (block.NBT != null) {
					// Tile tags are keyed by the flat cell index as a string, such as "23", which
					// LoadFromNBT reads back with the same index.
					nbtDict.Add(i.ToString(), block.NBT);
				}
			}
			//IDとid/meta値のリストを作る
			var mapTag = new NBTTagList("IdList", NBTTagType.TAG_Compound);
			foreach (BlockSet keySet in tempDict.Keys) {
				var mapData = new NBTTagCompound();
				// The palette key is the first BlockSet stored for that pair, so its Set entry may
				// carry a TagData copy of that cell's tile tag. LoadFromNBT ignores that copy and
				// takes tile data from NBTs.
				mapData.Add("Set", keySet.ToNBT());
				mapData.Add("Id", tempDict[keySet]);
				mapTag.Add(mapData);
			}
			//nbt形式で書き出し
			nbt.Add("IData", idData);
			nbt.Add("NBTs", nbtDict);
			nbt.Add("IdList", mapTag);
			nbt.Add("SizeX", _width);
			nbt.Add("SizeY", _height);
			nbt.Add("SizeZ", _length);
			nbt.Add("ObjId", this._objId);
			//エラー対策処理
			byte[] f = null;
			// The complete compound is serialized into memory, with the true flag passed through
			// to NBTFile. On success it is returned wrapped as a single ByteData byte array.
			using (var file = new MemoryStream()) {
				try {
					NBTFile.SaveToStream(file, nbt, true);
					f = file.ToArray();
				} catch (Exception) {
					/*何もしない*/
				}
			}
			// If serialization threw or produced no bytes, the unwrapped compound is returned
			// instead; IsLoadable and LoadFromNBT accept that form too.
			if (f != null && f.Length > 0) {
				return new NBTTagCompound() { new NBTTagByteArray("ByteData", f) };
			}
			return nbt;
		}
		/// <summary>
		/// NBTのバイトデータから生成します。
		/// </summary>
		/// <param name="root"></param>
		/// <returns></returns>
		public static NgtObject LoadFromNBT(NBTTagCompound root) {
			// A ByteData entry replaces root with the compound decoded from those bytes; a decode
			// failure surfaces as ArgumentException "UnknownFormat".
			if (root.ContainsKey("ByteData")) {
				var b = root.GetByteArray("ByteData");
				using (var f = new MemoryStream(b)) {
					try {
						root = NBTFile.LoadFromStream(f, true);
					} catch (Exception) {
						throw new ArgumentException("UnknownFormat");
					}
				}
			}
			if (root == null)
				return null;
			if (!root.ContainsKey("IdList", NBTTagType.TAG_List)) {
				return null;
			}

			//保存されたBlockSet情報のリストからIDとkeySetのDictionaryを再構築
			var keyDict = new Dictionary<int, BlockSet>();
			// Number 0 is fixed to Air before reading. A stored entry with Id 0, or with any
			// repeated Id, is ignored, so the first one wins.
			keyDict.Add(0, new BlockSet(Blocks.Air, 0));
			var tagList = (NBTTagList)root["IdList"];
			for (int i = 0; i < tagList.Count; i++) {
				var nbt = (NBTTagCompound)tagList[i];
				var s = BlockSet.FromNBT(nbt.GetCompound("Set"));
				int id = nbt.GetInt("Id");
				if (s != null && !keyDict.ContainsKey(id)) {
					keyDict.Add(id, s);
				}
			}
			//各blockのデータを取り出し
			var newBlockList = new List<BlockSet>();
			bool useIData = false;
			int[] iData = null;
			byte[] bData = null;
			int dataCount = 0;
			// Cell data is read from IData, else from an int array named Blocks, else from the
			// byte array BData. The int form holds palette numbers directly.
			if (root.ContainsKey("IData", NBTTagType.TAG_Int_Array) || root.ContainsKey("Blocks", NBTTagType.TAG_Int_Array)) {
				useIData = true;
				iData = root.ContainsKey("IData", NBTTagType.TAG_Int_Array) ? root.GetIntArray("IData") : root.GetIntArray("Blocks");
				dataCount = iData.Length;
			} else {
				bData = root.GetByteArray("BData");
				dataCount = bData.Length;
			}
			var nbtTile = root.GetCompound("NBTs");
			for (int i = 0; i < dataCount; i++) {
				int index;
				if (useIData) {
					index = iData[i];
				} else {
					var data = bData[i];
					// Byte-form cells go through StreamHelper.ConvertToSbyte and are offset by 128
					// to get the palette number.
					index = StreamHelper.ConvertToSbyte(data) + 128;
				}

				// A palette number with no entry falls back to Air.
				var key = keyDict.ContainsKey(index) ? keyDict[index] : keyDict[0];
				// A fresh BlockSet per cell keeps cells independent. Only name and metadata are
				// taken from the palette, so any TagData on the palette entry is dropped.
				var block = new BlockSet(key.BlockName, key.Metadata);
				if (nbtTile.ContainsKey(i.ToString(), NBTTagType.TAG_Compound)) {
					var tileTag = nbtTile.GetCompound(i.ToString());
					block.NBT = tileTag;
				}
				newBlockList.Add(block);
			}
			//新規ModオブジェクトをNBTタグから作成して返す
			int sx = root.GetInt("SizeX");
			int sy = root.GetInt("SizeY");
			int sz = root.GetInt("SizeZ");
			long objId = root.GetLong("ObjId");
			return new NgtObject(objId, newBlockList, sx, sy, sz);
		}
		/// <summary>
		/// NGTオブジェクトを出力用nbt形式に変換した時にブロック情報を保存するためのデータ。
		/// </summary>
		internal class BlockSet {
			/// <summary>
			/// このブロックのX座標値を取得／設定します。
			/// </summary>
			public int X { get; set; }
			/// <summary>
			/// このブロックのY座標値を取得／設定します。
			/// </summary>
			public int Y { get; set; }
			/// <summary>
			/// このブロックのZ座標値を取得／設定します。
			/// </summary>
			public int Z { get; set; }
			/// <summary>
			/// このブロックの名前を取得／設定します。
			/// </summary>
			public string BlockName { get; set; }
			/// <summary>
			/// このブロックのmetadata値を取得／設定します。
			/// </summary>
			public int Metadata { get; set; }
			/// <summary>
			/// このブロックが持つTileEntity情報を取得／設定します。
			/// </summary>
			public NBTTagCompound NBT { get; set; }
			/// <summary>
			/// -1 means not yet resolved; the getter fills it lazily from BlockName.
			/// </summary>
			private int _blockId = -1;
			/// <summary>
			/// このブロックのIDを取得／設定します。
			/// </summary>
			public int BlockId {
				get {
					// An unknown name leaves the value at -1, so the lookup is retried on every
					// access and GetBlockId returns -1.
					if (_blockId == -1) {
						var info = BlockData.GetInfo(this.BlockName);
						if (info != null) {
							_blockId = info.BlockId;
						}
					}
					return _blockId;
				}
				set {
					try {
						// The id is stored before the name lookup, so if the lookup throws, the id
						// changes but BlockName keeps its old value.
						_blockId = value;
						var info = BlockData.GetInfo(_blockId);
						if (info != null) {
							this.BlockName = info.FullName;
						} else {
							// An id unknown to BlockData is converted through the Blocks enum and
							// given the minecraft domain. Enum.ToObject accepts any integer,
							// whether or not the enum names it.
							var block = (Data.Blocks)System.Enum.ToObject(typeof(Data.Blocks), value);
							this.BlockName = "minecraft:" + BlockData.ToCommandCase(block);
						}
					} catch (System.Exception) {
					}
				}
			}
			public BlockSet(string id, int meta)
				: this(0, 0, 0, id, meta) {
			}
			public BlockSet(string id, int meta, NBTTagCompound nbt)
				: this(0, 0, 0, id, meta, nbt) {
			}
			public BlockSet(int x, int y, int z, string id, int meta)
				: this(x, y, z, id, meta, null) {
			}
			public BlockSet(Blocks id, int meta)
				: this(0, 0, 0, "minecraft:" + BlockData.ToCommandCase(id), meta) {
			}
			public BlockSet(int x, int y, int z, Blocks id, int meta)
				: this(x, y, z, "minecraft:" + BlockData.ToCommandCase(id), meta, null) {
			}
			protected BlockSet(int x, int y, int z, string id, int meta, NBTTagCompound nbt) {
				this.X = x;
				this.Y = y;
				this.Z = z;
				this.BlockName = id;
				this.Metadata = meta;
				this.NBT = nbt;
			}
			/// <summary>
			/// BlockSetのハッシュ値を返します。
			/// </summary>
			/// <returns></returns>
			public override int GetHashCode() {
				// Hashes only BlockId, which stays consistent with Equals because equal sets
				// always share a BlockId.
				return this.BlockId.GetHashCode();
			}
			/// <summary>
			/// BlockSetが等しいかを判定します。
			/// </summary>
			/// <param name="obj"></param>
			/// <returns></returns>
			public override bool Equals(object obj) {
				var set = obj as BlockSet;
				if (set != null) {
					bool equal = this.BlockId == set.BlockId && set.Metadata == this.Metadata;
					// When both Y values are negative the coordinates are ignored; otherwise all
					// three must match. Example: stone:1 at (0,-1,0) equals stone:1 at (5,-2,9),
					// but stone:1 at (0,0,0) and at (1,0,0) differ.
					if (this.Y < 0 && set.Y < 0) {
						return equal;
					} else if (set.X == this.X && set.Y == this.Y && set.Z == this.Z) {
						return equal;
					}
				}
				return false;
			}
			/// <summary>
			/// NBTタグのBlockSetから新規に作成します。
			/// </summary>
			/// <param name="nbt"></param>
			/// <returns></returns>
			public static BlockSet FromNBT(NBTTagCompound nbt) {
				// A missing Meta leaves metadata at 0, and both byte and int encodings are
				// accepted.
				string blockId = nbt.GetString("Block");
				int meta = 0;
				//互換：metadataがbyte/int、どっちでも読み込めるように
				if (nbt.ContainsKey("Meta", NBTTagType.TAG_Byte)) {
					meta = nbt.GetByte("Meta");
				} else if (nbt.ContainsKey("Meta", NBTTagType.TAG_Int)) {
					meta = nbt.GetInt("Meta");
				}
				if (nbt.ContainsKey("TagData")) {
					var tag = nbt.GetCompound("TagData");
					return new BlockSet(blockId, meta, tag);
				} else {
					return new BlockSet(blockId, meta);
				}
			}
			/// <summary>
			/// BlockSetをNBTタグにします。
			/// </summary>
			/// <returns></returns>
			public NBTTagCompound ToNBT() {
				var nbt = new NBTTagCompound();
				nbt.Add("Block", this.BlockName);
				// Metadata is narrowed to a byte, so 300 is written as 44.
				nbt.Add("Meta", (byte)this.Metadata);
				if (NBT != null) {
					// A copy, so that the tile entity keeps its own name in NgtObject's NBTs.
					nbt.Add("TagData", (NBTTagCompound)this.NBT.Clone());
				}
				return nbt;
			}
		}
	}
}
