using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace Mimera.Common.Installation
{
    /// <summary>Installation chores shared by the installers' custom actions.</summary>
    public static class InstallationHandler
    {
        const string CompanyFolderName = "Mimera";
        const string RemoveMode = "Remove";

        /// <summary>The product's logs folder, under the common application data folder; created if missing.</summary>
        public static string GetLogsFolder(string logFolderName)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CompanyFolderName, logFolderName, "Logs");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Copies the MSI log and the logs beside it that share its name (its "_ext" log) into the
        /// "Logs" folder of the install folder. An existing copy is replaced when overwrite is set,
        /// else kept and the new one renamed. Nothing is copied on uninstall (install mode
        /// "Remove"), as the install folder goes. Returns true when the files were copied.
        /// </summary>
        public static bool CopyInstallationLogFilesToTheInstallDir(string installDir, bool overwrite, string msiLogFile, string installationMode)
        {
            if (RemoveMode.Equals(installationMode, StringComparison.InvariantCultureIgnoreCase))
            {
                LogFile.Out("Uninstall: no log files copied to " + installDir);
                return false;
            }

            if (string.IsNullOrEmpty(installDir) || string.IsNullOrEmpty(msiLogFile) || !File.Exists(msiLogFile))
            {
                LogFile.Out("ERROR: No log files copied: INSTALLDIR = '" + installDir + "', MSI log = '" + msiLogFile + "'", LogFile.DebugLineType.Error);
                return false;
            }

            string targetFolder = Path.Combine(installDir, "Logs");
            Directory.CreateDirectory(targetFolder);
            string pattern = Path.GetFileNameWithoutExtension(msiLogFile) + "*" + Path.GetExtension(msiLogFile);
            foreach (string logFile in Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(msiLogFile)), pattern))
            {
                string target = Path.Combine(targetFolder, Path.GetFileName(logFile));
                if (overwrite)
                {
                    File.Copy(logFile, target, true);
                }
                else
                {
                    target = FileAndDirectoryHandler.FileCopyWithRenameIfAlreadyExists(logFile, target);
                }

                LogFile.Out("Copied: " + logFile + " to " + target);
            }

            return true;
        }

        /// <summary>"TRUE" when an ASP.NET Core runtime of the version's major.minor, at least that version, is installed, else "FALSE".</summary>
        public static string IsMicrosoftAspnetCoreInstalled(string version)
        {
            return IsSharedRuntimeInstalled("Microsoft.AspNetCore.App", version) ? "TRUE" : "FALSE";
        }

        /// <summary>"TRUE" when a Windows Desktop runtime of the version's major.minor, at least that version, is installed, else "FALSE".</summary>
        public static string IsMicrosoftWindowsDesktopInstalled(string version)
        {
            return IsSharedRuntimeInstalled("Microsoft.WindowsDesktop.App", version) ? "TRUE" : "FALSE";
        }

        /// <summary>Logs the versions of the calling assembly and of this one.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogCurrentAssVersion()
        {
            foreach (Assembly assembly in new[] { Assembly.GetCallingAssembly(), Assembly.GetExecutingAssembly() })
            {
                AssemblyName name = assembly.GetName();
                LogFile.Out("Assembly: " + name.Name + " " + name.Version);
            }
        }

        /// <summary>
        /// The .NET installers list each installed shared runtime as a value, named by its version,
        /// under HKLM\SOFTWARE\dotnet\Setup\InstalledVersions\{arch}\sharedfx\{name} in the 32-bit view.
        /// </summary>
        static bool IsSharedRuntimeInstalled(string runtimeName, string version)
        {
            if (!Version.TryParse(version, out Version wanted))
            {
                LogFile.Out("ERROR: Not a version: " + version, LogFile.DebugLineType.Error);
                return false;
            }

            string architecture = Environment.Is64BitOperatingSystem ? "x64" : "x86";
            string subKey = @"SOFTWARE\dotnet\Setup\InstalledVersions\" + architecture + @"\sharedfx\" + runtimeName;
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (RegistryKey key = baseKey.OpenSubKey(subKey))
                {
                    foreach (string installed in key?.GetValueNames() ?? new string[0])
                    {
                        if (Version.TryParse(installed, out Version found) && found.Major == wanted.Major && found.Minor == wanted.Minor && found >= wanted)
                        {
                            LogFile.Out("Found " + runtimeName + " " + installed);
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogFile.Out("ERROR: " + e.Message, LogFile.DebugLineType.Error);
            }

            LogFile.Out(runtimeName + " " + version + " not found");
            return false;
        }
    }
}
