using System;
using System.Collections.Generic;
using System.IO;

namespace SilverNBTLibrary.World;

/// <summary>
/// An Anvil region file (r.X.Z.mca) of 32x32 chunks in 4 KiB sectors. Sector 0 holds one
/// big-endian int per chunk, (first sector &lt;&lt; 8) | sector count, and sector 1 their
/// timestamps. A stored chunk is its length, a compression byte (1 gzip, 2 zlib) and the data.
/// </summary>
public class RegionFile : IDisposable
{
    private const int SectorBytes = 4096;

    private readonly FileStream _file;
    private readonly int[] _offsets = new int[1024];
    private readonly List<bool> _sectorFree = new List<bool>();

    /// <summary>
    /// Opens the file to read and write. A missing or empty file gets an empty header.
    /// </summary>
    public RegionFile(string path)
    {
        _file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
        if (_file.Length < SectorBytes * 2)
        {
            _file.Position = 0;
            _file.Write(new byte[SectorBytes * 2], 0, SectorBytes * 2);
        }

        var sectors = (int)((_file.Length + SectorBytes - 1) / SectorBytes);
        for (var i = 0; i < sectors; i++)
        {
            _sectorFree.Add(i >= 2);
        }

        _file.Position = 0;
        var br = new BinaryReader(_file);
        for (var i = 0; i < 1024; i++)
        {
            _offsets[i] = StreamHelper.ReadInt32Helper(br);
            for (var s = 0; s < (_offsets[i] & 255); s++)
            {
                var sector = (_offsets[i] >> 8) + s;
                if (sector < _sectorFree.Count)
                {
                    _sectorFree[sector] = false;
                }
            }
        }
    }

    private static bool OutOfBounds(int x, int z)
    {
        return x < 0 || x >= 32 || z < 0 || z >= 32;
    }

    public bool ChunkExists(int x, int z)
    {
        return !OutOfBounds(x, z) && _offsets[x + z * 32] != 0;
    }

    /// <summary>
    /// The root compound of a chunk, or null when it is absent.
    /// </summary>
    public NBTTagCompound GetCompound(int x, int z)
    {
        if (!ChunkExists(x, z))
        {
            return null;
        }

        _file.Position = (long)(_offsets[x + z * 32] >> 8) * SectorBytes;
        var br = new BinaryReader(_file);
        var length = StreamHelper.ReadInt32Helper(br);
        var type = br.ReadByte();
        var data = br.ReadBytes(length - 1);
        byte[] raw;
        if (type == 1)
        {
            raw = Ionic.Zlib.GZipStream.UncompressBuffer(data);
        }
        else if (type == 2)
        {
            raw = Ionic.Zlib.ZlibStream.UncompressBuffer(data);
        }
        else
        {
            return null;
        }

        return NBTFile.LoadFromStream(new MemoryStream(raw), false);
    }

    /// <summary>
    /// A stream that stores what is written to it as the chunk when it is closed; null outside
    /// 0-31.
    /// </summary>
    public Stream GetChunkDataOutputStream(int x, int z)
    {
        if (OutOfBounds(x, z))
        {
            return null;
        }

        return new ChunkBuffer(this, x, z);
    }

    /// <summary>
    /// zlib-compresses the data and stores it in the chunk's old sectors when it fits, else in
    /// free sectors or at the end of the file.
    /// </summary>
    private void Write(int x, int z, byte[] data)
    {
        var compressed = Ionic.Zlib.ZlibStream.CompressBuffer(data);
        var needed = (compressed.Length + 5 + SectorBytes - 1) / SectorBytes;
        var index = x + z * 32;
        var oldSector = _offsets[index] >> 8;
        var oldCount = _offsets[index] & 255;

        for (var s = 0; s < oldCount; s++)
        {
            _sectorFree[oldSector + s] = true;
        }

        var sector = oldSector != 0 && needed <= oldCount ? oldSector : FindFreeSectors(needed);

        for (var s = 0; s < needed; s++)
        {
            _sectorFree[sector + s] = false;
        }

        _file.Position = (long)sector * SectorBytes;
        var bw = new BinaryWriter(_file);
        StreamHelper.WriteHelper(bw, compressed.Length + 1);
        bw.Write((byte)2);
        bw.Write(compressed);
        bw.Write(new byte[needed * SectorBytes - compressed.Length - 5]);

        _offsets[index] = (sector << 8) | needed;
        _file.Position = index * 4;
        StreamHelper.WriteHelper(bw, _offsets[index]);
        _file.Position = SectorBytes + index * 4;
        StreamHelper.WriteHelper(bw, (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        bw.Flush();
    }

    /// <summary>
    /// The first run of free sectors that is long enough; the end of the file grows when none is.
    /// </summary>
    private int FindFreeSectors(int count)
    {
        var run = 0;
        for (var i = 0; i < _sectorFree.Count; i++)
        {
            run = _sectorFree[i] ? run + 1 : 0;
            if (run == count)
            {
                return i - count + 1;
            }
        }

        var start = _sectorFree.Count - run;
        while (_sectorFree.Count < start + count)
        {
            _sectorFree.Add(true);
        }

        return start;
    }

    public void Dispose()
    {
        _file.Dispose();
    }

    /// <summary>
    /// Collects a chunk's data in memory and writes it into the region once, on the first close.
    /// </summary>
    private class ChunkBuffer : MemoryStream
    {
        private readonly RegionFile _region;
        private readonly int _x, _z;
        private bool _written;

        public ChunkBuffer(RegionFile region, int x, int z)
        {
            _region = region;
            _x = x;
            _z = z;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_written)
            {
                _written = true;
                _region.Write(_x, _z, ToArray());
            }

            base.Dispose(disposing);
        }
    }
}
