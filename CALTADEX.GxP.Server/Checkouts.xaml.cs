/*
 * Window that lists projects in a checked-out state, each with its latest log entry. It lets the
 * user force-cancel a selected checkout, which records a rejection in the database and then
 * reloads the list.
 */
using System;
using System.Windows;
using CALTADEX.GxP.SQL;
using CALTADEX;
using System.Linq;
using CALTADEX.GxP.Lib;
using System.Diagnostics.Contracts;

namespace CALTADEX.GxP.Server
{
    /// <summary>
    /// GUI for Server's UI to view checked out projects, with an option to cancel a checkout.
    /// </summary>
    public partial class Checkouts : Window
    {
        readonly DBAPI db;

        public Checkouts(DBAPI db)
        {
            this.db = db;
            InitializeComponent();
            refresh();
        }

        void refresh()
        {
            // Queries, inside openRunClose, for projects whose state is in
            // GxPProject.checkedOutStates as of now.
            var logs = CFRDB.openRunClose(db.connection, () => DBAPIRead.projectLog(db.connection, new GxPProjectQuery { projectStates = GxPProject.checkedOutStates }, DateTime.Now));
            // Rows are anonymous objects, so the cancel handler reads project and checkout back
            // through dynamic.
            DataContext = logs.Select(x=>new { project = x.project, checkout = x.log.Last() } );
        }

        void onRefresh(object sender, RoutedEventArgs e)
        { refresh(); }

        void onCancelCheckout(object sender, RoutedEventArgs e)
        {
            if (_listview.SelectedItem == null)
                return;
            if (MessageBox.Show("WARNING: This operation CANNOT be undone, and will leave copies of project data in client the working folder. Continue?", "Cancel Checkout", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                var proj = (GxPProject)((dynamic)_listview.SelectedItem).project;
                var checkout = (GxPOperation)((dynamic)_listview.SelectedItem).checkout;
                CFRDB.openRunClose(db.connection, () =>
                {
                    CFRDB.transaction(db.connection, q =>
                    {
                        // Inside one transaction, this records a checkoutCancel event by "[ADMIN]"
                        // against the checkout's payload and moves the project to rejected. The
                        // domain name is recorded, or the user name when the domain name is null.
                        DBAPIWrite.transition(q, proj.id, checkout.payloadID, "[ADMIN]", DateTime.Now, "CHECKOUT CANCELLED BY ADMIN", 
                            Environment.MachineName, "", Environment.UserDomainName ?? Environment.UserName, GxPProjectEvent.checkoutCancel, GxPProjectState.rejected);
                    }
                    );
                }
                );
                // Reloads the list so it shows the new state.
                refresh();
            }
        }
    }
}
