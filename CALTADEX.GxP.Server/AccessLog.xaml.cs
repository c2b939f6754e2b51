/*
 * Loads the whole audit log table into a list of events and sets it as the window's data context,
 * once when the window opens and again on each refresh click. The connection is opened only for
 * the query and is closed afterwards unless it was already open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CALTADEX.GxP.Lib;
using CALTADEX.GxP.SQL;

namespace CALTADEX.GxP.Server
{
    /// <summary>
    /// The secure folder's audit events, newest first.
    /// </summary>
    public partial class AccessLog : Window
    {
        readonly DBAPI db;

        public AccessLog(DBAPI db)
        {
            this.db = db;
            InitializeComponent();
            refresh();
        }

        void refresh()
        {
            // Ordering by id after timestamp keeps events with the same tick in a stable order,
            // higher id first.
            DataContext = CFRDB.openRunClose(db.connection, () =>
            {
                var events = new List<GxPLogEvent>();
                using var cmd = db.connection.CreateCommand();
                cmd.CommandText = "SELECT timestamp, vcuser, winuser, machine, logaction, logcontent FROM log ORDER BY timestamp DESC, id DESC";
                using var r = cmd.ExecuteReader();
                string text(int i) => r.IsDBNull(i) ? "" : r.GetString(i);
                while (r.Read())
                    events.Add(new GxPLogEvent { timestamp = new DateTime(r.GetInt64(0)), vcuser = text(1), winuser = text(2), machine = text(3), logaction = text(4), logcontent = text(5) });
                return events;
            });
        }

        void onRefresh(object sender, RoutedEventArgs e)
        { refresh(); }
    }
}
