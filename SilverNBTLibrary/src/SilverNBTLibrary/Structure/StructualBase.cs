namespace SilverNBTLibrary.Structure {
	/// <summary>
	/// Base for box-shaped structures. The size is set only by the constructor and exposed
	/// read-only.
	/// </summary>
	public abstract class StructualBase : IStructualObject {
		protected int _width;
		protected int _height;
		protected int _length;
		/// <summary>
		/// 指定した座標が領域内に存在するかを返します。
		/// </summary>
		/// <param name="x">X座標</param>
		/// <param name="y">Y座標</param>
		/// <param name="z">Z座標</param>
		/// <returns></returns>
		public abstract bool Contains(int x, int y, int z);
		/// <summary>
		/// ブロックIDを取得します。
		/// </summary>
		/// <param name="x">X座標</param>
		/// <param name="y">Y座標</param>
		/// <param name="z">Z座標</param>
		/// <returns></returns>
		public abstract int GetBlockId(int x, int y, int z);
		/// <summary>
		/// metadata値を取得します。
		/// </summary>
		/// <param name="x">X座標</param>
		/// <param name="y">Y座標</param>
		/// <param name="z">Z座標</param>
		/// <returns></returns>
		public abstract int GetBlockMetadata(int x, int y, int z);
		/// <summary>
		/// 指定した位置のブロックを設置します。
		/// </summary>
		/// <param name="x">X座標</param>
		/// <param name="y">Y座標</param>
		/// <param name="z">Z座標</param>
		/// <param name="blockId">Blockのid</param>
		/// <param name="meta">metadata値</param>
		public abstract void SetBlock(int x, int y, int z, int blockId, int meta);
		/// <summary>
		/// 指定した位置のブロックを設置します。
		/// </summary>
		/// <param name="x">X座標</param>
		/// <param name="y">Y座標</param>
		/// <param name="z">Z座標</param>
		/// <param name="blockId">Blockのid</param>
		public abstract void SetBlock(int x, int y, int z, int blockId);
		/// <summary>
		/// 指定した場所にTileEntityのNBT情報をセットします。
		/// </summary>
		/// <param name="x">X座標</param>
		/// <param name="y">Y座標</param>
		/// <param name="z">Z座標</param>
		/// <param name="compound">保存するnbt情報</param>
		public abstract void AddTileEntityTag(int x, int y, int z, NBTTagCompound compound);
		/// <summary>
		/// 指定した座標のTileEntityのデータを消去します。
		/// </summary>
		/// <param name="x">X座標</param>
		/// <param name="y">Y座標</param>
		/// <param name="z">Z座標</param>
		public abstract void RemoveTileEntityTag(int x, int y, int z);
		/// <summary>
		/// 指定した座標のTileEntity情報を取得します。
		/// </summary>
		/// <param name="x">X座標</param>
		/// <param name="y">Y座標</param>
		/// <param name="z">Z座標</param>
		/// <returns></returns>
		public abstract NBTTagCompound GetTileEntityTag(int x, int y, int z);
		/// <summary>
		/// 内部データをnbtに変換します。
		/// </summary>
		/// <returns></returns>
		public abstract NBTTagCompound SaveToNBT();
		/// <summary>
		/// NBTが読み込み可能な形式かを返します。
		/// </summary>
		/// <param name="compound">対象のnbt情報</param>
		/// <returns></returns>
		public abstract bool IsLoadable(NBTTagCompound compound);
		/// <summary>
		/// In Schematic.Contains, Width bounds x, Height bounds y and Length bounds z.
		/// </summary>
		public int Width {
			get { return _width; }
		}
		public int Height {
			get { return _height; }
		}
		public int Length {
			get { return _length; }
		}
		/// <summary>
		/// Leaves every dimension at zero, so no coordinate is inside the box.
		/// </summary>
		public StructualBase() {
		}
		/// <summary>
		/// Sizes are stored as given. Zero or negative values are not rejected here.
		/// </summary>
		public StructualBase(int width, int height, int length) {
			_width = width;
			_height = height;
			_length = length;
		}
	}
}
