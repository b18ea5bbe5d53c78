/*
 * Holds a command block's command, success count, custom name, last output and output-tracking
 * flag. It loads them from an NBT compound after the base coordinates and writes them back into a
 * compound the same way. Reading sets each field only when its key is present, so any absent key
 * leaves the current value in place.
 */
namespace SilverNBTLibrary.World.TileEntities
{
    internal class TileEntityCommandBlock : TileEntity
    {
        private string _command;

        private int _successCount;

        private string _customName;

        private string _lastOutput;
        private bool _trackOutput;

        /// <summary>
        /// A constant name declared as a plain property rather than an override, and not used by
        /// the read or write methods here.
        /// </summary>
        public string TileID
        {
            get { return "Control"; }
        }

        public string Command
        {
            get { return _command; }
            // Null assignments are ignored, so the previous command is kept.
            set
            {
                if (value != null) {
                    _command = value;
                }
            }
        }

        public int SuccessCount
        {
            get { return _successCount; }
            set { _successCount = value; }
        }

        public string CustomName
        {
            get { return _customName; }
            set { _customName = value; }
        }

        public string LastOutput
        {
            get { return _lastOutput;}
            set { _lastOutput = value; }
        }

        public bool TrackOutput
        {
            get { return _trackOutput;}
            set { _trackOutput = value; }
        }

        internal override void ReadFromNBT(NBTTagCompound compound)
        {
            base.ReadFromNBT(compound);

            if (compound.ContainsKey("Command", NBTTagType.TAG_String))
            {
                _command = compound.GetString("Command");
            }

            // Unlike the other keys, this one is checked by name only, with no tag type required.
            if (compound.ContainsKey("SuccessCount"))
            {
                _successCount = compound.GetInt("SuccessCount");
            }

            if (compound.ContainsKey("CustomName", NBTTagType.TAG_String))
            {
                _customName = compound.GetString("CustomName");
            }

            if (compound.ContainsKey("LastOutput", NBTTagType.TAG_String))
            {
                _lastOutput = compound.GetString("LastOutput");
            }

            // The flag is stored as a byte tag and read back as a bool.
            if (compound.ContainsKey("TrackOutput", NBTTagType.TAG_Byte))
            {
                _trackOutput = compound.GetBool("TrackOutput");
            }
        }

        internal override void WriteToNBT(NBTTagCompound compound)
        {
            base.WriteToNBT(compound);

            // Command, success count and the tracking flag are written every time, while the name
            // and last output are written only when set, so a later read leaves unset ones as they
            // were.
            compound.Add("Command", _command);
            compound.Add("SuccessCount", _successCount);
            compound.Add("TrackOutput", _trackOutput);
            if (_customName != null)
            {
                compound.Add("CustomName", _customName);
            }
            if (_lastOutput != null)
            {
                compound.Add("LastOutput", _lastOutput);
            }
        }
    }
}
