using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CALTADEX.ImageLib.TIFF.Tests
{
    // Builds small Intel-order TIFF files: one page of 4x2 8-bit samples 0..7 in one strip,
    // with the given tags added or replacing the basic ones.
    static class TiffFile
    {
        public static string Write(string extension, ushort version, params (int tag, object value)[] entries)
        {
            var tags = new SortedDictionary<int, object>
            {
                [256] = new ushort[] { 4 }, [257] = new ushort[] { 2 }, [258] = new ushort[] { 8 },
                [273] = new uint[] { 8 }, [279] = new uint[] { 8 },
            };
            foreach (var (tag, value) in entries) tags[tag] = value;
            var file = new List<byte> { (byte)'I', (byte)'I' };
            file.AddRange(BitConverter.GetBytes(version));
            file.AddRange(BitConverter.GetBytes(16u));
            file.AddRange(Enumerable.Range(0, 8).Select(i => (byte)i));
            file.AddRange(BitConverter.GetBytes((ushort)tags.Count));
            var extra = new List<byte>();
            int extraStart = 16 + 2 + 12 * tags.Count + 4;
            foreach (var (tag, value) in tags)
            {
                var (type, count, bytes) = value switch
                {
                    ushort[] w => (3, w.Length, w.SelectMany(BitConverter.GetBytes).ToArray()),
                    uint[] d => (4, d.Length, d.SelectMany(BitConverter.GetBytes).ToArray()),
                    byte[] b => (1, b.Length, b),
                    string s => (2, s.Length + 1, Encoding.ASCII.GetBytes(s + "\0")),
                    double[] r => (5, r.Length, r.SelectMany(x => BitConverter.GetBytes((int)(x * 1e6)).Concat(BitConverter.GetBytes(1000000))).ToArray()),
                    _ => throw new ArgumentException(),
                };
                file.AddRange(BitConverter.GetBytes((ushort)tag));
                file.AddRange(BitConverter.GetBytes((ushort)type));
                file.AddRange(BitConverter.GetBytes((uint)count));
                if (bytes.Length <= 4)
                    file.AddRange(bytes.Concat(new byte[4 - bytes.Length]));
                else
                {
                    file.AddRange(BitConverter.GetBytes((uint)(extraStart + extra.Count)));
                    extra.AddRange(bytes);
                }
            }
            file.AddRange(BitConverter.GetBytes(0u));
            file.AddRange(extra);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }
    }
}
