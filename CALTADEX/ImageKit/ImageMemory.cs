using System.Drawing;
using System.Numerics;

namespace CALTADEX.ImageKit;

public enum ImageMemoryDepth
{
    EightBit,
    SixteenBit,
}

/// <summary>
/// A single-channel image in memory. JSONElement is the calibration JSON kept with the image
/// (ImageIO stores it in the TIFF ImageDescription tag); null when the image carries none.
/// </summary>
public abstract class ImageMemory
{
    protected ImageMemory(int width, int height, ImageMemoryDepth depth)
    {
        Width = width;
        Height = height;
        Depth = depth;
    }

    public int Width { get; }
    public int Height { get; }
    public ImageMemoryDepth Depth { get; }
    public int BytesPerPixel => Depth == ImageMemoryDepth.EightBit ? 1 : 2;
    public string? JSONElement { get; set; }

    /// <summary>
    /// The image this was read from, whose metadata ImageIO.write keeps.
    /// </summary>
    internal CALTADEX.ImageLib.Image? Source { get; set; }

    /// <summary>
    /// The value at (x, y), or 0 for a point outside the image.
    /// </summary>
    public abstract double GetPixelValueS(int x, int y);

    public double GetPixelValueS(Point pt) => GetPixelValueS(pt.X, pt.Y);
}

/// <summary>
/// Pixels stored row by row as T. BlackOnWhitePhotometricInterp is set when 0 means white
/// (TIFF PhotometricInterpretation 0).
/// </summary>
public abstract class ImageMemoryX<T> : ImageMemory where T : struct
{
    protected ImageMemoryX(int width, int height, ImageMemoryDepth depth, T[] pixels) : base(width, height, depth)
    {
        Pixels = pixels;
    }

    public T[] Pixels { get; }
    public bool BlackOnWhitePhotometricInterp { get; set; }
}

public class ImageMemoryInteger<T> : ImageMemoryX<T> where T : struct, IBinaryInteger<T>
{
    public ImageMemoryInteger(int width, int height, ImageMemoryDepth depth, T[] pixels) : base(width, height, depth, pixels) { }

    public override double GetPixelValueS(int x, int y)
        => x < 0 || y < 0 || x >= Width || y >= Height ? 0 : double.CreateTruncating(Pixels[y * Width + x]);
}
