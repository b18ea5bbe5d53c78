using System           ;
using System.Collections.Generic;
using System.ComponentModel;

namespace SilverNBTLibrary
{
    /// <summary>
    /// A list of the vaious NBT tag types.
    /// </summary>
    /// <remarks>
    /// These enumerations are maintained for compatibility purposes
    /// and may be considered obsolete.
    /// </remarks>
    /// <seealso cref="NBTConstants"/>
    public enum NBTTagType
    {
        /// <summary>
        /// Obsolete. Left as-is for compatibility purposes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        TAG_End = 0,

        /// <summary>
        /// Obsolete. Left as-is for compatibility purposes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        TAG_Byte = 1,

        /// <summary>
        /// Obsolete. Left as-is for compatibility purposes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        TAG_Short = 2,

        /// <summary>
        /// Obsolete. Left as-is for compatibility purposes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        TAG_Int = 3,

        /// <summary>
        /// Obsolete. Left as-is for compatibility purposes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        TAG_Long = 4,

        /// <summary>
        /// Obsolete. Left as-is for compatibility purposes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        TAG_Float = 5,

        /// <summary>
        /// Obsolete. Left as-is for compatibility purposes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        TAG_Double = 6,

        /// <summary>
        /// Obsolete. Left as-is for compatibility purposes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        TAG_Byte_Array = 7,

        /// <summary>
        /// Obsolete. Left as-is for compatibility purposes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        TAG_String = 8,

        /// <summary>
        /// Obsolete. Left as-is for compatibility purposes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        TAG_List = 9,

        /// <summary>
        /// Obsolete. Left as-is for compatibility purposes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        TAG_Compound = 10,

        /// <summary>
        /// Obsolete. Left as-is for compatibility purposes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete]
        TAG_Int_Array = 11,


        /// <summary>
        /// An unknown tag type.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Identifies the end tag.
        /// </summary>
        /// <seealso cref="NBTTagEnd"/>
        End = 0x00,

        /// <summary>
        /// Identifies the byte tag.
        /// </summary>
        /// <seealso cref="NBTTagByte"/>
        Byte = 0x01,

        /// <summary>
        /// Identifies the short tag.
        /// </summary>
        /// <seealso cref="NBTTagShort"/>
        Short = 0x02,

        /// <summary>
        /// Identifies the int tag.
        /// </summary>
        /// <seealso cref="NBTTagInt"/>
        Int = 0x03,

        /// <summary>
        /// Identifies the long tag.
        /// </summary>
        /// <seealso cref="NBTTagLong"/>
        Long = 0x04,

        /// <summary>
        /// Identifies the float tag.
        /// </summary>
        /// <seealso cref="NBTTagFloat"/>
        Float = 0x05,

        /// <summary>
        /// Identifies the double tag.
        /// </summary>
        /// <seealso cref="NBTTagDouble"/>
        Double = 0x06,

        /// <summary>
        /// Identifies the byte array tag.
        /// </summary>
        /// <seealso cref="NBTTagByteArray"/>
        ByteArray = 0x07,

        /// <summary>
        /// Identifies the string tag.
        /// </summary>
        /// <seealso cref="NBTTagString"/>
        String = 0x08,

        /// <summary>
        /// Identifies the list tag.
        /// </summary>
        /// <seealso cref="NBTTagList"/>
        List = 0x09,

        /// <summary>
        /// Identifies the compound tag.
        /// </summary>
        /// <seealso cref="NBTTagCompound"/>
        Compound = 0x0A,

        /// <summary>
        /// Identifies the integer array tag.
        /// </summary>
        /// <seealso cref="NBTTagIntArray"/>
        IntArray = 0x0B,

        /// <summary>
        /// Identifies the long array tag.
        /// </summary>
        /// <seealso cref="NBTTagLongArray"/>
        LongArray = 0x0C,
    }
}
