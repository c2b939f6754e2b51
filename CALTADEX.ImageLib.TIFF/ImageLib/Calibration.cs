using CALTADEX.ImageLib.TIFF.Internal;

namespace CALTADEX.ImageLib
{
    // How a page's raw sample values relate to measured values, as the file states it
    public interface ICalibration { }

    // no calibration: raw values 0..maxValue
    public class ZeroCal : ICalibration
    {
        public ZeroCal(int maxValue) { this.maxValue = maxValue; }
        public int maxValue { get; }
    }

    // a measured value for every raw value (from the TIFF grey response curve)
    public class LookupCal : ICalibration
    {
        public LookupCal(double[] table) { this.table = table; }
        public double[] table { get; }
    }

    // Molecular Dynamics scanners: stored values are the square root of the measured value
    // (squareRoot) or linear in it, scaled by scale
    public class MolecularDynamicsCal : ICalibration
    {
        public MolecularDynamicsCal(int maxValue, bool squareRoot, double scale)
        {
            this.maxValue = maxValue;
            this.squareRoot = squareRoot;
            this.scale = scale;
        }
        public int maxValue { get; }
        public bool squareRoot { get; }
        public double scale { get; }
    }

    // Azure/Sapphire extended dynamic range: the stored 16-bit values stand for a range
    // factor times wider
    public class AzureEDRCalibration : ICalibration
    {
        public AzureEDRCalibration(int factor) { this.factor = factor; }
        public int factor { get; }
    }

    // Melanie optical density calibration. Layout taken here for the tag's data, in the file's
    // byte order: a 32-bit point count n, then n points of a 32-bit grey level and a 32-bit
    // optical density in thousandths; data after the points is ignored.
    public class MelanieCalibration : ICalibration
    {
        private MelanieCalibration(uint[] greyLevels, double[] opticalDensities)
        {
            this.greyLevels = greyLevels;
            this.opticalDensities = opticalDensities;
        }
        public uint[] greyLevels { get; }
        public double[] opticalDensities { get; }

        public static MelanieCalibration fromBytes(byte[] bytes, IByteConversion byteOrder)
        {
            uint n = bytes.Length >= 4 ? byteOrder.ToUInt32(bytes, 0) : 0;
            if (n > (bytes.Length - 4) / 8)
                throw new TiffReadException("Melanie OD data too short");
            var grey = new uint[n];
            var od = new double[n];
            for (int i = 0; i < n; i++)
            {
                grey[i] = byteOrder.ToUInt32(bytes, 4 + i * 8);
                od[i] = byteOrder.ToInt32(bytes, 8 + i * 8) / 1000.0;
            }
            return new MelanieCalibration(grey, od);
        }
    }
}
