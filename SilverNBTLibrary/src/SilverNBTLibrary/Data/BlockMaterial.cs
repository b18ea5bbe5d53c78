/*
 * Provides mutable block material flags plus four shared preset instances. The constructor makes a
 * material solid, grass-blocking and movement-blocking. Object initializers run afterwards, which
 * is how Air clears those flags, while Grass and Ground keep the constructor defaults.
 */
namespace SilverNBTLibrary.Data {
	/// <summary>
	/// Blockの材質を表すクラスです。
	/// </summary>
	public class BlockMaterial {
		public static BlockMaterial Air = new BlockMaterial() {
			Replaceable = true,
			IsSolid = false,
			CanBlockGrass = false,
			BlocksMovement=false,
		};
		public static BlockMaterial Grass = new BlockMaterial();
		public static BlockMaterial Ground = new BlockMaterial();
		public static BlockMaterial Wood = new BlockMaterial() {
			CanBurn = true,
		};
		public BlockMaterial() {
			IsSolid = true;
			CanBlockGrass = true;
			BlocksMovement = true;
		}
		public bool CanBurn { get; set; }
		public bool Replaceable { get; set; }
		public bool IsTranslucent { get; set; }
		public bool IsLiquid { get; set; }
		public bool IsSolid { get; set; }
		public bool BlocksMovement { get; set; }
		public bool CanBlockGrass { get; set; }
	}
}
