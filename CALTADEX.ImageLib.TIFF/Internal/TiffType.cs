namespace CALTADEX.ImageLib.TIFF.Internal
{
    // TIFF field types by their number in a directory entry
    internal enum TiffType : ushort
    {
        @byte = 1,
        ascii = 2,
        word = 3,
        dword = 4,
        rational = 5,
        signedbyte = 6,
        undefine = 7,
        signedshort = 8,
    }

    internal static class TiffTypeSize
    {
        // bytes per value of each field type number 0..12 (0 = unknown type)
        private static readonly int[] sizes = { 0, 1, 1, 2, 4, 8, 1, 1, 2, 4, 8, 4, 8 };

        public static int forType(TiffType type) => (int)type < sizes.Length ? sizes[(int)type] : 0;
    }
}
