using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CALTADEX.ImageLib.TIFF.Tests
{
    // Builds small TIFF files: one page of 4x2 8-bit samples in one strip (0..7 unless a strip is
    // given), with the given tags added or replacing the basic ones; Intel order unless motorola.
    // A (type, bytes) value gives one-byte values of that type, for example 7 (undefined).
    static class TiffFile
    {
        public static string Write(string extension, ushort version, params (int tag, object value)[] entries) => Write(extension, version, false, null, entries);

        public static string Write(string extension, ushort version, bool motorola, byte[] strip, params (int tag, object value)[] entries)
        {
            byte[] ordered(byte[] b) => motorola ? Enumerable.Reverse(b).ToArray() : b;
            strip ??= Enumerable.Range(0, 8).Select(i => (byte)i).ToArray();
            var tags = new SortedDictionary<int, object>
            {
                [256] = new ushort[] { 4 }, [257] = new ushort[] { 2 }, [258] = new ushort[] { 8 },
                [273] = new uint[] { 8 }, [279] = new uint[] { (uint)strip.Length },
            };
            foreach (var (tag, value) in entries) tags[tag] = value;
            var file = new List<byte> { (byte)(motorola ? 'M' : 'I'), (byte)(motorola ? 'M' : 'I') };
            file.AddRange(ordered(BitConverter.GetBytes(version)));
            file.AddRange(ordered(BitConverter.GetBytes(8u + (uint)strip.Length)));
            file.AddRange(strip);
            file.AddRange(ordered(BitConverter.GetBytes((ushort)tags.Count)));
            var extra = new List<byte>();
            int extraStart = 8 + strip.Length + 2 + 12 * tags.Count + 4;
            foreach (var (tag, value) in tags)
            {
                var (type, count, bytes) = value switch
                {
                    ushort[] w => (3, w.Length, w.SelectMany(x => ordered(BitConverter.GetBytes(x))).ToArray()),
                    uint[] d => (4, d.Length, d.SelectMany(x => ordered(BitConverter.GetBytes(x))).ToArray()),
                    byte[] b => (1, b.Length, b),
                    string s => (2, s.Length + 1, Encoding.ASCII.GetBytes(s + "\0")),
                    double[] r => (5, r.Length, r.SelectMany(x => ordered(BitConverter.GetBytes((int)(x * 1e6))).Concat(ordered(BitConverter.GetBytes(1000000)))).ToArray()),
                    ValueTuple<int, byte[]> raw => (raw.Item1, raw.Item2.Length, raw.Item2),
                    _ => throw new ArgumentException(),
                };
                file.AddRange(ordered(BitConverter.GetBytes((ushort)tag)));
                file.AddRange(ordered(BitConverter.GetBytes((ushort)type)));
                file.AddRange(ordered(BitConverter.GetBytes((uint)count)));
                if (bytes.Length <= 4)
                    file.AddRange(bytes.Concat(new byte[4 - bytes.Length]));
                else
                {
                    file.AddRange(ordered(BitConverter.GetBytes((uint)(extraStart + extra.Count))));
                    extra.AddRange(bytes);
                }
            }
            file.AddRange(BitConverter.GetBytes(0u));
            file.AddRange(extra);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }

        // LZW data that codes each byte on its own, 9 bits each between a clear code and the end
        // code: enough for up to 250 bytes, before the decoder's table needs wider codes
        public static byte[] Lzw(byte[] data)
        {
            var bits = new[] { 256 }.Concat(data.Select(b => (int)b)).Append(257).SelectMany(code => Enumerable.Range(0, 9).Select(i => (code >> (8 - i)) & 1));
            return bits.Chunk(8).Select(c => (byte)c.Select((bit, i) => bit << (7 - i)).Sum()).ToArray();
        }
    }
}
