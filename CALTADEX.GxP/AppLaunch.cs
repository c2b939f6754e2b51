using System;
using System.IO;
using System.Reflection;
using System.Runtime.Versioning;

namespace CALTADEX
{
    /// <summary>
    /// How the program was started, and its shortcut in the user's Startup folder.
    /// </summary>
    public static class AppLaunch
    {
        public enum StartupType
        {
            User,
            Service,
        }

        /// <summary>
        /// The service control manager starts programs without an interactive window station.
        /// </summary>
        public static StartupType startupType()
        {
            return Environment.UserInteractive ? StartupType.User : StartupType.Service;
        }

        static string shortcutPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), (Assembly.GetEntryAssembly()?.GetName().Name ?? "CALTADEX") + ".lnk");

        [SupportedOSPlatform("windows")]
        public static void createUserShortcut()
        {
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));
            dynamic link = shell.CreateShortcut(shortcutPath);
            link.TargetPath = Environment.ProcessPath;
            link.WorkingDirectory = Path.GetDirectoryName(Environment.ProcessPath);
            link.Save();
        }

        [SupportedOSPlatform("windows")]
        public static void deleteUserShortcut()
        {
            File.Delete(shortcutPath);
        }
    }
}
