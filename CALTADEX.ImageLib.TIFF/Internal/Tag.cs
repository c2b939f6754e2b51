using System;
using System.Linq;

namespace CALTADEX.ImageLib.TIFF.Internal
{
    // A tag read from an image file directory with its decoded value
    // (byte[], string, ushort[], uint[], double[], a dictionary for XML, or a single uint)
    internal class Tag
    {
        public Tag(uint id, object value)
        {
            this.id = id;
            this.value = value;
        }

        public Tag(TagID id, object value) : this((uint)id, value) { }

        public uint id { get; }
        public object value { get; }

        public static Tag find(Tag[] tags, TagID id) => tags.FirstOrDefault(t => t.id == (uint)id);

        public byte[] byteArrayValue => value as byte[];
        public ushort[] wordArrayValue => value as ushort[];

        public uint[] intArrayValue => value switch
        {
            uint[] a => a,
            ushort[] w => w.Select(x => (uint)x).ToArray(),
            uint u => new[] { u },
            _ => null,
        };

        public uint intValue => value switch
        {
            uint u => u,
            uint[] a => a[0],
            ushort[] w => w[0],
            byte[] b => b[0],
            _ => throw new TiffReadException($"Tag {id} holds no integer"),
        };

        public double rationalValue => value is double[] d ? d[0] : intValue;

        // the values of a word or dword array tag by index, and their count
        public (Func<int, uint> at, int count) integerArray() => value switch
        {
            ushort[] w => (i => w[i], w.Length),
            uint[] a => (i => a[i], a.Length),
            uint u => (_ => u, 1),
            _ => throw new TiffReadException($"Tag {id} holds no integer array"),
        };
    }
}
