namespace CALTADEX.ImageKit;

public record struct rgb_t(byte r, byte g, byte b);

/// <summary>
/// A colour c at position p (0 to 1) along a spectrum.
/// </summary>
public struct colorNotch_t
{
    public double p;
    public rgb_t c;
}

/// <summary>
/// A display colour ramp: notches in rising p, colours blended between them. whiteZero draws the
/// lowest value white and the highest black, blackZero the reverse.
/// </summary>
public class colorSpectrum_t
{
    public colorNotch_t[] notches = [];

    public static readonly colorSpectrum_t whiteZero = new()
    {
        notches = [new() { p = 0.0, c = Coloris.white }, new() { p = 1.0, c = Coloris.black }]
    };

    public static readonly colorSpectrum_t blackZero = new()
    {
        notches = [new() { p = 0.0, c = Coloris.black }, new() { p = 1.0, c = Coloris.white }]
    };
}

public static class Coloris
{
    public static readonly rgb_t black = new(0, 0, 0);
    public static readonly rgb_t white = new(255, 255, 255);
    public static readonly rgb_t red = new(255, 0, 0);
    public static readonly rgb_t orange = new(255, 165, 0);
    public static readonly rgb_t yellow = new(255, 255, 0);
    public static readonly rgb_t green = new(0, 255, 0);
    public static readonly rgb_t blue = new(0, 0, 255);
    public static readonly rgb_t indigo = new(75, 0, 130);
    public static readonly rgb_t violet = new(238, 130, 238);
}

/// <summary>
/// The display window of an image: values at or below min take the spectrum's first colour, at
/// or above max its last.
/// </summary>
public record struct range_t(double min, double max);

/// <summary>
/// One image drawn through its range and colour spectrum.
/// </summary>
public class imageComponent_t
{
    public ImageMemory imageMemory = null!;
    public range_t range;
    public colorSpectrum_t colorSpectrum = colorSpectrum_t.blackZero;
}
