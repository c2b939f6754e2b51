/*
 * Draws an image scaled to fit an output area with an 8-unit gutter, and overlays numbered markers
 * where each wedge step was placed. Draw also rebuilds ToScreen and ToImage, which convert between
 * image pixels and output coordinates, so they match only the last drawn layout and are meaningful
 * only after Draw. When there is no image or the area is too small, both mappings return the
 * origin.
 */
namespace CALTADEX.ImageCalibration.Gen
{
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;

	public class WedgeApplicationRenderer
	{
		public DrawingVisual Image { get; set; }

		public Func<int, int, Point> ToScreen { get; set; }

		public Func<double, double, System.Drawing.Point> ToImage { get; set; }

		public WedgeApplicationRenderer() { Image = new DrawingVisual(); }

		public void Draw(BitmapSource? preRenderedImage, int outputW, int outputH, CalibrationMap stepWedge,
			System.Drawing.Point[]? application, bool showLabels)
		{
			var gutter = 8;
			var	markerPen = new Pen(Brushes.ForestGreen, 1.0);

			using var dc = Image.RenderOpen();
			
			// NOTE - The following appear to be necessary to "persuade" the rendering engine to set the canvas size
			// to the expected area (without these additional "invisible" drawings the canvas is measured to be
			// less in each dimension)
			dc.DrawRectangle(Brushes.Transparent, null, new Rect(0.0, 0.0, 1.0, 1.0));
			dc.DrawRectangle(Brushes.Transparent, null, new Rect(outputW - 1.0, outputH - 1.0, 1.0, 1.0));

			// Output under 16 units in either direction leaves no room inside the gutters; the two
			// invisible pixels are still drawn so the canvas keeps its size.
			if (preRenderedImage == null || outputW < gutter * 2 || outputH < gutter * 2)
			{
				ToImage = (x, y) => new();
				ToScreen = (x, y) => new();
				return;
			}

			// Fits to width first and falls back to height when too tall; e.g. a 2000x1000 image
			// in 416x316 renders at 400x200, while in 816x216 the height caps at 200 and the width
			// becomes 400.
			var aspect = (double)preRenderedImage.PixelWidth / preRenderedImage.PixelHeight;
			var renderW = (double)(outputW - gutter * 2);
			var renderH = renderW / aspect;
			if (renderH > outputH - gutter * 2)
			{
				renderH = outputH - gutter * 2;
				renderW = renderH * aspect;
			}

			// Centres the image inside the gutters on whichever axis has spare room, e.g. 416x316
			// gives top 58 and left 8.
			var renderTop = gutter + (outputH - gutter * 2 - renderH) / 2;
			var renderLeft = gutter + (outputW - gutter * 2 - renderW) / 2;
			Rect mainRenderArea = new Rect(renderLeft, renderTop, renderW, renderH);
			dc.DrawImage(preRenderedImage, mainRenderArea);

			
			// Maps an image pixel to output coordinates; with the 416x316 layout above, pixel
			// (1000, 500) lands at (208, 158).
			ToScreen = (x, y) => new Point(
				(double)x / preRenderedImage.PixelWidth * renderW + renderLeft,
				(double)y / preRenderedImage.PixelHeight * renderH + renderTop);

			// Inverse of ToScreen, truncating toward zero to whole pixels; points outside the
			// drawn image map outside the image bounds, including negatives.
			ToImage = (x, y) => new System.Drawing.Point(
				(int)((x - renderLeft) / renderW * preRenderedImage.PixelWidth),
				(int)((y - renderTop) / renderH * preRenderedImage.PixelHeight) );

			// Markers are drawn only when there is exactly one application point per wedge step; a
			// mismatched count draws none.
			if (application != null && stepWedge != null && application.Length == stepWedge.Steps.Length)
            {
				var labelFormat = new Typeface("Courier New");
				for (var i = 0; i < stepWedge.Steps.Length; i++)
				{
					// Each step gets a white disc of radius 8 with a green ring of radius 6 at its
					// point.
					var labelCenter = ToScreen(application[i].X, application[i].Y);
					dc.DrawEllipse(Brushes.White, null, new Point(labelCenter.X, labelCenter.Y), 8, 8);
					dc.DrawEllipse(null, markerPen, new Point(labelCenter.X, labelCenter.Y), 6, 6);
					if (showLabels)
					{
						// The label box sits 60 to 80 units left of the marker, joined by a line
						// that stops 10 units short of the centre, and holds the 1-based step
						// number centred 70 units left.
						dc.DrawLine(markerPen,
							new Point(labelCenter.X - 60.0, labelCenter.Y),
							new Point(labelCenter.X - 10.0, labelCenter.Y));
						dc.DrawRectangle(Brushes.White, markerPen,
							new Rect(labelCenter.X - 80, labelCenter.Y - 10, 20, 20));
						var ftxt = new FormattedText($"{i + 1}", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
							labelFormat, 10.0, Brushes.Black, 1.0);
						dc.DrawText(ftxt, new Point(labelCenter.X - 70 - ftxt.Width / 2, labelCenter.Y - 5));
					}
				}
            }
		}
	}
}
