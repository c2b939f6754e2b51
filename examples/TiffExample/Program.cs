// Writes a two-page 16-bit gradient TIFF, reads it back and prints each page;
// then reads every TIFF path given on the command line the same way.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CALTADEX.ImageLib;
using CALTADEX.ImageLib.Mimera;
using CALTADEX.ImageLib.TIFF;

class Program
{
    static async Task Main(string[] args)
    {
        // The maximum sample is 63 * 1000 + 31 * 10 + 1 = 63311, which fits in a ushort.
        const int width = 64, height = 32;
        var pages = new Page[2];
        for (int p = 0; p < pages.Length; p++)
        {
            pages[p] = new Page("Channel " + (p + 1), width, height, 16);
            // Each sample is x * 1000 + y * 10 + page index, with x = i % width and y = i / width.
            // For example, i = 65 on page 0 is x 1, y 1, giving 1010.
            pages[p].pixels = Enumerable.Range(0, width * height)
                .Select(i => (ushort)((i % width) * 1000 + (i / width) * 10 + p)).ToArray();
            // Key "270" is the TIFF ImageDescription tag number.
            pages[p].metadata["270"] = "TiffExample gradient, page " + (p + 1);
        }
        string path = Path.Combine(Path.GetTempPath(), "TiffExample.tif");
        await IO.write(new Image("TIFF", path, pages, MimeraHash.Verification.NotVerified), path);
        Console.WriteLine("Wrote " + path);
        // The written file is printed first, then each command-line path in order.
        await print(path);
        foreach (var arg in args)
            await print(arg);
    }

    static async Task print(string path)
    {
        // Prints the page count and the verification value the read result carries.
        var image = await IO.read(path);
        Console.WriteLine($"{path}: {image.page.Length} page(s), hash {image.cyverification}");
        foreach (var page in image.page)
        {
            // If the values survive the round trip, page 1 shows samples 0..63310 and page 2 shows
            // 1..63311.
            Console.WriteLine($"  {page.name}: {page.width} x {page.height}, {page.bitsPerSample} bit, "
                + $"{page.calibration.GetType().Name}, samples {page.pixels.Min()}..{page.pixels.Max()}");
            Console.WriteLine("    metadata: " + string.Join(", ", page.metadata.Keys));
        }
    }
}
