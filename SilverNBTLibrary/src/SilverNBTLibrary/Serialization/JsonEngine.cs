/*
 * Names two JSON engine choices, Accurate (0) and Fuzzy (1), by implicit numbering.
 */
namespace SilverNBTLibrary.Serialization
{
    public enum JsonEngine
    {
        Accurate                   ,
        Fuzzy                      ,
    }
}
