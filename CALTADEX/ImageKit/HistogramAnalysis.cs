namespace CALTADEX.ImageKit;

public static class HistogramAnalysis
{
    /// <summary>
    /// The display range over the whole image: the histogram with 0.5% of the pixels cut from
    /// each end. The range is at least one grey level wide.
    /// </summary>
    public static range_t autoLevels(ImageMemory mem)
    {
        var histogram = new long[mem.Depth == ImageMemoryDepth.EightBit ? 0x100 : 0x10000];
        for (int y = 0; y < mem.Height; y++)
        {
            for (int x = 0; x < mem.Width; x++)
            {
                histogram[(int)mem.GetPixelValueS(x, y)]++;
            }
        }
        long cut = (long)mem.Width * mem.Height / 200;
        int lo = 0, hi = histogram.Length - 1;
        for (long sum = histogram[lo]; sum <= cut && lo < hi; sum += histogram[++lo]) { }
        for (long sum = histogram[hi]; sum <= cut && hi > lo; sum += histogram[--hi]) { }
        return new range_t(lo, Math.Max(hi, lo + 1));
    }
}
