// Stand-in for OxyPlot's WPF PlotView (the OxyPlot.Wpf package is not served): a plain control
// that shows its PlotModel as a picture, drawn at the control's size by OxyPlot.SkiaSharp's PNG
// exporter. No panning, zooming or tracker.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using OxyPlot.SkiaSharp;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : Control
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            int width = (int)ActualWidth, height = (int)ActualHeight;
            if (Model == null || width < 1 || height < 1)
                return;
            using var png = new MemoryStream();
            new PngExporter { Width = width, Height = height }.Export(Model, png);
            png.Position = 0;
            dc.DrawImage(BitmapFrame.Create(png, BitmapCreateOptions.None, BitmapCacheOption.OnLoad), new Rect(0, 0, width, height));
        }
    }
}
