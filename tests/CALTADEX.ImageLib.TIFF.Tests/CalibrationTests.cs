/*
 * Checks which calibration IO.read attaches to the first page of a small TIFF built by TiffFile.
 * There is one case per kind of source: a tag 36864 blob, tags 33445 and 33446, a .gel extension
 * with Mode.ParseGEL on or off, tags 305 and 40092, and a grey response curve of 256 or 255
 * entries. Each result is reduced to a string made of the type name and one telling field, so one
 * InlineData row describes each case.
 */
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace CALTADEX.ImageLib.TIFF.Tests
{
    // Mode.ParseGEL is global: every test that sets it lives in this class, whose tests run one by one
    public class CalibrationTests
    {
        [Theory]
        [InlineData("melanie", true, "MelanieCalibration 1")]
        [InlineData("melanie", false, "ZeroCal")]
        [InlineData("md2", true, "MolecularDynamicsCal True 0.25")]
        [InlineData("md128", true, "MolecularDynamicsCal False 0.25")]
        [InlineData("gel", true, "MolecularDynamicsCal True 2.3283971314147342E-05")]
        [InlineData("gel", false, "ZeroCal")]
        [InlineData("edr", false, "AzureEDRCalibration 2")]
        [InlineData("grey256", false, "LookupCal 256")]
        [InlineData("grey255", false, "ZeroCal")]
        public async Task Read_ChoosesTheCalibrationTheFileStates(string kind, bool parseGel, string expected)
        {
            // Three little-endian 32-bit integers: a point count of 1, then 10 and 500, so
            // greyLevels ends up with length 1.
            var melanie = new byte[] { 1, 0, 0, 0, 10, 0, 0, 0, 244, 1, 0, 0 }; // one point: grey 10, OD 0.5
            // The 33445 value picks the square-root flag (2 gives True, 128 gives False) and 33446
            // gives the scale. Of the curves in the standard grey response tags 290/291, only the
            // 256-entry one becomes a LookupCal; the 255-entry one gives ZeroCal.
            var path = kind switch
            {
                "melanie" => TiffFile.Write(".tif", 42, (36864, melanie)),
                "md2" => TiffFile.Write(".tif", 42, (33445, new uint[] { 2 }), (33446, new[] { 0.25 })),
                "md128" => TiffFile.Write(".tif", 42, (33445, new uint[] { 128 }), (33446, new[] { 0.25 })),
                "gel" => TiffFile.Write(".gel", 42),
                "edr" => TiffFile.Write(".tif", 42, (305, "Sapphire"), (40092, Encoding.UTF8.GetBytes("DynamicBit=32\n"))),
                _ => TiffFile.Write(".tif", 42, (290, new ushort[] { 2 }),
                    (291, Enumerable.Range(0, kind == "grey256" ? 256 : 255).Select(i => (ushort)i).ToArray())),
            };
            // Resetting the flag in finally keeps a failed assertion from leaving .gel parsing
            // switched on for later reads.
            Mode.ParseGEL = parseGel;
            try
            {
                // In the gel case no tags are added, so the square-root calibration and its scale
                // come from the extension alone, and only when ParseGEL is on.
                var cal = (await IO.read(path)).page[0].calibration;
                Assert.Equal(expected, cal switch
                {
                    MelanieCalibration m => "MelanieCalibration " + m.greyLevels.Length,
                    MolecularDynamicsCal md => $"MolecularDynamicsCal {md.squareRoot} {md.scale}",
                    AzureEDRCalibration a => "AzureEDRCalibration " + a.factor,
                    LookupCal l => "LookupCal " + l.table.Length,
                    _ => cal.GetType().Name,
                });
            }
            finally
            {
                Mode.ParseGEL = false;
            }
        }
    }
}
