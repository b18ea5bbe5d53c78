/*
 * Copies blocks, tile entity tags and entities from one structure into another of the same size,
 * and can also create the destination.
 */
using System;
using SilverNBTLibrary.Data;
using SilverNBTLibrary.World;

namespace SilverNBTLibrary.Structure {
	/// <summary>
	/// StructualBaseに関する変換処理を実行するメソッドを保持した静的クラス。
	/// </summary>
	public static class StructureConverter {
		/// <summary>
		/// 指定した構造体に変換します。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="source"></param>
		/// <returns></returns>
		public static T CovertTo<T>(StructualBase source) where T : StructualBase {
			// T must have a public constructor taking width, height and length as ints; otherwise
			// Activator throws.
			var result = (T)Activator.CreateInstance(typeof(T), source.Width, source.Height, source.Length);
			CovertTo(source, result);
			return result;
		}
		/// <summary>
		/// 指定した構造体に変換します。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="source"></param>
		/// <param name="destination"></param>
		public static void CovertTo<T>(IStructualObject source, T destination) where T : IStructualObject {
			// Any dimension mismatch throws ArgumentException before anything is written.
			if (source.Width != destination.Width ||
				source.Height != destination.Height ||
				source.Length != destination.Length) {
				throw new ArgumentException();
			}
			for (int z = 0; z < source.Length; z++) {
				for (int y = 0; y < source.Height; y++) {
					for (int x = 0; x < source.Width; x++) {
						// Values pass through the destination's SetBlock unchanged, so a Schematic
						// target narrows ids above 255 to a byte.
						destination.SetBlock(x, y, z, source.GetBlockId(x, y, z), source.GetBlockMetadata(x, y, z));
						NBTTagCompound tag;
						if ((tag = source.GetTileEntityTag(x,y,z)) != null) {
							// The same compound instance is passed to the destination, not a copy.
							destination.AddTileEntityTag(x, y, z, tag);
						}
					}
				}
			}
			var srcEnt = source as IEntityContainer;
			var dstEnt = destination as IEntityContainer;
			if (srcEnt != null && dstEnt != null) {
				// Entities are copied only when both sides implement IEntityContainer, and each
				// compound is appended to the destination's collection.
				foreach (NBTTagCompound ent in srcEnt.Entities) {
					dstEnt.Entities.Add(ent);
				}
			}
		}
	}
}
