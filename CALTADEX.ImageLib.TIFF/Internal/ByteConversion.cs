namespace CALTADEX.ImageLib.TIFF.Internal
{
    // Reads numbers from a TIFF file's bytes in the file's byte order
    public interface IByteConversion
    {
        ushort ToUInt16(byte[] bytes, int index);
        uint ToUInt32(byte[] bytes, int index);
        int ToInt32(byte[] bytes, int index);
    }

    // "II": least significant byte first
    public class IntelValues : IByteConversion
    {
        public ushort ToUInt16(byte[] bytes, int index) => (ushort)(bytes[index] | bytes[index + 1] << 8);
        public uint ToUInt32(byte[] bytes, int index) => (uint)(bytes[index] | bytes[index + 1] << 8 | bytes[index + 2] << 16 | bytes[index + 3] << 24);
        public int ToInt32(byte[] bytes, int index) => (int)ToUInt32(bytes, index);
    }

    // "MM": most significant byte first
    public class MotorolaValues : IByteConversion
    {
        public ushort ToUInt16(byte[] bytes, int index) => (ushort)(bytes[index] << 8 | bytes[index + 1]);
        public uint ToUInt32(byte[] bytes, int index) => (uint)(bytes[index] << 24 | bytes[index + 1] << 16 | bytes[index + 2] << 8 | bytes[index + 3]);
        public int ToInt32(byte[] bytes, int index) => (int)ToUInt32(bytes, index);
    }
}
