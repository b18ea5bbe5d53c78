/*
 * Converts NBT compounds to and from JSON text, XML text and the binary NBT format on streams and
 * files. The JSON methods hand the work to the tag's WriteText, or to one of two parsers chosen by
 * JsonEngine; XML goes through the serializable wrapper classes. Binary saving writes one named
 * root tag, optionally through GZip, and file saving buffers the whole output in memory before
 * writing it. Loading checks for the GZip header on a seekable stream, rewinds, and reads a named
 * root tag, returning null when that root is not a compound. The save and load methods close the
 * stream they are given.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using SilverNBTLibrary.Serialization;

namespace SilverNBTLibrary
{
    /// <summary>
    /// NBTTagCompoundとファイルストリームとの変換を行うコンバータを定義します
    /// </summary>
    public static class NBTFile
    {
        /// <summary>
        /// JSON形式で出力します
        /// </summary>
        /// <param name="tag">対象のCompoundタグ</param>
        /// <returns>対象のCompoundタグをJSON形式で文字列に変換したもの</returns>
        public static string ToJson(NBTTagCompound tag)
        {
            // Uses JsonOptions.Default; the tag writes itself and all its children into the
            // builder.
            StringBuilder sb = new StringBuilder();
            tag.WriteText(sb, JsonOptions.Default);
            return sb.ToString();
        }

        /// <summary>
        /// JSON形式で出力します
        /// </summary>
        /// <param name="tag">対象のCompoundタグ</param>
        /// <param name="options">フォーマットオプション</param>
        /// <returns>対象のCompoundタグをJSON形式で文字列に変換したもの</returns>
        public static string ToJson(NBTTagCompound tag, JsonOptions options)
        {
            StringBuilder sb = new StringBuilder();
            tag.WriteText(sb, options);
            return sb.ToString();
        }

        /// <summary>
        /// JSONの構文解析を行い、構文解析が成功すれば、変換したNBTTagCompoundタグを返します
        /// </summary>
        /// <param name="json">JSONの文字列</param>
        /// <returns>変換したNBTTagCompoundタグを返します</returns>
        public static NBTTagCompound FromJson(string json)
        {
            // Without an engine argument, the Accurate engine is used.
            return FromJson(json, JsonEngine.Accurate);
        }

        /// <summary>
        /// JSONの構文解析を行い、構文解析が成功すれば、変換したNBTTagCompoundタグを返します
        /// </summary>
        /// <param name="json">JSONの文字列</param>
        /// <param name="engine">使用するJSON変換エンジン</param>
        /// <returns>変換したNBTTagCompoundタグを返します</returns>
        public static NBTTagCompound FromJson(string json, JsonEngine engine)
        {
            // Any engine value other than Accurate goes to JsonToNBT.
            if (engine == JsonEngine.Accurate)
            {
                return ColoredJsonToNBT.Parse(json);
            }
            else
            {
                return JsonToNBT.Parse(json);
            }
        }

        /// <summary>
        /// XMLに形式で出力します
        /// </summary>
        /// <param name="compound">対象のCompoundタグ</param>
        /// <returns>XMLの文字列</returns>
        public static string ToXml(NBTTagCompound compound)
        {
            //内部ラッパークラスに突っ込む
            var data = SerializableTagBase.From(compound);
            //シリアライザでXMLに突っ込む
            XmlSerializer xs = new XmlSerializer(
                typeof(SerializableTagBase.TagCompound),
                new Type[] { 
                    typeof(SerializableTagBase.TagByte),
                    typeof(SerializableTagBase.TagByteArray),
                    typeof(SerializableTagBase.TagCompound),
                    typeof(SerializableTagBase.TagCompound),
                    typeof(SerializableTagBase.TagDouble),
                    typeof(SerializableTagBase.TagFloat),
                    typeof(SerializableTagBase.TagInt),
                    typeof(SerializableTagBase.TagCompound),
                    typeof(SerializableTagBase.TagIntArray),
                    typeof(SerializableTagBase.TagList),
                    typeof(SerializableTagBase.TagLong),
                    typeof(SerializableTagBase.TagLongArray),
                    typeof(SerializableTagBase.TagShort),
                    typeof(SerializableTagBase.TagString)
                });
            string result = null;
            using (StringWriter sw = new StringWriter())
            {
                // The extra types given to the serializer's constructor let it write the concrete
                // wrapper classes that appear where a base wrapper type is declared.
                xs.Serialize(sw, data);
                result = sw.ToString();
            }
            return result;
        }

        /// <summary>
        /// ストリームに対して、非圧縮形式でNBTTagCompoundを保存します
        /// </summary>
        /// <param name="path">出力先ストリーム</param>
        /// <param name="tag">出力するNBTTag</param>
        public static void SaveToStream(Stream path, NBTTagCompound tag)
        {
            // Uncompressed by default, unlike SaveToFile, which compresses unless told otherwise.
            SaveToStream(path, tag, false);
        }

        /// <summary>
        /// ストリームに対して、NBTTagCompoundを保存します
        /// </summary>
        /// <param name="path">出力先ストリーム</param>
        /// <param name="tag">出力するNBTTag</param>
        /// <param name="compress">圧縮して保存するか</param>
        public static void SaveToStream(Stream path, NBTTagCompound tag, bool compress)
        {
            // Disposing the writer closes the GZipStream, which writes its final block and then
            // closes path. The caller's stream cannot be used after this method returns.
            using (BinaryWriter stream = new BinaryWriter(compress ? (Stream)new GZipStream(path, CompressionMode.Compress) : path))
            {
                // Writes the compound as the single named root tag.
                NBTBase.WriteNamedTag(tag, stream);
                stream.Close();
            }
        }

        /// <summary>
        /// ファイルに対して、NBTTagCompoundを保存します
        /// </summary>
        /// <param name="path">出力先ファイル</param>
        /// <param name="tag">出力するNBTTag</param>
        /// <param name="compress">圧縮して保存するか</param>
        public static void SaveToFile(String path, NBTTagCompound tag, bool compress = true)
        {
            using (var ms = new MemoryStream())
            {
                // FileMode.Create replaces any existing file at path.
                using (FileStream fstr = new FileStream(path, FileMode.Create))
                {
                    SaveToStream(ms, tag, compress);
                    // ToArray still works after SaveToStream has closed the MemoryStream. The GZip
                    // data is complete by this point, because closing the GZipStream flushed it.
                    byte[] data = ms.ToArray();
                    fstr.Write(data, 0, data.Length);

                    ms.Close();
                    fstr.Close();
                }
            }
        }

        /// <summary>
        /// ストリームからNBTTagCompoundデータを詠み込みます
        /// </summary>
        /// <param name="path">入力元ストリーム</param>
        /// <returns></returns>
        public static NBTTagCompound LoadFromStream(Stream path)
        {
            bool compressed = false;
            using (var stream = new BinaryReader(path))
            {
                // Needs a seekable stream: it rewinds to 0 before and after reading the two header
                // bytes, so the root is read from the start even if the caller had moved Position.
                stream.BaseStream.Position = 0;
                byte head1 = stream.ReadByte();
                byte head2 = stream.ReadByte();
                // 0x1F 0x8B is the GZip magic number. A stream shorter than two bytes makes
                // ReadByte throw EndOfStreamException.
                compressed = head1 == 0x1f && head2 == 0x8b;
                stream.BaseStream.Position = 0;
                // The inner call wraps path again and closes it; disposing this reader afterwards
                // closes it once more.
                return LoadFromStream(path, compressed);
            }
        }

        /// <summary>
        /// ファイルからNBTTagCompoundデータを詠み込みます
        /// </summary>
        /// <param name="filePath">入力元ファイル</param>
        /// <returns></returns>

        public static NBTTagCompound LoadFromFile(String filePath)
        {
            using (Stream stream = File.OpenRead(filePath))
            {
                return LoadFromStream(stream);
            }
        }

        /// <summary>
        /// ストリームからNBTTagCompoundデータを詠み込みます
        /// </summary>
        /// <param name="path">入力元ストリーム</param>
        /// <param name="compressing">GZip圧縮されているか</param>
        /// <returns></returns>
        public static NBTTagCompound LoadFromStream(Stream path, bool compressing)
        {
            // When compressed, the GZipStream decompresses while reading and owns path, so it
            // closes path together with the reader.
            Stream source = path;
            if (compressing)
            {
                source = new GZipStream(path, CompressionMode.Decompress);
            }

            using (var stream = new BinaryReader(source))
            {
                NBTBase b = NBTBase.ReadNamedTag(stream);
                stream.Close();

                // A root of any other tag type yields null rather than an exception.
                NBTTagCompound tmp = b as NBTTagCompound;
                if (tmp != null)
                {
                    return tmp;
                }
            }
            return null;
        }
    }
}
