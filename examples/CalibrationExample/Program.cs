using System.Drawing;
using CALTADEX.ImageCalibration;
using CALTADEX.ImageKit;

// Makes a 16-bit step-wedge TIFF (or reads the TIFF given as the first argument), samples a 5-step
// optical-density map at the centres of five bands across the middle row, fits every curve type,
// picks the best fit, and keeps the calibration inside a .tlcal that is read back.
var dir = Path.Combine(Path.GetTempPath(), "CalibrationExample");
Directory.CreateDirectory(dir);
var map = new CalibrationMap("OD 5-step", [0.0, 0.5, 1.0, 1.5, 2.0], "Optical Density", "od");

string wedgePath;
if (args.Length > 0)
{
    wedgePath = args[0];
}
else
{
    // five vertical bands; each band's grey is the transmitted share of 65535 at its density
    const int width = 500, height = 100;
    var pixels = new ushort[width * height];
    for (int i = 0; i < pixels.Length; i++)
    {
        pixels[i] = (ushort)Math.Round(65535 * (1 - Math.Pow(10, -map.Steps[i % width * 5 / width])));
    }
    wedgePath = Path.Combine(dir, "stepwedge.tif");
    ImageIO.write(new ImageMemoryInteger<ushort>(width, height, ImageMemoryDepth.SixteenBit, pixels), wedgePath);
    Console.WriteLine($"Wrote {wedgePath}");
}

var image = ImageIO.read(wedgePath);
Point[] points = Enumerable.Range(0, map.Steps.Length)
    .Select(i => new Point((2 * i + 1) * image.Width / (2 * map.Steps.Length), image.Height / 2)).ToArray();
double[] samples = points.Select(image.GetPixelValueS).ToArray();
Console.WriteLine($"{wedgePath}: {image.Width}x{image.Height}, {image.BytesPerPixel * 8}-bit");
Console.WriteLine("Samples: " + string.Join(", ", samples.Select((s, i) => $"{s} -> {map.Steps[i]} {map.UnitSymbol}")));

foreach (var curveType in Enum.GetValues<CurveType>())
{
    foreach (var intersectOrigin in new[] { false, true })
    {
        var app = CurveApplication.Apply(curveType, intersectOrigin, map, points, image);
        int n = app.LUT.Length;
        var lut = string.Join(" ", new[] { 0, n / 4, n / 2, 3 * n / 4, n - 1 }.Select(i => $"[{i}]={app.LUT[i]:F3}"));
        Console.WriteLine($"{CurveTypeDescription.CurveTypeLongName(curveType),-28} origin={(intersectOrigin ? "yes" : "no ")} R²={app.R2:F4}  {lut}");
    }
}

var best = await CurveApplication.BestFit(samples, map.Steps, false, image.BytesPerPixel * 8);
Console.WriteLine($"BestFit: {CurveTypeDescription.CurveTypeLongName(best)}");

var calibration = Calibration.Empty() with { WedgeImageFilename = wedgePath, Map = map, CurveType = best, Application = points };
image.JSONElement = calibration.ToJSON();
var calPath = Path.Combine(dir, "stepwedge.tlcal");
ImageIO.write(image, calPath);
var restored = Calibration.FromJSON(ImageIO.read(calPath).JSONElement!)!;
Console.WriteLine($"Saved {calPath}; restored map \"{restored.Map.Name}\", curve type {restored.CurveType}, {restored.Application.Length} points");
