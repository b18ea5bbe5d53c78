using System;
using SilverNBTLibrary;

namespace NbtToJson
{
    /// <summary>
    /// Prints the NBT file named by the first argument as JSON-like text.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            NBTTagCompound root = NBTFile.LoadFromFile(args[0]);
            Console.WriteLine(NBTFile.ToJson(root));
        }
    }
}
