/*
 * Turns a loaded wedge image and its calibration into a one-page PDF report. GxPMetadata is filled
 * from command-line switches by FromArgs and supplies the header lines. Build samples the image at
 * each calibration step, fits the curve through CurveApplication, and writes text lines from the
 * top down. It then renders the wedge to a bitmap, writes that to a temporary PNG and places it on
 * the right of the page. The document is returned unsaved, so the caller chooses where it goes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using CALTADEX.ImageKit;
using CALTADEX.UIKit;

namespace CALTADEX.ImageCalibration.Gen {

    public class GxPMetadata {

        public DirectoryInfo WorkingFolder { get; set; }

        public string ProjectName { get; set; }
        public string User { get; set; }
        public int Revision { get; set; }
        public bool Approved { get; set; }

        public string ApproveUser { get; set; }
        public string AnalysisUser { get; set; }
        public DateTime? AnalysisDate { get; set; }
        public DateTime? ApprovalDate { get; set; }

        /// <summary>
        /// Returns null when "--cfr-folder" is absent, or when building throws. For example, a
        /// missing or non-numeric "--cfr-approved" or "--cfr-revision" value makes int.Parse throw,
        /// and a missing folder value makes the DirectoryInfo constructor throw. A missing or bad
        /// date only gives a null date.
        /// </summary>
        public static GxPMetadata FromArgs(string[] args) {
            // if cfr-folder is not in the args, return null
            if (Array.IndexOf(args, "--cfr-folder") < 0)
                return null;

            // Finds the first "--" + cmd switch and returns the argument after it; gives null if
            // the switch is absent or is the last argument.
            string CmdArg(string cmd) {
                int i = Array.IndexOf(args, "--" + cmd);
                if (i > -1 && args.Length > i+1)
                    return args[i + 1];
                return null;
            }

            DateTime? CmdDate(string cmd) {
                var str = CmdArg(cmd);
                // The value is a raw DateTime tick count. A count above DateTime's maximum makes
                // the constructor throw, and the try below then turns the whole metadata into
                // null.
                if (long.TryParse(str, out long ticks)) {
                    if (ticks >= 1)
                        return new DateTime(ticks);
                    else
                        return null;
                }
                else
                    return null; // failed
            }

            // otherwise, try to build the metadata from the arguments
            try {
                // User and AnalysisUser are both read from the same "cfr-analysisUser" switch.
                return new GxPMetadata() {
                    AnalysisDate = CmdDate("cfr-analysisDate"),
                    AnalysisUser = CmdArg("cfr-analysisUser"),
                    ApprovalDate = CmdDate("cfr-approvalDate"),
                    Approved = int.Parse(CmdArg("cfr-approved")) != 0,
                    ApproveUser = CmdArg("cfr-approveUser"),
                    ProjectName = CmdArg("cfr-project-name"),
                    Revision = int.Parse(CmdArg("cfr-revision")),
                    User = CmdArg("cfr-analysisUser"),
                    WorkingFolder = new DirectoryInfo(CmdArg("cfr-folder"))
                    
                };
            }
            catch {
                return null;
            }
        }
    }

    public static class CalibrationReport {

        /// <summary>
        /// Dictionary lookup that returns defaultValue instead of throwing when the key is missing.
        /// </summary>
        public static TV GetValue<TK, TV>(this IDictionary<TK, TV> dict, TK key, TV defaultValue = default) {
            if (!dict.TryGetValue(key, out TV result)) {
                return defaultValue;
            }

            return result;
        }


        /// <summary>
        /// Scales inner uniformly to fit outer, centres it horizontally and keeps it at the top.
        /// For example, outer (250,100) 315×742 and inner 1000×1000 give scale 0.315, so the result
        /// is a 315×315 box spanning x 250..565 and y 100..415.
        /// </summary>
        static XRect centerRectInRect(XRect outer, XRect inner) {
            // Calculate the scale factor to maintain aspect ratio
            var scale = Math.Min(outer.Width / inner.Width, outer.Height / inner.Height);

            // Calculate scaled dimensions
            var scaledWidth = inner.Width * scale;
            var scaledHeight = inner.Height * scale;
            return XRect.FromLTRB(outer.X + (outer.Width - scaledWidth) / 2, outer.Y, outer.X + (outer.Width + scaledWidth) / 2, outer.Y + scaledHeight);
        }

        public static PdfDocument Build(Calibration calibration, ImageMemory mem, GxPMetadata meta) {
            // Assigned only if no resolver is set yet, so repeated builds keep the first one. It
            // must be in place before the XFont objects below are created.
            GlobalFontSettings.FontResolver ??= new ReportFontResolver();
            string fname = "Arial Unicode MS";
            var fontTitle = new XFont(fname, 7, XFontStyleEx.Regular);
            var fontHeader = new XFont(fname, 14, XFontStyleEx.Regular);
            var fontDetails = new XFont("Courier New", 7);

            // Gives one intensity per map step, read at the Application entry with the same index;
            // the step values themselves are unused. The image must be a ushort integer image or
            // the cast throws, and Application needs at least as many entries as Steps.
            double[] sampledSteps = calibration.Map.Steps.ToArray()
                .Select((a, i) => ((ImageMemoryInteger<ushort>)mem).GetPixelValueS(calibration.Application[i])).ToArray();

            // Only R2 of this fit is used in the report.
            var curveApplication = CurveApplication.Apply(calibration.CurveType, calibration.IntersectOrigin, calibration.Map, calibration.Application, mem);

            var doc = new PdfDocument();
            var page = doc.AddPage();
            var gfx = XGraphics.FromPdfPage(page);

            int liney = 50;
            // Each call returns the current line position and moves liney down 10 points, so calls
            // whose result is discarded leave a blank line. x defaults to 50; the step lines use
            // 40.
            XPoint pt(int x = 50) { var y = liney; liney += 10; return new XPoint(x, y); }
            gfx.DrawString("Image Calibration Report", fontHeader, XBrushes.Black, pt());
            pt();
            gfx.DrawString(Path.GetFileName(calibration.WedgeImageFilename), fontTitle, XBrushes.Black, pt());
            gfx.DrawString("GxP Project: " + meta.ProjectName, fontTitle, XBrushes.Black, pt());
            gfx.DrawString("Report Date: " + DateTime.Now.ToShortDateString(), fontTitle, XBrushes.Black, pt());
            gfx.DrawString("Calibration Date: " + (meta.AnalysisDate?.ToShortDateString() ?? "N/A"), fontTitle, XBrushes.Black, pt());
            gfx.DrawString("Reporting User: " + meta.User, fontTitle, XBrushes.Black, pt());
            gfx.DrawString($"Revision: {meta.Revision}", fontTitle, XBrushes.Black, pt());
            gfx.DrawString("Signed off: " + (meta.ApprovalDate?.ToShortDateString() ?? "NO"), fontTitle, XBrushes.Black, pt());
            gfx.DrawString("Signed off by: " + (meta.ApproveUser), fontTitle, XBrushes.Black, pt());

            pt();
            pt();

            gfx.DrawString("Calibration Map", fontHeader, XBrushes.Black, pt());
            pt();
            gfx.DrawString("Name: " + calibration.Map.Name, fontTitle, XBrushes.Black, pt());
            gfx.DrawString("Units: " + calibration.Map.UnitName, fontTitle, XBrushes.Black, pt());
            gfx.DrawString($"Steps: {calibration.Map.Steps.Length}", fontTitle, XBrushes.Black, pt());
            for (int i = 0; i < calibration.Map.Steps.Length;  ++i) {
                // The sampled intensity is truncated to an int for display.
                gfx.DrawString($"{i+1}: {calibration.Map.Steps[i]} {calibration.Map.UnitSymbol} sampled at pixel intensity: {(int)sampledSteps[i]}", fontDetails, XBrushes.Black, pt(40));
            }
            pt();
            gfx.DrawString($"Curve Type: {calibration.CurveType}", fontTitle, XBrushes.Black, pt());
            gfx.DrawString($"Curve Fit Rsquared: {curveApplication.R2:F4}", fontTitle, XBrushes.Black, pt());

            // Make image
            var source = ImageMemoryRenderer.bitmapSource(new[] { new imageComponent_t {
                imageMemory = mem,
                range = HistogramAnalysis.autoLevels(mem),
                colorSpectrum = ((ImageMemoryX<ushort>)mem).BlackOnWhitePhotometricInterp ? colorSpectrum_t.whiteZero : colorSpectrum_t.blackZero
            } });
            var renderer = new WedgeApplicationRenderer();
            renderer.Draw(source, 1000, 1000, calibration.Map, calibration.Application, true);
            // At 96 dpi the bitmap's pixel size equals its device-independent size, so the
            // 1000×1000 drawing fills it exactly.
            var rtb = new RenderTargetBitmap(1000, 1000, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            rtb.Render(renderer.Image);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(rtb));
            // GetTempFileName creates an empty file; the PNG is a second file whose name is that
            // name plus ".png".
            var tempFileName = Path.GetTempFileName();
            var imgFileName = tempFileName + ".png";
            using (Stream stream = File.Create(imgFileName)) {
                encoder.Save(stream);
            }

            // center the image in the part of the page to the right of x=250
            var rendererRect = new XRect(0, 0, rtb.Width, rtb.Height);

            // The target area starts at x 250, y 100, leaves a 30-point right margin and reaches
            // the bottom edge of the page.
            var centeredRect = centerRectInRect(new XRect(250,100, page.Width - 280, page.Height - 100), rendererRect);
            gfx.DrawImage(XImage.FromFile(imgFileName), centeredRect);
            // The image is read in by now, so both temp files (the empty one made for the name, and
            // the PNG) can go.
            File.Delete(imgFileName);
            File.Delete(tempFileName);

            return doc;
        }
    }
}
