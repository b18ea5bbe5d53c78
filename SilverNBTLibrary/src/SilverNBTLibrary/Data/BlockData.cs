/*
 * Looks up block descriptions in one shared registry, by numeric id or by full name, and builds a
 * BlockSet from a block name plus a property map. Numeric lookups that miss fall back to the entry
 * for id 0, while name lookups that miss give null, which GetFromProperties turns into air. The
 * ToCommandCase and ToEnumCase helpers convert underscore-separated names to other casings.
 * BlockInfos must hold a dictionary before any registry member is used, or each call throws
 * NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace SilverNBTLibrary.Data {
    public static partial class BlockData {
        private static BlockRegistry _registry = new BlockRegistry();

        public static BlockRegistry Registry {
            get { return _registry; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public partial class BlockRegistry {
            /// <summary>
            /// Static, so every BlockRegistry instance reads and writes the same dictionary.
            /// </summary>
            public static Dictionary<int, BlockInfo> BlockInfos;

            public BlockInfo this[int id] {
                get { return BlockInfos[id]; }
                set { BlockInfos[id] = value; }
            }

            public BlockInfo this[string id] {
                get {
                    // Linear scan with exact, case-sensitive match; gives null when no FullName
                    // matches and the first match when several do.
                    return BlockInfos.Values.FirstOrDefault(a => a.FullName == id);
                }
            }

            public bool ContainsKey(int id) {
                return BlockInfos.ContainsKey(id);
            }

            /// <summary>
            /// A duplicate id leaves the existing entry in place and returns false instead of
            /// throwing.
            /// </summary>
            public bool Add(int id, BlockInfo info) {
                if (BlockInfos.ContainsKey(id)) return false;
                BlockInfos.Add(id, info);
                return true;
            }

            public void Clear() {
                BlockInfos.Clear();
            }
        }

        public static BlockInfo GetInfo(BlockSet set) {
            return GetInfo(set.BlockID);
        }

        public static BlockInfo GetInfo(Blocks block) {
            return GetInfo((int)block);
        }

        public static BlockInfo GetInfo(int id) {
            if (Registry.ContainsKey(id)) {
                return Registry[id];
            }
            // If id 0 is itself absent, this indexer throws KeyNotFoundException.
            return Registry[0];
        }

        public static BlockInfo GetInfo(string fullname) {
            return Registry[fullname];
        }

        public static BlockSet GetFromProperties(string fullName, Dictionary<string, string> properties) {
            var bd = GetInfo(fullName);
            if (bd == null) {
                return BlockSet.Air;
            }

            var metadata = bd.GetMetadata(properties);
            return new BlockSet(bd.BlockId, metadata);
        }

        [Obsolete]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool IsOpacity(BlockSet bs) {
            // True only when the block's Opacity is exactly 0.
            return GetInfo(bs).Opacity == 0;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        public static int GetLightLevel(BlockSet bs) {
            return GetInfo(bs).LightValue;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        public static bool HasTileEntity(BlockSet bs) {
            return GetInfo(bs).HasTileEntity;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        public static int GetLightOpacity(BlockSet bs) {
            return GetInfo(bs).Opacity;
        }
        
        /// <summary>
        /// Converts the enum member's name, so it depends on how the members are spelled.
        /// </summary>
        public static string ToCommandCase(this Blocks blk) {
            return ToCommandCase(blk.ToString());
        }

        public static string ToCommandCase(string self) {
            if (string.IsNullOrEmpty(self)) {
                return self;
            }

            // RemoveEmptyEntries drops the empty pieces left by leading, trailing or doubled
            // underscores.
            string[] parts = self.Split(new []{'_'}, StringSplitOptions.RemoveEmptyEntries);

            // Lowercases the first character of each piece and joins the pieces with no separator,
            // e.g. "Stone_Brick" becomes "stonebrick".
            return parts.Select(s => char.ToLowerInvariant(s[0]) + s.Substring(1, s.Length - 1)).Aggregate(string.Empty, (s1, s2) => s1 + s2);
        }

        public static string ToEnumCase(string self) {
            if (string.IsNullOrEmpty(self)) {
                return self;
            }

            // Uppercases the input's first character and replaces the converted first character
            // with it, e.g. "stone_brick" becomes "stonebrick" and then "Stonebrick".
            return ToCommandCase(self).Insert(0, char.ToUpperInvariant(self[0]).ToString()).Remove(1, 1);
        }
    }
}
