/*
 * Opens a dialog filled in from a user record. The name and type can change only for a new user,
 * the domain only for a new domain user, and the password fields only for a new local user. On OK
 * it checks the name, then that the two password entries match, then the caller's password test.
 * The caller then reads the edited record through user() and the hash through password().
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CALTADEX.GxP.Lib;

namespace CALTADEX.GxP.Server
{
    /// <summary>
    /// Edits a user. A new user also gets its name, type, domain and, for a local user, a password;
    /// an existing one only its permissions.
    /// </summary>
    public partial class UserWindow : Window
    {
        readonly GxPUser original;
        readonly Func<string, string> testPassword;
        readonly bool isNew;

        /// <param name="testPassword">Null when the password can be used, else why not.</param>
        public UserWindow(GxPUser user, Func<string, string> testPassword, bool isNew)
        {
            original = user;
            this.testPassword = testPassword;
            this.isNew = isNew;
            InitializeComponent();
            Title = isNew ? "Add User" : $"Edit User {user.name}";
            _name.Text = user.name;
            _domain.Text = user.domain;
            _type.ItemsSource = Enum.GetValues<GxPUserType>();
            _type.SelectedItem = user.userType;
            // Each permission flag gets one check box, tagged with its flag value so that user()
            // can OR the checked ones back together.
            foreach (var p in Enum.GetValues<GxPPermissions>())
                _permissions.Children.Add(new CheckBox { Content = p.ToString(), Tag = p, IsChecked = user.hasPermission(p) });
            _name.IsEnabled = _type.IsEnabled = isNew;
            // Called once directly so that the password and domain fields start enabled to match
            // the initial type, before any selection change.
            onTypeChanged(null, null);
        }

        GxPUserType userType => (GxPUserType)_type.SelectedItem;

        bool asksPassword => isNew && userType == GxPUserType.localuser;

        /// <summary>
        /// The record copy keeps the fields not edited here, such as active and loginFails. The
        /// domain is blanked for a local user, and with entry and admin checked the permissions
        /// come out as 1 | 8 = 9.
        /// </summary>
        public GxPUser user() => original with
        {
            name = _name.Text.Trim(),
            userType = userType,
            domain = userType == GxPUserType.windowsdomain ? _domain.Text.Trim() : "",
            permissions = _permissions.Children.OfType<CheckBox>().Where(c => c.IsChecked == true).Aggregate((GxPPermissions)0, (all, c) => all | (GxPPermissions)c.Tag),
        };

        /// <summary>
        /// The hashed password of a new local user; null for any other.
        /// </summary>
        public CFRHashedPassword password() => asksPassword ? CFRHashedPassword.create(_password.Password) : null;

        void onTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            _password.IsEnabled = _confirm.IsEnabled = asksPassword;
            _domain.IsEnabled = isNew && userType == GxPUserType.windowsdomain;
        }

        void onOK(object sender, RoutedEventArgs e)
        {
            string err = null;
            if (user().name.Length == 0)
                err = "Enter a user name.";
            else if (asksPassword && _password.Password != _confirm.Password)
                err = "The passwords do not match.";
            else if (asksPassword)
                err = testPassword(_password.Password);
            if (err != null)
            {
                MessageBox.Show(err, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            DialogResult = true;
        }
    }
}
