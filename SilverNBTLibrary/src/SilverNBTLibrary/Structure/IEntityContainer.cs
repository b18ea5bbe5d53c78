/*
 * Internal contract for types that expose their entity collection through a get-only property.
 */
namespace SilverNBTLibrary.Structure
{
    internal interface IEntityContainer
    {
        #region Properties (1)

        EntityCollection Entities { get; }

        #endregion Properties
    }
}
