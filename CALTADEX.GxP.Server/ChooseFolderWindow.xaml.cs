/*
 * Dialog for picking a folder, either typed into the text box or chosen with the Windows Forms
 * browser. Callers read folder after Apply closes the dialog with a true result.
 */
using CALTADEX.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using MessageBox = System.Windows.MessageBox;

namespace CALTADEX.GxP.Server
{
    /// <summary>
    /// Interaction logic for ChooseFolderWindow.xaml
    /// </summary>
    public partial class ChooseFolderWindow : Window
    {
        public ChooseFolderWindow()
        {
            InitializeComponent();
        }

        public string folder => _workingFolder.Text;

        void onBrowseWorkingFolder(object sender, RoutedEventArgs e)
        {
            var d = new System.Windows.Forms.FolderBrowserDialog();
            // A cancelled browse leaves any typed text unchanged.
            if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                _workingFolder.Text = d.SelectedPath;
        }

        void onApply(object sender, RoutedEventArgs e)
        { DialogResult = true; }

        void onCancel(object sender, RoutedEventArgs e)
        { DialogResult = false; }
    }

}
