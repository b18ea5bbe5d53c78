/*
 * Names two light kinds: Block takes the implicit value 0 and Sky is set explicitly to 15.
 */
namespace SilverNBTLibrary.World
{
    public enum LightType
    {
        Block                      ,
        Sky = 15                   ,
    }
}
