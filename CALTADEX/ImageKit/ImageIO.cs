using CALTADEX.ImageLib;
using CALTADEX.ImageLib.TIFF;

namespace CALTADEX.ImageKit;

/// <summary>
/// Reads and writes single-channel images as TIFF (a .tlcal is a TIFF). The calibration JSON of
/// ImageMemory.JSONElement is kept in the ImageDescription tag (270).
/// </summary>
public static class ImageIO
{
    private const string DescriptionTag = "270";
    private const string PhotometricTag = "262";

    /// <summary>
    /// Reads the first page. JSONElement is the ImageDescription when that is a JSON object,
    /// otherwise null.
    /// </summary>
    public static ImageMemory read(string path)
    {
        // run on the thread pool so that a UI thread's synchronisation context cannot deadlock the wait
        Image image = Task.Run(() => IO.read(path)).GetAwaiter().GetResult();
        Page page = image.page[0];
        var mem = new ImageMemoryInteger<ushort>(page.width, page.height,
            page.bitsPerSample > 8 ? ImageMemoryDepth.SixteenBit : ImageMemoryDepth.EightBit, page.pixels.ToArray())
        {
            BlackOnWhitePhotometricInterp = page.metadata.TryGetValue(PhotometricTag, out var photo) && photo is ushort[] { Length: > 0 } p && p[0] == 0,
            Source = image,
        };
        if (page.metadata.TryGetValue(DescriptionTag, out var description) && IsJson(description))
        {
            mem.JSONElement = (string)description;
        }
        return mem;
    }

    /// <summary>
    /// Writes the image as a one-page TIFF. An image that was read keeps its page's metadata;
    /// JSONElement replaces the ImageDescription, and without one a JSON description is dropped.
    /// </summary>
    public static void write(ImageMemory mem, string path)
    {
        Page? source = mem.Source?.page[0];
        var page = new Page(source?.name ?? "Channel 1", mem.Width, mem.Height, mem.Depth == ImageMemoryDepth.EightBit ? 8 : 16)
        {
            pixels = mem is ImageMemoryX<ushort> x
                ? x.Pixels
                : Enumerable.Range(0, mem.Width * mem.Height).Select(i => (ushort)mem.GetPixelValueS(i % mem.Width, i / mem.Width)).ToArray(),
        };
        foreach (var entry in source?.metadata ?? new())
        {
            page.metadata[entry.Key] = entry.Value;
        }
        page.metadata[PhotometricTag] = new ushort[] { (ushort)(mem is ImageMemoryX<ushort> { BlackOnWhitePhotometricInterp: true } ? 0 : 1) };
        if (mem.JSONElement != null)
        {
            page.metadata[DescriptionTag] = mem.JSONElement;
        }
        else if (page.metadata.TryGetValue(DescriptionTag, out var description) && IsJson(description))
        {
            page.metadata.Remove(DescriptionTag);
        }
        var image = new Image("TIFF", path, [page], mem.Source?.cyverification ?? default);
        Task.Run(() => IO.write(image, path)).GetAwaiter().GetResult();
    }

    private static bool IsJson(object? description) => description is string s && s.TrimStart().StartsWith('{');
}
