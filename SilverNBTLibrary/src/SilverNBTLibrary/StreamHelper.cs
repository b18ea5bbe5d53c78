/*
 * Reads and writes NBT primitive values in big-endian order through BinaryReader and BinaryWriter.
 * Conversion goes through BitConverter, and the bytes are reversed when the machine is
 * little-endian. Every multi-byte write passes through WriteBigEndian, and every multi-byte read
 * passes through ReadBigEndian, which also rejects short reads. Strings carry a 16-bit length
 * prefix followed by their UTF-8 bytes.
 */
using System;
using System.IO;
using System.Text;

namespace SilverNBTLibrary
{
    /// <summary>
    /// NBTのバイナリ形式 (ビッグエンディアン) で値を読み書きします
    /// </summary>
    internal static class StreamHelper
    {
        /// <summary>
        /// バイト列を書き込みます。リトルエンディアンの環境では逆順にします
        /// </summary>
        private static void WriteBigEndian(BinaryWriter bw, byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                // GetBytes returns bytes in machine order, so reversing them makes the output
                // big-endian. Each caller passes a freshly created array, so reversing it in place
                // affects nothing else.
                Array.Reverse(bytes);
            }
            bw.Write(bytes);
        }

        /// <summary>
        /// 指定した長さのバイト列を読み込み、この環境のバイト順に直します
        /// </summary>
        private static byte[] ReadBigEndian(BinaryReader br, int count)
        {
            byte[] bytes = br.ReadBytes(count);
            // ReadBytes returns fewer bytes at the end of the stream rather than throwing. This
            // check turns a truncated value into an EndOfStreamException instead of a garbled
            // number.
            if (bytes.Length != count)
            {
                throw new EndOfStreamException();
            }
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        public static void WriteHelper(BinaryWriter bw, byte value)
        {
            bw.Write(value);
        }

        public static void WriteHelper(BinaryWriter bw, short value)
        {
            WriteBigEndian(bw, BitConverter.GetBytes(value));
        }

        public static void WriteHelper(BinaryWriter bw, int value)
        {
            WriteBigEndian(bw, BitConverter.GetBytes(value));
        }

        public static void WriteHelper(BinaryWriter bw, long value)
        {
            WriteBigEndian(bw, BitConverter.GetBytes(value));
        }

        public static void WriteHelper(BinaryWriter bw, float value)
        {
            WriteBigEndian(bw, BitConverter.GetBytes(value));
        }

        public static void WriteHelper(BinaryWriter bw, double value)
        {
            WriteBigEndian(bw, BitConverter.GetBytes(value));
        }

        /// <summary>
        /// UTF-8のバイト数を符号なし16bitで書き込み、続けてそのバイト列を書き込みます
        /// </summary>
        public static void WriteHelper(BinaryWriter bw, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            // The byte count is cast unchecked to short and written as two big-endian bytes, which
            // the reader treats as unsigned. For example, 40000 bytes is written as 0x9C 0x40 and
            // read back as 40000.
            WriteHelper(bw, unchecked((short)bytes.Length));
            bw.Write(bytes);
        }

        public static byte ReadByteHelper(BinaryReader br)
        {
            return br.ReadByte();
        }

        public static short ReadInt16Helper(BinaryReader br)
        {
            return BitConverter.ToInt16(ReadBigEndian(br, 2), 0);
        }

        public static int ReadInt32Helper(BinaryReader br)
        {
            return BitConverter.ToInt32(ReadBigEndian(br, 4), 0);
        }

        public static long ReadInt64Helper(BinaryReader br)
        {
            return BitConverter.ToInt64(ReadBigEndian(br, 8), 0);
        }

        public static float ReadSingleHelper(BinaryReader br)
        {
            return BitConverter.ToSingle(ReadBigEndian(br, 4), 0);
        }

        public static double ReadDoubleHelper(BinaryReader br)
        {
            return BitConverter.ToDouble(ReadBigEndian(br, 8), 0);
        }

        public static string ReadStringHelper(BinaryReader br)
        {
            // The prefix is read as unsigned, so lengths from 32768 to 65535 stay positive. A
            // length of 0 reads no bytes and gives an empty string.
            int length = BitConverter.ToUInt16(ReadBigEndian(br, 2), 0);
            byte[] bytes = br.ReadBytes(length);
            if (bytes.Length != length)
            {
                throw new EndOfStreamException();
            }
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// 同じ8bitを符号付きとして解釈します (200 → -56)
        /// </summary>
        public static sbyte ConvertToSbyte(byte value)
        {
            return unchecked((sbyte)value);
        }

        /// <summary>
        /// 同じ8bitを符号なしとして解釈します (-56 → 200)
        /// </summary>
        public static byte ConvertToByte(sbyte value)
        {
            return unchecked((byte)value);
        }
    }
}
