using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace CALTADEX.ImageCalibration.Gen {
    /// <summary>
    /// PDFsharp 6 finds no fonts by itself: this resolver reads the report's fonts from the Windows
    /// fonts folder. Arial Unicode MS comes with Office only, so Arial takes its place where it is
    /// absent. Bold and italic are simulated from the regular face.
    /// </summary>
    class ReportFontResolver : IFontResolver {
        static readonly Dictionary<string, string[]> fontFiles = new(StringComparer.OrdinalIgnoreCase) {
            ["Arial Unicode MS"] = ["ARIALUNI.TTF", "arial.ttf"],
            ["Courier New"] = ["cour.ttf"],
        };

        public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic) {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            var file = fontFiles.GetValue(familyName)?.Select(f => Path.Combine(folder, f)).FirstOrDefault(File.Exists);
            return file == null ? null : new FontResolverInfo(file, bold, italic);
        }

        public byte[] GetFont(string faceName) => File.ReadAllBytes(faceName);
    }
}
