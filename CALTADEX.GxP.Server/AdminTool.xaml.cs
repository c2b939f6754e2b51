/*
 * WPF code-behind for an administration panel that manages users, password and login rules, and
 * server settings, and that starts, stops and tests the server. It reads everything from the
 * Connected state bound as DataContext. Database changes run through disableWhileUpdating, which
 * opens the connection, runs the write in a transaction, and rebuilds the state with
 * ConnetedState.updateWithConfig before publishing it through AppState.setUIAtom. Settings kept in
 * the server.config file go through updateServerConfig, which reads the file, applies a change and
 * saves it. Server start and stop swap the server object in AppState and in a copied state record.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CALTADEX;
using CALTADEX.f;
using CALTADEX.GxP.Comms;
using CALTADEX.GxP.Lib;
using CALTADEX.GxP.Server;
using CALTADEX.GxP.Server.UIContext;
using CALTADEX.GxP.SQL;
using CALTADEX.UIKit;
using CALTADEX.UIKit.Controls;

namespace CALTADEX.GxP.Server {
    /// <summary>
    /// Interaction logic for AdminTool.xaml
    /// </summary>
    public partial class AdminTool : UserControl {

        public AdminTool() {
            // The bound value must be a GxPUser that holds the permission for the element to show.
            // A null or any other value collapses it.
            Resources.Add("permSignoff", new TLValueConverter((v, p) => v is GxPUser u && u.hasPermission(GxPPermissions.signoff) ? Visibility.Visible : Visibility.Collapsed));
            Resources.Add("permAdmin", new TLValueConverter((v, p) => v is GxPUser u && u.hasPermission(GxPPermissions.admin) ? Visibility.Visible : Visibility.Collapsed));
            // The warning shows only when three things hold: the DataContext is Connected, the
            // "admin-warning-dismissed" setting is not "1", and no active user has admin
            // permission. Dismissing it in onDismissAdminUserWarning hides it for good.
            Resources.Add("adminWarning", new TLValueConverter((v, p) => v is Connected c && DefAT.def.get("admin-warning-dismissed") != "1" && !c.users.Any(u => u.active && u.hasPermission(GxPPermissions.admin)) ? Visibility.Visible : Visibility.Collapsed));
            InitializeComponent();
        }

        /// <summary>
        /// If DataContext is not a Connected, this yields null, and every member that reads state
        /// or cfr then throws.
        /// </summary>
        public Connected state => (DataContext as Connected)!;
        public event EventHandler? Disconnect;

        public DBAPI cfr => state.cfr;

        /// <summary>
        /// Adds a user.
        /// </summary>

        void onAddUser(object sender, RoutedEventArgs e) {
            // The user dialog runs outside disableWhileUpdating, so the password check opens and
            // closes the connection on its own.
            string testPassword(string pwd) => CFRDB.openRunClose(cfr.connection, () => DBAPIRead.isPasswordUsable(cfr.connection, pwd));

            // A new user starts as a local user with entry and password permissions. Only a dialog
            // result of true leads to addUser.
            var wnd = new UserWindow(new GxPUser(true, GxPPermissions.entry | GxPPermissions.password, GxPUserType.localuser, "", "", 0), testPassword, true) {
                Owner = this.findParent<Window>()
            };
            this.showWindow(wnd, (w, r) => {
                if (r ?? false) {
                    addUser(w.user(), w.password());
                }
            });
        }

        void addUser(GxPUser newUser, CFRHashedPassword password)
        {
            this.disableWhileUpdating("Add User", () =>
            {
                // The duplicate check compares names with plain string equality, so names that
                // differ only in case pass. On a match it returns before any write, but
                // disableWhileUpdating still refreshes the UI state.
                if (DBAPIRead.users(cfr.connection).Any(x => x.name == newUser.name))
                {
                    MessageBox.Show("User already exists", "Add User", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                CFRDB.transaction(cfr.connection, q => {
                    DBAPIWrite.addUser(q, newUser, password);
                });
            });
        }

        void onEditUser(GxPUser u)
        {
            // Edits get a password check that always returns null.
            string testPassword(string pwd) => null;

            var wnd = new UserWindow(u, testPassword, false) {
                Owner = this.findParent<Window>()
            };
            // Unlike onAddUser, this uses a blocking ShowDialog, so the update runs right after
            // the dialog closes.
            if(wnd.ShowDialog() ?? false) {
                GxPUser edited = wnd.user();
                this.disableWhileUpdating("Update User", () => {
                    CFRDB.transaction(cfr.connection, q => {
                        DBAPIWrite.updateUser(q, edited);
                    });
                });
            }
        }

        void onSetPassword(GxPUser user) {
            // The time is taken before the dialog opens. Both the stored password time and the log
            // entry use this same value, so they match.
            var then = System.DateTime.Now;
            if (user.userType != GxPUserType.localuser) {
                MessageBox.Show($"Windows passwords must be set externally.", "Set Password", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            var pwdWnd = new PasswordWindow(user.name) {
                Owner = this.findParent<Window>()
            };
            if (pwdWnd.ShowDialog() ?? false) {
                this.disableWhileUpdating("Set Password", () => {
                    var err = DBAPIRead.isPasswordUsable(cfr.connection, user, pwdWnd.password);
                    // Throwing here skips the transaction, the success message and the state
                    // refresh. disableWhileUpdating catches the exception and shows the error
                    // under the "Set Password" title.
                    if (err != null) throw new ApplicationException(err);
                    CFRDB.transaction(cfr.connection, q => {
                        DBAPIWrite.setPassword(q, user.name, pwdWnd.password, then);
                        // The log event is written in the same transaction as the password, so
                        // both are saved together or neither is.
                        DBAPIWrite.recordLogEvent(q, new GxPLogEvent { timestamp = then, vcuser = "[admin]", winuser = Environment.UserName, machine = Environment.MachineName, logaction = "SetPassword", logcontent = $"user: {user.name}" });
                    });
                    MessageBox.Show("Password Changed", "Set Password", MessageBoxButton.OK, MessageBoxImage.Information);
                });
            }
        }

        /// <summary>
        /// Any exception from p, or from the refresh, is caught and shown with errorMessageTitle as
        /// its caption. The refresh runs only if p returns normally.
        /// </summary>
        void disableWhileUpdating(string errorMessageTitle, Action p) {
            try {
                CFRDB.openRunClose(state.cfr.connection, () => {
                    p();
                    AppState.setUIAtom(ConnetedState.updateWithConfig(state));
                });
            }
            catch (Exception e) {
                MessageBox.Show(e.Message, errorMessageTitle);
            }
        }

        void onChooseLockStrictness(object sender, RoutedEventArgs e) {
            // Each number becomes a menu item labelled by formatLockCountString, and -1 shows as
            // "never". The choice is stored as the text of the number, so "never" is saved as
            // "-1".
            this.showMenu(new[] { -1, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 50, 100 }.Select(n =>
                this.menuItem(formatLockCountString(n), () => disableWhileUpdating("Set Failed Login Rule", () => {
                    CFRDB.transaction(cfr.connection, q => {
                        DBAPIWrite.setupSetValue(q, "password-lock-count", n.ToString());
                    });
                })))
            );
        }
        void onChoosePasswordLength(object sender, RoutedEventArgs e) {
            // Here -1 is labelled "any length". For example, 12 gives "12 characters" and is
            // stored as "12".
            this.showMenu(new[] { -1, 4, 6, 8, 10, 12, 14, 16, 18, 20, 24, 32 }.Select(d =>
                this.menuItem(formatPasswordLengthString(d), () => disableWhileUpdating("Update Config", () => {
                    CFRDB.transaction(cfr.connection, q => {
                        DBAPIWrite.setupSetValue(q, "password-min-length", d.ToString() ?? "");
                    });
                })))
            );
        }
        void onChoosePasswordExpiry(object sender, RoutedEventArgs e) {
            // Labels come from formatDayString. For example, 90 gives "after 3 months", 730 gives
            // "after 2 years" and -1 gives "never".
            this.showMenu(new[] { -1, 7, 14, 30, 90, 180, 365, 730, 1825, 3650 }.Select(d =>
                this.menuItem(formatDayString(d), () => disableWhileUpdating("Update Config", () => {
                    CFRDB.transaction(cfr.connection, q => {
                        DBAPIWrite.setupSetValue(q, "password-expire-days", d.ToString() ?? "");
                    });
                })))
            );
        }

        /// <summary>
        /// Zero or a negative length gives "any length".
        /// </summary>
        public static string formatPasswordLengthString(long len) => len > 0 ? $"{len} characters" : "any length";
        /// <summary>
        /// For example, -1 gives "never", 1 gives "after a single failed attempt" and 50 gives
        /// "after 50 failed attempts".
        /// </summary>
        public static string formatLockCountString(int attempts) => attempts switch {
            < 1 => "never",
            1 => "after a single failed attempt",
            _ => $"after {attempts} failed attempts"
        };
        /// <summary>
        /// Arms are checked from the top, and integer division truncates. So 365 is not above 365
        /// and falls to months as 365/30 = 12, giving "after 12 months". 1825 gives "after 5
        /// years", 14 gives "after 14 days", and 1 gives "after 1 day".
        /// </summary>
        public static string formatDayString(long days) => days switch {
            > 365 => $"after {days / 365} years",
            > 30 => $"after {days / 30} months",
            > 1 => $"after {days} days",
            > 0 => $"after 1 day",
            _ => "never",
        };

        void onExpirePassword(GxPUser user) {
            // The write happens only when the user answers Yes. No and closing the box do nothing.
            if (MessageBox.Show($"Reset 'password-set' time for '{user.name}' to zero - this will force the user to set a new password on their next login.{Environment.NewLine}{Environment.NewLine}NOTE: THIS WILL HAVE NO EFFECT IF NO PASSWORD EXPIRY RULE IS SET{Environment.NewLine}{Environment.NewLine}Continue?", "Expire Password", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes) {
                disableWhileUpdating("Update Config", () => {
                    CFRDB.transaction(cfr.connection, q => {
                        DBAPIWrite.expirePassword(q, user.name);
                    });
                });
            }
        }

        /// <summary>
        /// The clicked button's tag must hold a GxPUser. Items that don't fit the user's type are
        /// passed as null in place of a menu item.
        /// </summary>
        void onUserMore(object sender, RoutedEventArgs e) {
            this.withTag<GxPUser>(sender, user => {
                this.showMenu(
                    this.menuItem("Edit User", () => onEditUser(user)),
                    user.userType != GxPUserType.localuser ? null : this.menuItem("Set Password", () => onSetPassword(user)),
                    user.userType != GxPUserType.localuser ? null : this.menuItem("Expire Password", () => onExpirePassword(user)),
                    user.userType != GxPUserType.windowsdomain ? null : this.menuItem("Change Domain", () => {
                        this.showWindow(new ChangeDomainWindow(user.name, user.domain),
                            (wnd, result) => {
                                if (result ?? false) {
                                    // De-referenced to prevent scope capture from wreaking havoc
                                    var edited = user with { domain = wnd.NewDomain };
                                    this.disableWhileUpdating("Update User", () => {
                                        CFRDB.transaction(cfr.connection, q => {
                                            DBAPIWrite.updateUser(q, edited);
                                        });
                                    });
                                }
                            }
                        );
                    }),
                    user.loginFails < state.setup.passwordLockCount ? null : this.menuItem("Reset Login Failures", () => {
                        this.disableWhileUpdating("Reset Login Failures", () => {
                            CFRDB.transaction(cfr.connection, q => { DBAPIWrite.setPasswordFails(q, user.name, 0); });
                        });
                    }),
                    this.menuItem(!user.active ? "Re-activate user" : "De-activate user", () => { toggleUserActive(user); })
                );
            });
        }

        void toggleUserActive(GxPUser user) {
            this.disableWhileUpdating("Updating user...", () => {
                CFRDB.transaction(cfr.connection, q => {
                    DBAPIWrite.setUserActive(q, user.name, !user.active);
                });
            });
        }

        /// <summary>
        /// Access Log opens modeless, so it can stay open while the panel is used. The other
        /// windows go through showWindow.
        /// </summary>
        void onSecureFolderMore(object sender, RoutedEventArgs e) {
            this.showMenu(
                this.menuItem("Access Log", () => this.showModelessWindow(new AccessLog(cfr))),
                this.menuItem("Add Overflow Folder", () => this.showWindow(new ChooseFolderWindow { Owner = this.findParent<Window>() },
                    (w, r) => {
                        if (r ?? false) {
                            // A folder is added only if it exists on disk when chosen. It is
                            // appended to the end of the list of archive volumes.
                            if (!System.IO.Directory.Exists(w.folder)) {
                                MessageBox.Show($"{w.folder} does not exist", "Add Overflow Folder", MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            updateServerConfig(c => c with { archiveVolumes = c.archiveVolumes.Concat(new string[] { w.folder }).ToArray() });
                        }
                    })),
                this.menuItem("Active Checkouts", () => this.showWindow(new Checkouts(cfr))),
                this.menuItem("Disconnect", () => Disconnect?.Invoke(this, EventArgs.Empty))
            );
        }
        void onDeleteArchiveVolume(object sender, RoutedEventArgs e) {
            // Every entry equal to the tagged string is removed, so duplicates go together.
            this.withTag<string>(sender, vol => updateServerConfig(c => c with { archiveVolumes = c.archiveVolumes.Where(x => x != vol).ToArray() }));
        }
        /// <summary>
        /// Each of these switches writes the text form of e.Value under its own setup key, then
        /// refreshes the state through disableWhileUpdating.
        /// </summary>
        void onChangeMandatoryApprovalComment(object sender, BoolEventArgs e) => disableWhileUpdating("Update Config", () => CFRDB.transaction(cfr.connection, q => { DBAPIWrite.setupSetValue(q, "mandatory-approve-comment", e.Value.ToString() ?? ""); }));
        void onChangeQCRequirement(object sender, BoolEventArgs e) => disableWhileUpdating("Update Config", () => CFRDB.transaction(cfr.connection, q => { DBAPIWrite.setupSetValue(q, "require-qc", e.Value.ToString() ?? ""); }));
        void onSetCalRequire(object sender, BoolEventArgs e) => disableWhileUpdating("Update Config", () => CFRDB.transaction(cfr.connection, q => { DBAPIWrite.setupSetValue(q, "calibration-require", e.Value.ToString() ?? ""); }));
        void onSetMixedCase(object sender, BoolEventArgs e) => disableWhileUpdating("Update Config", () => CFRDB.transaction(cfr.connection, q => { DBAPIWrite.setupSetValue(q, "password-require-mixedcase", e.Value.ToString() ?? ""); }));
        void onSetRequireNonalpha(object sender, BoolEventArgs e) => disableWhileUpdating("Update Config", () => CFRDB.transaction(cfr.connection, q => { DBAPIWrite.setupSetValue(q, "password-require-nonalpha", e.Value.ToString() ?? ""); }));
        void onSetPreventRepeats(object sender, BoolEventArgs e) => disableWhileUpdating("Update Config", () => CFRDB.transaction(cfr.connection, q => { DBAPIWrite.setupSetValue(q, "password-prevent-repeats", e.Value.ToString() ?? ""); }));

        /// <summary>
        /// Showing inactive users changes only the published UI state, not the database. The
        /// refresh still runs inside an open connection, like the other refreshes.
        /// </summary>
        void onChangeInactiveUserDisplay(object sender, BoolEventArgs e) => CFRDB.openRunClose(cfr.connection, () => {
            AppState.setUIAtom(ConnetedState.updateWithConfig(state with { showInactiveUsers = e.Value }));
        });

        void updateServerConfig(System.Func<Config, Config> updatefn) {
            // The path is built from the secure folder each time. The file is read fresh, so
            // earlier changes made on disk are kept.
            var updated = Config.read(System.IO.Path.Combine(cfr.secureFolder.secureFolder, "server.config"));
            updated = updatefn(updated);
            var x = Config.xml(updated);
            var path = System.IO.Path.Combine(this.cfr.secureFolder.secureFolder, "server.config");
            // There is no exception handling here, unlike disableWhileUpdating, so a read or save
            // failure reaches the caller.
            x.Save(path);
            CFRDB.openRunClose(cfr.connection, () => {
                AppState.setUIAtom(ConnetedState.updateWithConfig(state));
            });
        }

        void onChangePort(object sender, RoutedEventArgs e) {
            // The text box text is parsed with Config.defaultPort passed as the fallback.
            updateServerConfig(c => c with { port = CALTADEX.f.Parse.int_32(((TextBox)sender).Text, Config.defaultPort ) });
        }

        void onSetConfigEnableHTTPS(object sender, BoolEventArgs e) {
            updateServerConfig(c => c with { https = e.Value });
        }

        void onSetConfigLocalServer(object sender, BoolEventArgs e) {
            updateServerConfig(c => c with { local = e.Value });
        }

        void onSetConfigLaunchOnStartup(object sender, BoolEventArgs e) {
            updateServerConfig(c => {
                // The startup shortcut is created or removed inside the update function, before
                // the file is saved.
                if (e.Value) AppLaunch.createUserShortcut(); else AppLaunch.deleteUserShortcut();
                return c with { launchOnStartup = e.Value };
            });
        }

        void onStartServer(object sender, RoutedEventArgs e) {
            try {
                // On success, a copy of the state with the new server is published so the bindings
                // show it running.
                AppState.startServer(state.cfr, state.serverConfig);
                AppState.setUIAtom(state with { server = AppState.server });
            }
            catch (Exception err) {
                // Clearing AppState.server ensures no half-started server stays referenced after a
                // failure.
                AppState.server = null;
                // Access is denied.
                if (err is System.Net.HttpListenerException hle && hle.ErrorCode == 5) {
                    // HTTPS and the port are passed on so the troubleshooter can address the
                    // failed listener setup.
                    ServerTroubleshooter.Show(state.serverConfig.https, state.serverConfig.port, Application.Current.MainWindow);
                }
                else {
                    // Any other failure, such as a port already in use, shows its message.
                    MessageBox.Show(err.Message, "Server Startup Failed");
                }
            }
        }
        async void onRestartServer(object sender, RoutedEventArgs e) {
            onStopServer(sender, e);
            // A one-second pause separates the stop from the new start. Because the method is
            // async void, callers don't wait for it.
            await System.Threading.Tasks.Task.Delay(1000);
            onStartServer(sender, e);
        }

        void onStopServer(object sender, RoutedEventArgs e) {
            // This stops the server held in the current state, then clears both AppState and the
            // published state.
            state.server.stop();
            AppState.server = null;
            AppState.setUIAtom(state with { server = null });
        }

        void onTestServer(object sender, RoutedEventArgs e) {
            var url = $"http{(state.serverConfig.https ? "s" : "")}://{(state.serverConfig.local ? "localhost" : Environment.MachineName)}:{state.serverConfig.port}";
            // UseShellExecute makes the shell open the URL with its registered handler, usually
            // the default browser.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
        }

        void onDismissAdminUserWarning(object sender, RoutedEventArgs e) {
            DefAT.def.set("admin-warning-dismissed", "1");
            // The dismissed flag lives outside the state record, so a copy with a bumped tick is
            // published to make the UI update and the warning re-check the flag.
            AppState.setUIAtom(state with { tick = state.tick + 1 });
        }

        void onRefresh(object sender, RoutedEventArgs e) {
            // This rebuilds the state from the database and config with no other change.
            CFRDB.openRunClose(cfr.connection, () => {
                AppState.setUIAtom(CALTADEX.GxP.Server.UIContext.ConnetedState.updateWithConfig(state));
            });
        }
    }
}
