using System.Collections.Generic;

namespace CALTADEX.ImageLib
{
    // One channel of an image: its samples row by row, its calibration and its metadata
    // (TIFF tag values under the tag number as text, for example "270" or "305").
    public class Page
    {
        public Page(string name, int width, int height, int bitsPerSample, int samplesPerPixel = 1)
        {
            this.name = name;
            this.width = width;
            this.height = height;
            this.bitsPerSample = bitsPerSample;
            this.samplesPerPixel = samplesPerPixel;
        }

        public string name { get; }
        public int width { get; }
        public int height { get; }
        public int bitsPerSample { get; }
        public int samplesPerPixel { get; }
        public IList<ushort> pixels { get; set; }
        public ICalibration calibration { get; set; }
        public Dictionary<string, object> metadata { get; } = new();
    }
}
