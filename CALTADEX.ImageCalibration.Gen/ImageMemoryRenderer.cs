using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CALTADEX.ImageKit {
    /// <summary>
    /// The image kit's WPF side: turns image components into a bitmap for display.
    /// </summary>
    public static class ImageMemoryRenderer {
        /// <summary>
        /// Each pixel's value is placed in its component's range (0 at min, 1 at max, clamped) and
        /// takes the spectrum's colour there, blended between the two notches around it. Several
        /// components add up channel by channel. The bitmap has the first component's size.
        /// </summary>
        public static BitmapSource bitmapSource(imageComponent_t[] components) {
            int width = components[0].imageMemory.Width, height = components[0].imageMemory.Height;
            var pixels = new byte[width * height * 3];
            foreach (var component in components) {
                var mem = component.imageMemory;
                // one colour per grey level
                var lut = new rgb_t[0x10000];
                for (int v = 0; v < lut.Length; v++) {
                    lut[v] = colourAt(component.colorSpectrum, (v - component.range.min) / (component.range.max - component.range.min));
                }
                for (int y = 0; y < Math.Min(height, mem.Height); y++) {
                    for (int x = 0; x < Math.Min(width, mem.Width); x++) {
                        var c = lut[(int)mem.GetPixelValueS(x, y)];
                        int i = (y * width + x) * 3;
                        pixels[i] = (byte)Math.Min(255, pixels[i] + c.r);
                        pixels[i + 1] = (byte)Math.Min(255, pixels[i + 1] + c.g);
                        pixels[i + 2] = (byte)Math.Min(255, pixels[i + 2] + c.b);
                    }
                }
            }
            var bitmap = BitmapSource.Create(width, height, 96, 96, PixelFormats.Rgb24, null, pixels, width * 3);
            bitmap.Freeze();
            return bitmap;
        }

        static rgb_t colourAt(colorSpectrum_t spectrum, double t) {
            var notches = spectrum.notches;
            t = Math.Clamp(t, 0.0, 1.0);
            for (int i = 1; i < notches.Length; i++) {
                if (t <= notches[i].p) {
                    var a = notches[i - 1];
                    var f = t <= a.p ? 0.0 : (t - a.p) / (notches[i].p - a.p);
                    byte blend(byte from, byte to) => (byte)Math.Round(from + (to - from) * f);
                    return new rgb_t(blend(a.c.r, notches[i].c.r), blend(a.c.g, notches[i].c.g), blend(a.c.b, notches[i].c.b));
                }
            }
            return notches[^1].c;
        }
    }
}
