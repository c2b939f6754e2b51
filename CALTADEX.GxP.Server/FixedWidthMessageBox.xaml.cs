/*
 * Modal message dialog that shows the system information icon beside a bound message, with a title
 * set by the caller.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace CALTADEX.GxP.Server
{
    /// <summary>
    /// Interaction logic for FixedWidthMessageBox.xaml
    /// </summary>
    public partial class FixedWidthMessageBox : Window
    {
        /// <summary>
        /// Converts the Windows Forms icon handle to a WPF bitmap on each read.
        /// </summary>
        public BitmapSource image =>
            Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Information.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        public string message { get; private set; }

        public FixedWidthMessageBox(string msg, string title)
        {
            message = msg;
            DataContext = this;
            InitializeComponent();
            // Set after InitializeComponent so it overrides any title set in XAML.
            Title = title;
        }

        void onOK(object sender, RoutedEventArgs e)
        { DialogResult = true; }
    }
}
