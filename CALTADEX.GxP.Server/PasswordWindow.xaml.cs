using System.Windows;

namespace CALTADEX.GxP.Server
{
    /// <summary>
    /// Asks for a new password twice. The caller checks it against the password rules.
    /// </summary>
    public partial class PasswordWindow : Window
    {
        public PasswordWindow(string userName)
        {
            InitializeComponent();
            _user.Text = userName;
        }

        public string password => _password.Password;

        void onOK(object sender, RoutedEventArgs e)
        {
            if (_password.Password != _confirm.Password)
            {
                MessageBox.Show("The passwords do not match.", Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            DialogResult = true;
        }
    }
}
