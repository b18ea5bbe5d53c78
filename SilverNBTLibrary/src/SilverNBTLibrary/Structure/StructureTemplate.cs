/*
 * Keeps a box of block ids and metadata in flat arrays, plus tile-entity compounds keyed by the
 * same flat index and a collection of entities. It converts all of this to and from the
 * palette-based structure NBT layout. SaveToNBT skips structure-void cells and gives each distinct
 * id and metadata pair one palette entry, in first-seen order, which blocks then reference by
 * index. LoadFromNBT reverses this through BlockData lookups. Entity positions are saved as a pos
 * list beside each entity's nbt and put back into Pos on load.
 */
using System;
using System.Collections.Generic;
using SilverNBTLibrary.Data;
using SilverNBTLibrary.NBTAccess;

namespace SilverNBTLibrary.Structure {
	/// <summary>
	/// ストラクチャーブロックの.nbtファイル (Minecraft 1.12) を表すクラスです。
	/// </summary>
	/// <remarks>
	/// blocksに無い座標はstructure_void (217) として扱い、保存時には書き出しません。
	/// </remarks>
	public class StructureTemplate : StructualBase, IEntityContainer {
		private const int StructureVoid = 217;
		private int[] _blocks;
		private int[] _metadata;
		/// <summary>
		/// Keys are flat indexes from ToIndex, so a tile entity stays tied to its cell and stores
		/// no coordinates of its own here.
		/// </summary>
		private Dictionary<int, NBTTagCompound> _tileEntities = new Dictionary<int, NBTTagCompound>();
		private EntityCollection _entities = new EntityCollection("entities");
		private int _dataVersion = 1139;
		/// <summary>
		/// ファイルを書き出したMinecraftのデータバージョンを取得／設定します。
		/// </summary>
		public int DataVersion {
			get { return _dataVersion; }
			set { _dataVersion = value; }
		}
		/// <summary>
		/// このオブジェクトに登録されているEntityを取得します。
		/// </summary>
		public EntityCollection Entities {
			get { return _entities; }
		}
		/// <summary>
		/// 全体がstructure_voidの構造体を作成します。
		/// </summary>
		public StructureTemplate(int width, int height, int length)
			: base(width, height, length) {
			_blocks = new int[_width * _height * _length];
			_metadata = new int[_width * _height * _length];
			// Every cell starts as structure void, so a new template saves an empty blocks list
			// until SetBlock fills cells.
			for (int i = 0; i < _blocks.Length; i++) {
				_blocks[i] = StructureVoid;
			}
		}
		public override int GetBlockId(int x, int y, int z) {
			return _blocks[ToIndex(x, y, z)];
		}
		public override int GetBlockMetadata(int x, int y, int z) {
			return _metadata[ToIndex(x, y, z)];
		}
		public override void SetBlock(int x, int y, int z, int blockId, int meta) {
			_blocks[ToIndex(x, y, z)] = blockId;
			_metadata[ToIndex(x, y, z)] = meta;
		}
		public override void SetBlock(int x, int y, int z, int blockId) {
			SetBlock(x, y, z, blockId, 0);
		}
		protected int ToIndex(int x, int y, int z) {
			if (!Contains(x, y, z))
				throw new ArgumentOutOfRangeException();
			// x varies fastest, then z, then y. In a box 4 wide and 3 long, (1,2,2) maps to 1 +
			// 2*4 + 2*3*4 = 33. Out-of-range coordinates throw before any array or dictionary
			// access.
			return x + z * _width + y * _length * _width;
		}
		public override bool Contains(int x, int y, int z) {
			return
				x >= 0 && y >= 0 && z >= 0 &&
				x < Width && y < Height && z < Length;
		}
		public override void AddTileEntityTag(int x, int y, int z, NBTTagCompound compound) {
			_tileEntities[ToIndex(x, y, z)] = compound;
		}
		public override void RemoveTileEntityTag(int x, int y, int z) {
			_tileEntities.Remove(ToIndex(x, y, z));
		}
		public override NBTTagCompound GetTileEntityTag(int x, int y, int z) {
			NBTTagCompound compound;
			return _tileEntities.TryGetValue(ToIndex(x, y, z), out compound) ? compound : null;
		}
		public override bool IsLoadable(NBTTagCompound root) {
			return
				root.ContainsKey("size") &&
				root.ContainsKey("palette") &&
				root.ContainsKey("blocks");
		}
		private static NBTTagList IntList(string name, params int[] values) {
			var list = new NBTTagList(name, NBTTagType.TAG_Int);
			foreach (int v in values) {
				list.Add(new NBTTagInt(v));
			}
			return list;
		}
		public override NBTTagCompound SaveToNBT() {
			var palette = new NBTTagList("palette", NBTTagType.TAG_Compound);
			var states = new Dictionary<long, int>();
			var blocks = new NBTTagList("blocks", NBTTagType.TAG_Compound);
			// The y, z, x loop order matches ToIndex, so blocks and new palette entries are
			// emitted in increasing index order.
			for (int y = 0; y < _height; y++)
				for (int z = 0; z < _length; z++)
					for (int x = 0; x < _width; x++) {
						int i = ToIndex(x, y, z);
						if (_blocks[i] == StructureVoid) {
							continue;
						}
						// The id goes in the high 32 bits and the metadata in the low 32. The uint
						// cast stops a negative metadata from sign-extending over the id bits. For
						// example, id 35 with metadata 14 gives (35 << 32) | 14.
						long key = ((long)_blocks[i] << 32) | (uint)_metadata[i];
						if (!states.ContainsKey(key)) {
							states.Add(key, palette.Count);
							var info = BlockData.GetInfo(_blocks[i]);
							var entry = new NBTTagCompound { { "Name", info.FullName } };
							var properties = new NBTTagCompound();
							foreach (var property in info.GetProperties(_metadata[i])) {
								properties.Add(property.Key, property.Value);
							}
							// Metadata that yields no properties produces a palette entry holding
							// only Name.
							if (properties.Count > 0) {
								entry.Add("Properties", properties);
							}
							palette.Add(entry);
						}
						var block = new NBTTagCompound {
							{ "state", states[key] },
							IntList("pos", x, y, z),
						};
						if (_tileEntities.ContainsKey(i)) {
							block.Add("nbt", _tileEntities[i]);
						}
						blocks.Add(block);
					}
			var entities = new NBTTagList("entities", NBTTagType.TAG_Compound);
			foreach (NBTTagCompound entity in _entities) {
				// Each entity needs a Pos list of at least three doubles. blockPos floors them, so
				// a coordinate of -0.5 becomes -1.
				var pos = (NBTTagList)entity["Pos"];
				var position = new NBTTagList("pos", NBTTagType.TAG_Double);
				for (int i = 0; i < 3; i++) {
					position.Add(new NBTTagDouble(pos.GetDouble(i)));
				}
				entities.Add(new NBTTagCompound {
					position,
					IntList("blockPos", (int)Math.Floor(pos.GetDouble(0)), (int)Math.Floor(pos.GetDouble(1)), (int)Math.Floor(pos.GetDouble(2))),
					{ "nbt", entity },
				});
			}
			return new NBTTagCompound {
				{ "DataVersion", _dataVersion },
				IntList("size", _width, _height, _length),
				palette,
				blocks,
				entities,
			};
		}
		/// <summary>
		/// NBTタグから新規にストラクチャーを作成します。
		/// </summary>
		/// <param name="root"></param>
		/// <returns></returns>
		public static StructureTemplate LoadFromNBT(NBTTagCompound root) {
			if (
				!root.ContainsKey("size") ||
				!root.ContainsKey("palette") ||
				!root.ContainsKey("blocks")) {
				throw new ArgumentException("Unknown format");
			}
			var size = (NBTTagList)root["size"];
			var data = new StructureTemplate(size.GetInt(0), size.GetInt(1), size.GetInt(2));
			if (root.ContainsKey("DataVersion")) {
				// Without a DataVersion tag, the constructor's default value is kept.
				data._dataVersion = root.GetInt("DataVersion");
			}
			// パレットの名前とプロパティをID/metadata値にする。知らない名前は空気になる。
			var states = new List<BlockSet>();
			// Resolving the palette first lets each block's state index select its BlockSet by
			// position in this list.
			foreach (NBTTagCompound entry in (NBTTagList)root["palette"]) {
				var properties = new Dictionary<string, string>();
				var tag = entry.GetCompound("Properties");
				foreach (string key in tag.Keys) {
					properties.Add(key, tag.GetString(key));
				}
				states.Add(BlockData.GetFromProperties(entry.GetString("Name"), properties));
			}
			foreach (NBTTagCompound block in (NBTTagList)root["blocks"]) {
				var pos = (NBTTagList)block["pos"];
				var state = states[block.GetInt("state")];
				// Negative metadata from the palette lookup is clamped to 0 before it is stored.
				data.SetBlock(pos.GetInt(0), pos.GetInt(1), pos.GetInt(2), state.BlockID, Math.Max(state.Metadata, 0));
				if (block.ContainsKey("nbt")) {
					data.AddTileEntityTag(pos.GetInt(0), pos.GetInt(1), pos.GetInt(2), block.GetCompound("nbt"));
				}
			}
			if (root.ContainsKey("entities", NBTTagType.TAG_List)) {
				foreach (NBTTagCompound entity in (NBTTagList)root["entities"]) {
					var nbt = entity.GetCompound("nbt");
					// The outer pos list, cloned, replaces any Pos inside the entity's nbt, so the
					// outer position wins over the stored one.
					var pos = (NBTTagList)((NBTTagList)entity["pos"]).Clone();
					nbt.Remove("Pos");
					nbt.Add("Pos", pos);
					data._entities.Add(nbt);
				}
			}
			return data;
		}
	}
}
