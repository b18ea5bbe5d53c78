using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace SilverNBTLibrary.World
{
  public class World : IDisposable
  {
    /// <summary>
    /// Accesses this worlds overworld.
    /// (Overworld is the regular normal minecraft world)
    /// </summary>
    public Dimension OverWorld
    {
      get { return theOverWorld; }
    }
    /// <summary>
    /// Accesses this worlds nether world.
    /// (Nether is the nether portal world)
    /// </summary>
    public Dimension Nether
    {
      get { return netherWorld; }
    }
    /// <summary>
    /// Accesses this worlds "the end" world
    /// </summary>
    public Dimension TheEnd
    {
      get { return endWorld; }
    }
    /// <summary>
    /// Returns true if this world has an overworld dimension
    /// </summary>
    public bool ExistsOverWorld
    {
      get { return theOverWorld != null; }
    }
    /// <summary>
    /// Returns true if this world has an nether dimension
    /// </summary>
    public bool ExistsNether
    {
      get { return netherWorld != null; }
    }
    /// <summary>
    /// Returns true if this world has an the end dimension
    /// </summary>
    public bool ExistsTheEnd
    {
      get { return endWorld != null; }
    }
    /// <summary>
    /// Returns all of the dimensions within this world
    /// </summary>
    public List<Dimension> Worlds
    {
      get { return worlds; }
    }
    /// <summary>
    /// Private containing list of all dimensions
    /// </summary>
    List<Dimension> worlds = new List<Dimension>();
    /// <summary>
    /// References to the overworld, nether and end dimensions
    /// </summary>
    private Dimension theOverWorld, netherWorld, endWorld;
    /// <summary>
    /// Creates a new World from a bunch of Dimensions, and assigns fields
    /// </summary>
    private World(List<Dimension> dims)
    {
      worlds = dims;
      // Dimension IDs are fixed here: 0 is the overworld, -1 the nether and 1 the end. Any of them
      // may be null when its folder was not found.
      theOverWorld = GetDimension(0);
      netherWorld = GetDimension(-1);
      endWorld = GetDimension(1);
      // Only the nether and the end get SkyFlag set; the overworld's flag is left as the Dimension
      // sets it.
      if (ExistsNether)
        netherWorld.SkyFlag = true;
      if (ExistsTheEnd)
        endWorld.SkyFlag = true;
    }
    /// <summary>
    /// gets a dimension with an id
    /// returns null if there is no dimesions with that ID 
    /// using ExistsDimension(int) is a better way to check if there is data
    /// before hand
    /// </summary>
    public Dimension GetDimension(int dimensionId)
    {
      // Linear scan that returns the first match, so if two folders report the same ID the one
      // listed first wins.
      for (int i = 0; i < worlds.Count; i++)
        if (worlds[i].DimensionID == dimensionId)
          return worlds[i];
      return null;
    }
    /// <summary>
    /// Checks to see if there is a dimension with a dimension ID
    /// </summary>
    public bool ExistsDimension(int dimensionId)
    {
      return GetDimension(dimensionId) != null;
    }
    /// <summary>
    /// Disposes all of the dimensions insed this world
    /// </summary>
    public void Dispose()
    {
      // Goes over the same list Worlds returns, so dimensions added through it are also saved and
      // disposed.
      for (int i = 0; i < worlds.Count; i++)
        worlds[i].Dispose();
    }
    /// <summary>
    /// Saves all unsaved data in all dimensions inside this world
    /// </summary>
    public void Save()
    {
      for (int i = 0; i < worlds.Count; i++)
        worlds[i].Save();
    }
    /// <summary>
    /// Loads a world from a directory holding its "region" and "DIM" dimension folders
    /// </summary>
    public static World FromDirectory(string path)
    {
      if (!Directory.Exists(path))
        throw new DirectoryNotFoundException(path);
      List<Dimension> dims = new List<Dimension>();
      string[] dirs = Directory.GetDirectories(path);
      for (int i = 0; i < dirs.Length; i++)
      {
        string dirName = Path.GetFileName(dirs[i]);
        // Folder names are compared case-sensitively. Other folders are skipped, and a folder with
        // neither gives a world with no dimensions.
        if (dirName == "region")
          dims.Add(new Dimension(dirs[i]));
        else if (dirName.StartsWith("DIM"))
          dims.Add(new Dimension(dirs[i]));
      }
      return new World(dims);
    }
    public override int GetHashCode()
    {
      return worlds.Count;
    }
    /// <summary>
    /// The index is a dimension ID, not a list position, so world[1] is the end and an unknown ID
    /// gives null rather than an exception.
    /// </summary>
    public Dimension this[int index]
    {
      get { return GetDimension(index); }
    }
  }
}
