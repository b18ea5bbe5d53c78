using System           ;
using System.Linq      ;

namespace SilverNBTLibrary.Structure
{
    /// <summary>
    /// A interface that provides a set of methods and properties
    /// that allow manipulation of blocks within a particular form.
    /// </summary>
    /// <seealso cref="Chunk"/>
    /// <seealso cref="Subschematic"/>
    /// <seealso cref="Schematic"/>
    public interface IStructualObject
    {
        #region Properties (3)

        /// <summary>
        /// Gets the height of this instance.
        /// </summary>
        /// <value>An integer representing the height of this instance.</value>
        int Height { get; }

        /// <summary>
        /// Gets the length of this instance.
        /// </summary>
        /// <value>An integer representing the length of this instance.</value>
        int Length { get; }

        /// <summary>
        /// Gets the width of this instance.
        /// </summary>
        /// <value>An integer representing the width of this instance.</value>
        int Width { get; }

        #endregion Properties

        #region Methods (8) 

        /// <summary>
        /// Determines whether the specified coordinate is contained within this instance.
        /// </summary>
        /// <param name="x">The x component of the coordinate.</param>
        /// <param name="y">The y component of the coordinate.</param>
        /// <param name="z">The z component of the coordinate.</param>
        /// <returns>
        /// <c>true</c> if the specified coordinate is contained within this instance; otherwise, <c>false</c>.
        /// </returns>
        bool Contains(int x, int y, int z);

        /// <summary>
        /// Stores a block-entity compound for one block position. Unlike the block methods below,
        /// no exception is declared for a coordinate outside the bounds. Check Contains first to
        /// get the same result from Chunk, Subschematic and Schematic. Each implementer decides
        /// whether the compound is copied and what happens to one already stored there.
        /// </summary>
        void AddTileEntityTag(int x, int y, int z, NBTTagCompound compound);
        /// <summary>
        /// Removes the compound at one position. This interface does not fix what happens when
        /// nothing is stored there, so callers should not depend on it.
        /// </summary>
        void RemoveTileEntityTag(int x, int y, int z);
        /// <summary>
        /// Reads the compound at one position. Implementers decide whether an empty position
        /// returns null or throws, so handle both when the coordinate may hold no block entity.
        /// </summary>
        NBTTagCompound GetTileEntityTag(int x, int y, int z);


        /// <summary>
        /// Gets the block id of the specified coordinate from this instance.
        /// </summary>
        /// <param name="x">The x component of the coordinate.</param>
        /// <param name="y">The y component of the coordinate.</param>
        /// <param name="z">The z component of the coordinate.</param>
        /// <returns>
        /// The block id of the specified coordinate.
        /// </returns>
        /// <exception cref="System.ArgumentException">Thrown when the specified coordinate does not exist within this instance.</exception>
        int GetBlockId(int x, int y, int z);


        /// <summary>
        /// Gets the block metadata of the specified coordinate from this instance.
        /// </summary>
        /// <param name="x">The x component of the coordinate.</param>
        /// <param name="y">The y component of the coordinate.</param>
        /// <param name="z">The z component of the coordinate.</param>
        /// <returns>
        /// The block metadata of the specified coordinate.
        /// </returns>
        /// <exception cref="System.ArgumentException">Thrown when the specified coordinate does not exist within this instance.</exception>
        int GetBlockMetadata(int x, int y, int z);


        /// <summary>
        /// Sets the specified block id and block metadata value to the specified coordinate of this instance.
        /// </summary>
        /// <param name="x">The x component of the coordinate.</param>
        /// <param name="y">The y component of the coordinate.</param>
        /// <param name="z">The z component of the coordinate.</param>
        /// <param name="blockId">The block id to set.</param>
        /// <param name="meta">The block metadata to set.</param>
        /// <exception cref="System.ArgumentException">Thrown when the specified coordinate does not exist within this instance.</exception>
        void SetBlock(int x, int y, int z, int blockId, int meta);


        /// <summary>
        /// Sets the specified block id tp the specified coordinate of this instance.
        /// </summary>
        /// <param name="x">The x component of the coordinate.</param>
        /// <param name="y">The y component of the coordinate.</param>
        /// <param name="z">The z component of the coordinate.</param>
        /// <param name="blockId">The block id to set.</param>
        /// <exception cref="System.ArgumentException">Thrown when the specified coordinate does not exist within this instance.</exception>
        void SetBlock(int x, int y, int z, int blockId);


        #endregion Methods
    }
}
