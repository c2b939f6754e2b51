using System.Windows;

namespace CALTADEX.GxP.Server
{
    /// <summary>
    /// Interaction logic for CloseConfirmation.xaml
    /// </summary>
    public partial class CloseConfirmation : Window
    {
        public enum CloseConfirmationResult
        {
            MinimizeToTray,     //User wants to continue using program
            ShutdownAppEntirely, //User wants to close app entirely
            Cancel,       //User canceled close operation
        }

        /// <summary>
        /// Cancel is the default, so closing from the title bar also reports Cancel.
        /// </summary>
        public CloseConfirmationResult Result { get; private set; } = CloseConfirmationResult.Cancel; //This is the value of they dialog result.

        public CloseConfirmation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DialogResult is true for all three buttons, Cancel included, so callers must read Result
        /// rather than ShowDialog's return value.
        /// </summary>
        void send(CloseConfirmationResult r)
        {
            Result = r;
            DialogResult = true;
        }

        void onClose(object sender, RoutedEventArgs e)
        { send(CloseConfirmationResult.ShutdownAppEntirely); }

        void onMinimize(object sender, RoutedEventArgs e)
        { send(CloseConfirmationResult.MinimizeToTray); }

        void onCancel(object sender, RoutedEventArgs e)
        { send(CloseConfirmationResult.Cancel); }
    }
}
