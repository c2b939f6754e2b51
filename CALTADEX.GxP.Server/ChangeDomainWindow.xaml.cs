/*
 * Dialog that lets the user enter a new domain for a fixed user name and check it before
 * confirming. The caller reads NewDomain after the dialog closes. All displayed values live in a
 * STATE object that serves as the DataContext.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CALTADEX.GxP.Client;

namespace CALTADEX.GxP.Server
{
    /// <summary>
    /// Interaction logic for ChangeDomainWindow.xaml
    /// </summary>
    public partial class ChangeDomainWindow : Window
    {
        /// <summary>
        /// Bindable model whose setters each raise PropertyChanged with their property's name, so
        /// bound controls refresh.
        /// </summary>
        class STATE : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            void fire(String s)
            { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(s)); }
            String user, domain, newdomain, result;
            public String User { get => user; set { user = value; fire(nameof(User)); } }
            public String Domain { get => domain; set { domain = value; fire(nameof(Domain)); } }
            public String NewDomain { get => newdomain; set { newdomain = value; fire(nameof(NewDomain)); } }
            public String CheckResult { get => result; set { result = value; fire(nameof(CheckResult)); } }
        }

        /// <summary>
        /// Valid only once the constructor has set DataContext to a STATE.
        /// </summary>
        STATE state => (STATE)DataContext;

        public String NewDomain => state.NewDomain;

        public ChangeDomainWindow(String user, String domain)
        {
            // NewDomain starts empty and CheckResult null, so no result text shows until Verify is
            // pressed.
            DataContext = new STATE() { Domain = domain, CheckResult = null, NewDomain = "", User = user };
            InitializeComponent();
        }

        async void OnVerify(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // The button is disabled while the lookup runs so it cannot be started twice; finally
            // re-enables it on both outcomes.
            btn.IsEnabled = false;
            try
            {
                // Success means only that this call did not throw; its result is not inspected.
                await AD.UserExists(state.NewDomain, state.User);
                state.CheckResult = $"Verified!";
            }
            catch (Exception ex)
            {
                state.CheckResult = $"Could not verify user \"{state.User}\". {ex.Message}.";
            }
            finally
            {
                btn.IsEnabled = true;
            }
        }

        void OnOK(object sender, RoutedEventArgs e)
        { DialogResult = true; }

        /// <summary>
        /// Signal dialog that we are canceling.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnCancel(object sender, RoutedEventArgs e)
        { DialogResult = false; }
    }
}
