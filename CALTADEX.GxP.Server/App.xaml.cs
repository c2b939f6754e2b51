/*
 * Starts the server either as a Windows service or as a desktop window, and first refuses to run
 * when another process with the same name exists. The version text comes from an app.ver file
 * beside the executing assembly.
 */
using System;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Security.Principal;
using CALTADEX;
using CALTADEX.IO;
using CALTADEX.Windows;
using CALTADEX.GxP.Comms;
using System.ServiceProcess;
using System.Text;

namespace CALTADEX.GxP.Server
{
    /// <summary>
    /// GxP Server Windows app.
    /// </summary>
    public partial class App : Application
    {
        public static readonly string name = OEM.SuiteName + " Server";

        public static App Self => Application.Current as App;

        public static string version()
        {
            var a = Assembly.GetExecutingAssembly();
            // Returns "N/A" when the assembly or its location is null; otherwise returns the
            // file's text with leading and trailing spaces, CR and LF trimmed.
            return a == null || a.Location == null ? "N/A" : File.ReadAllText(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "app.ver")).Trim(' ', '\r', '\n');
        }

        void onStartup(object sender, StartupEventArgs e)
        {
            var assemName = Assembly.GetExecutingAssembly().GetName();
            var procs = Process.GetProcessesByName(assemName.Name);
            Log.write($"Startup: {AppLaunch.startupType()} - params: {string.Join(" ", Environment.GetCommandLineArgs())}");
            // The current process is itself in this list, so a count above one means another
            // instance is running.
            if (procs.Length > 1)
            {
                Log.write("App is already running, terminating.");
                // Only a user launch gets a message box; other launch types just log and shut
                // down.
                if (AppLaunch.startupType() == AppLaunch.StartupType.User)
                    MessageBox.Show("App is already running.", assemName.Name, MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
                return;
            }
            if (AppLaunch.startupType() == AppLaunch.StartupType.Service)
            {
                ServiceBase[] svs = new ServiceBase[] { new ServiceMain() };
                // ServiceBase.Run blocks until the service stops, so Shutdown runs only
                // afterwards.
                ServiceBase.Run(svs);
                Shutdown();
            }
            else
            {
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                var window = new ServerMain(DefAT.secureFolder);
                MainWindow = window;
                window.ShowDialog();
            }
        }
    }
}
