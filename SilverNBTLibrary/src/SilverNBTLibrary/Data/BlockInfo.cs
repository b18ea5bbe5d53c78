/*
 * Describes one block type by numeric id, domain and name, with opacity, light and tile-entity
 * flags and a metadata table that starts as sixteen empty slots. It converts between a metadata
 * number and a property dictionary. Each slot's properties are laid over DefaultStatus.
 * GetProperties builds that merged view for one slot, and GetMetadata uses it to find the first
 * slot that agrees with the requested properties.
 */
namespace SilverNBTLibrary.Data {
	public class BlockInfo {
		private string _name;
		private int _id;
		private int _opacity;
		private int _light;
		private bool _hasTileEntity;

		public string FullName {
			// Joins domain and name with a colon: domain "minecraft" and name "stone" give
			// "minecraft:stone".
			get { return _domain + ":" + _name; }
		}
		public string Name {
			get { return _name; }
		}
		public string Domain {
			get { return _domain; }
		}
		public int BlockId {
			get { return _id; }
		}
		/// <summary>
		/// Blockの光を通さない度合。
		/// </summary>
		public int Opacity {
			get { return _opacity; }
			set { _opacity = value; }
		}
		/// <summary>
		/// Blockが発する光の強さ。
		/// </summary>
		public int LightValue {
			get { return _light; }
			set { _light = value; }
		}
		/// <summary>
		/// BlockがTileEntityで表現されるかどうか。
		/// </summary>
		public bool HasTileEntity {
			get { return _hasTileEntity; }
			set { _hasTileEntity = value; }
		}
		public Status DefaultStatus {
			get { return _defaultStatus; }
			set { _defaultStatus = value; }
		}
		public Status[] Metadata {
			get { return _status; }
			set { _status = value; }
		}
		public BlockInfo(Blocks block, string name)
			: this((int)block, name) {
		}
		/// <summary>
		/// These initializers run before every constructor body, so the two constructors without a
		/// domain keep "minecraft". DefaultStatus starts with no properties, and _status starts
		/// with sixteen null slots.
		/// </summary>
		private string _domain = "minecraft";
		private Status _defaultStatus = new Status(-1);
		private Status[] _status = new Status[16];

		public BlockInfo(int blockId, string name) {
			_id = blockId;
			_name = name;
		}
		public BlockInfo(Blocks block, string domain, string name)
			: this((int)block, domain, name) {
		}
		public BlockInfo(int blockId, string domain, string name) {
			_id = blockId;
			_name = name;
			_domain = domain;
		}
		/// <summary>
		/// プロパティからメタデータに変換します。
		/// </summary>
		/// <param name="properties"></param>
		/// <returns></returns>
		public int GetMetadata(System.Collections.Generic.Dictionary<string, string> properties) {
			// Requested properties are laid over the defaults, so any key the caller leaves out
			// still takes its default value.
			var state = new System.Collections.Generic.Dictionary<string, string>();
			foreach (string key in _defaultStatus.Properties.Keys) {
				state.Add(key, _defaultStatus.Properties[key]);
			}
			foreach (string key in properties.Keys) {
				if (state.ContainsKey(key)) {
					state[key] = properties[key];
				} else {
					state.Add(key, properties[key]);
				}
			}
			// Slots are tried from 0 upward and the first match wins. A key is compared only when
			// the slot's merged properties also contain it, so extra requested keys never cause a
			// mismatch. Example: defaults {facing:north}, request {facing:east}; slot 3 holding
			// {facing:east} matches, and its Status.Metadata is returned, which need not equal the
			// slot number.
			for (int meta = 0; meta < _status.Length; meta++) {
				if (_status[meta] != null) {
					var tempState = GetProperties(meta);
					bool matches = true;
					foreach (string key in state.Keys) {
						if (tempState.ContainsKey(key) &&
							state[key] != tempState[key]) {
							matches = false;
							break;
						}
					}
					if (matches) {
						return _status[meta].Metadata;
					}
				}
			}
			// No non-null slot agreed, so metadata 0 is the fallback.
			return 0;
		}
		/// <summary>
		/// メタデータからプロパティに変換します。
		/// </summary>
		/// <param name="metadata"></param>
		/// <returns></returns>
		public System.Collections.Generic.Dictionary<string, string> GetProperties(int metadata) {
			var result = new System.Collections.Generic.Dictionary<string, string>();
			foreach (string key in _defaultStatus.Properties.Keys) {
				result.Add(key, _defaultStatus.Properties[key]);
			}
			// A number past the end of the table, or an empty slot, yields the defaults alone.
			if (metadata < _status.Length && _status[metadata] != null) {
				foreach (string key in _status[metadata].Properties.Keys) {
					if (result.ContainsKey(key)) {
						result[key] = _status[metadata].Properties[key];
					} else {
						result.Add(key, _status[metadata].Properties[key]);
					}
				}
			}
			return result;
		}
		public class Status {
			private int _meta;
			public int Metadata {
				get { return _meta; }
				set { _meta = value; }
			}
			internal System.Collections.Generic.Dictionary<string, string> Properties {
				get { return _properties; }
			}
			public string this[string key] {
				get { return _properties[key]; }
				set { _properties[key] = value; }
			}
			private System.Collections.Generic.Dictionary<string, string> _properties = new System.Collections.Generic.Dictionary<string, string>();
			/// <summary>
			/// Arguments are read as key, value pairs: ("facing", "north") stores facing=north. An
			/// odd count or fewer than two arguments adds nothing, pairs with a null key are
			/// skipped, and a repeated key makes Dictionary.Add throw.
			/// </summary>
			public Status(int meta, params string[] properties) {
				_meta = meta;
				if (properties != null && properties.Length > 1 && properties.Length % 2 == 0) {
					for (int i = 0; i < properties.Length / 2; i++) {
						if (properties[i * 2] != null) {
							_properties.Add(properties[i * 2], properties[i * 2 + 1]);
						}
					}
				}
			}
		}
	}
}
