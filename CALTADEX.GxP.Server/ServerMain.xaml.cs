using System;
using System.ComponentModel;
using System.Windows;
using CALTADEX.GxP.Server.UIContext;
using CALTADEX.GxP.SQL;
using CALTADEX.IO;
using Forms = System.Windows.Forms;

namespace CALTADEX.GxP.Server
{
    /// <summary>
    /// The main window: connects to the secure folder and shows the AdminTool for it, or
    /// a Connect button while none is connected. Closing asks whether to shut down or keep serving
    /// from the tray.
    /// </summary>
    public partial class ServerMain : Window
    {
        readonly Forms.NotifyIcon tray;
        bool closing;

        public ServerMain(string secureFolder)
        {
            InitializeComponent();
            Title = $"{App.name} {App.version()}";
            AppState.atomChanged = atom =>
            {
                _adminTool.DataContext = atom as Connected;
                _adminTool.Visibility = atom is Connected ? Visibility.Visible : Visibility.Collapsed;
                _disconnected.Visibility = atom is Connected ? Visibility.Collapsed : Visibility.Visible;
            };
            AppState.setUIAtom(null);
            tray = new Forms.NotifyIcon { Icon = System.Drawing.SystemIcons.Application, Text = App.name };
            tray.DoubleClick += (s, e) => restore();
            Loaded += (s, e) => connect(secureFolder);
        }

        /// <summary>
        /// Opens the folder's database and shows its state; with no folder, asks for one first.
        /// The folder is remembered once connected.
        /// </summary>
        void connect(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                var chooser = new ChooseFolderWindow { Owner = this, Title = "Choose Secure Folder" };
                if (!(chooser.ShowDialog() ?? false))
                    return;
                folder = chooser.folder;
            }
            try
            {
                if (!System.IO.Directory.Exists(folder))
                    throw new ApplicationException($"{folder} does not exist");
                var cfr = new DBAPI(folder);
                var state = ConnetedState.updateWithConfig(new Connected { cfr = cfr });
                DefAT.secureFolder = folder;
                Log.write($"Connected: {folder}");
                AppState.setUIAtom(state);
            }
            catch (Exception e)
            {
                MessageBox.Show(this, e.Message, "Connect", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        void onConnect(object sender, RoutedEventArgs e)
        { connect(null); }

        /// <summary>
        /// Stops the server, forgets the folder and shows the Connect button.
        /// </summary>
        void onDisconnect(object sender, EventArgs e)
        {
            stopServer();
            DefAT.secureFolder = null;
            Log.write("Disconnected");
            AppState.setUIAtom(null);
        }

        static void stopServer()
        {
            AppState.server?.stop();
            AppState.server = null;
        }

        void restore()
        {
            tray.Visible = false;
            Show();
            WindowState = WindowState.Normal;
            Activate();
        }

        void onClosing(object sender, CancelEventArgs e)
        {
            if (closing)
                return;
            var confirm = new CloseConfirmation { Owner = this };
            confirm.ShowDialog();
            switch (confirm.Result)
            {
                case CloseConfirmation.CloseConfirmationResult.MinimizeToTray:
                    e.Cancel = true;
                    tray.Visible = true;
                    // A window cannot be hidden while it is closing, so this waits for the close to
                    // be cancelled.
                    Dispatcher.BeginInvoke(new Action(Hide));
                    break;
                case CloseConfirmation.CloseConfirmationResult.ShutdownAppEntirely:
                    closing = true;
                    stopServer();
                    AppState.atomChanged = null;
                    tray.Dispose();
                    break;
                default:
                    e.Cancel = true;
                    break;
            }
        }
    }
}
