/*
 * Wraps an entity's NBT compound and keeps cached X/Y/Z doubles in step with its Pos list. Each
 * position setter goes through SetPos, which writes all three values into the Pos list and the
 * cached fields together. CreateEntityFromNBT makes sure Pos exists and seeds the cached fields
 * from it, and WriteNBT copies the compound's entries into another compound.
 */
using System;
using SilverNBTLibrary.Data;
using SilverNBTLibrary.NBTAccess;

namespace SilverNBTLibrary.World;

public class Entity : ICloneable
{
    private NBTTagCompound tag;

    public NBTTagCompound NBTData
    {
        get => tag;
        set => tag = value;
    }

    private Entity ridingEntity;

    private double _posX;

    internal double PosX
    {
        get => _posX;
        set
        {
            // Passing the other two current values keeps them unchanged while Pos is rewritten.
            SetPos(value, PosY, PosZ);
        }
    }

    private double _posY;

    internal double PosY
    {
        get => _posY;
        set
        {
            SetPos(PosX, value, PosZ);
        }
    }

    private double _posZ;

    internal double PosZ
    {
        get => _posZ;
        set
        {
            SetPos(PosX, PosY, value);
        }
    }

    private string EntityName { get; set; }

    /// <summary>
    /// Adds an id tag and the entity data only when EntityName is set, otherwise writes nothing;
    /// returns true in both cases.
    /// </summary>
    internal bool WriteToNBTOptional(NBTTagCompound compound)
    {
        if (EntityName != null)
        {
            compound.Add("id", EntityName);
            WriteNBT(compound);
            return true;
        }
        return true;
    }

    internal void WriteNBT(NBTTagCompound compound)
    {
        foreach (string key in tag.Keys)
        {
            compound.Add(key, tag[key]);
        }
    }

    /// <summary>
    /// 位置のタグを取得
    /// </summary>
    /// <returns></returns>
    internal NBTTagList GetPos()
    {
        // A direct cast, so a Pos tag of another type throws InvalidCastException.
        return (NBTTagList)tag.GetTag("Pos");
    }

    /// <summary>
    /// A null argument clears the ridden entity.
    /// </summary>
    internal void MountEntity(Entity e)
    {
        if (e == null)
        {
            ridingEntity = null;
            return;
        }

        ridingEntity = e;
    }

    internal void SetPos(double x, double y, double z)
    {
        // Creates a Pos list of doubles when the tag lacks one, before its three slots are
        // written.
        if (!tag.ContainsKey("Pos"))
        {
            tag.Add("Pos", new NBTTagList("Pos") { ListTagType = NBTBase.NBTTypes.NBTTagDouble });
        }

        (tag.GetTag("Pos") as NBTTagList)[0] = new NBTTagDouble("", x);
        (tag.GetTag("Pos") as NBTTagList)[1] = new NBTTagDouble("", y);
        (tag.GetTag("Pos") as NBTTagList)[2] = new NBTTagDouble("", z);
        _posX = x;
        _posY = y;
        _posZ = z;
    }

    public static Entity CreateEntityFromNBT(NBTTagCompound tag)
    {
        // The tag is stored by reference, not copied, so later edits to the entity change the
        // caller's compound.
        var entity = new Entity();
        if (!tag.ContainsKey("Pos"))
        {
            tag.Add("Pos", new NBTTagList("Pos") { ListTagType = NBTBase.NBTTypes.NBTTagDouble });
        }

        entity.NBTData = tag;
        var pos = (NBTTagList)tag.GetTag("Pos");
        if (pos.Count == 3)
        {
            // The cached fields start at the stored position, so setting one keeps the other two.
            entity._posX = pos.GetDouble(0);
            entity._posY = pos.GetDouble(1);
            entity._posZ = pos.GetDouble(2);
        }
        return entity;
    }

    public object Clone()
    {
        // The copy holds the result of NBTData.Clone rather than the same compound reference.
        return new Entity() { NBTData = (NBTTagCompound)NBTData.Clone() };
    }
}
