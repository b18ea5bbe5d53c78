/*
 * Gives one value read back as any of six numeric types, from long down to byte, double and float.
 */
namespace SilverNBTLibrary.NBTAccess
{
    public interface IPrimitiveAccess
    {
        #region Methods (6) 

        long GetAsLong();
        int GetAsInt();
        short GetAsShort();
        byte GetAsByte();
        double GetAsDouble();
        float GetAsFloat();

        #endregion Methods
    }
}
