namespace SilverNBTLibrary.World
{
    /// <summary>
    /// 4-bit values packed two to a byte, the even entry in the low nibble. The entry of x, y, z is
    /// (y &lt;&lt; (depthBits + 4)) | (z &lt;&lt; depthBits) | x, so with 4 bits (y &lt;&lt; 8) | (z &lt;&lt; 4) | x.
    /// </summary>
    public class NibbleArray
    {
        private readonly byte[] _data;

        private readonly int _depthBits;

        /// <summary>
        /// The backing bytes, as a chunk section saves them.
        /// </summary>
        public byte[] Data
        {
            get { return _data; }
        }

        /// <summary>
        /// One 16x16x16 section: 4096 entries in 2048 bytes.
        /// </summary>
        public NibbleArray()
            : this(4096)
        {
        }

        public NibbleArray(int entries)
        {
            _data = new byte[entries >> 1];
            _depthBits = 4;
        }

        /// <summary>
        /// Wraps loaded bytes without copying them.
        /// </summary>
        public NibbleArray(byte[] data, int depthBits)
        {
            _data = data;
            _depthBits = depthBits;
        }

        public int this[int x, int y, int z]
        {
            get
            {
                int index = (y << (_depthBits + 4)) | (z << _depthBits) | x;
                int b = _data[index >> 1];
                return (index & 1) == 0 ? b & 15 : (b >> 4) & 15;
            }
            set
            {
                int index = (y << (_depthBits + 4)) | (z << _depthBits) | x;
                int i = index >> 1;
                if ((index & 1) == 0)
                {
                    _data[i] = (byte)((_data[i] & 240) | (value & 15));
                }
                else
                {
                    _data[i] = (byte)((_data[i] & 15) | ((value & 15) << 4));
                }
            }
        }
    }
}
