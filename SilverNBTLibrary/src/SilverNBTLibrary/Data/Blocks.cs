namespace SilverNBTLibrary.Data
{
    /// <summary>
    /// Block ids by name. Any other id is cast from its number; BlockData.Registry names them all.
    /// </summary>
    public enum Blocks
    {
        Air = 0,
    }
}
