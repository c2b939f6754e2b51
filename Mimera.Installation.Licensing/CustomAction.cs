/*
 * Windows Installer custom actions for the licensing package, all taking the session handle and
 * the product code. Immediate actions such as InitExecuteSequence read session properties and
 * write selected ones to an XML data file in a per-product folder under
 * CommonApplicationData\Temp. Every property read passes that file path to MsiHelper, so actions
 * later in the execute sequence can get the saved values. The CA_DATA_LOADED property records that
 * the file was prepared, and SystemSearchExtended then keeps the folder instead of deleting it.
 * Each public entry point first calls InitLogger, and SpawnCopyLogFileProcess finally starts a
 * helper program from the temp folder with the MSI log and data file paths.
 */
using Mimera.Common.Installation;
using Mimera.Common.Installation.Forms;
using Mimera.Common.Installation.IntegrityCheck;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;

namespace Mimera.Installation.Licensing
{
    /// <summary>
    /// Holds no state besides constants; the product code passed to each method picks the temp
    /// folder, and so the data file and helper executable that the methods share.
    /// </summary>
    public static class CustomAction
    {
        /// <summary>
        /// Session property saved to the data file by InitExecuteSequence along with the standard
        /// installer properties.
        /// </summary>
        private static readonly string mPortSocketsPropertyName = "PORT_SOCKETS";
        /// <summary>
        /// Last folder level of the default INSTALLDIR, and base name of the fallback log file that
        /// InitLogger uses when no MSI*.log is found.
        /// </summary>
        private static readonly string mFolderNameLicensing     = "FNE Licensing";

        public static readonly string mDisplayNameCompanyName = "Mimera";

        /// <summary>
        /// Opens each quoted value in the helper's command line; the closing quotes are written as
        /// literals, so paths containing spaces stay single arguments.
        /// </summary>
        private const string doubleQuote = "\"";

        /// <summary>
        /// Logged in place of an empty property value; IsMajorUpgrade also treats an Installed
        /// property equal to this text as not installed.
        /// </summary>
        public const string NotInstalledValue = "NULL";

        /// <summary>
        /// INSTALLMODE values recognised by GetInstallTypeFromInstallationMode, which compares them
        /// ignoring case; SystemSearchExtended writes the abort value when a runtime check fails.
        /// </summary>
        public const string InstallationModeAbort = "AbortMode";
        public const string InstallationModeInstallation = "InstallationMode";
        public const string InstallationModifyMode = "ModifyMode";
        public const string InstallationUpgradeMode = "UpgradeMode";
        public const string InstallationRepairMode = "RepairMode";
        /// <summary>
        /// Unlike the other modes, this value is also returned unchanged as the install type label.
        /// </summary>
        public const string InstallationRemoveMode = "Remove";

        /// <summary>
        /// Points LogFile at a sibling of the session log. With MsiLogFileLocation
        /// "C:\Logs\setup.log" the target is "C:\Logs\setup_ext.log". The property read is given
        /// the data file path, so an action in the execute sequence can get the value saved there.
        /// </summary>
        public static void InitLogger(IntPtr hInstall, string productCode)
        {
            bool bIsCustomActionDataFileLoaded;

            var msiLogFileLocation = CustomAction.CreateLogFileName(MsiHelper.MsiGetProperty(hInstall, "MsiLogFileLocation", out bIsCustomActionDataFileLoaded, CustomAction.GetMsiCustomActionDataFileName(productCode)));

            // The out flag reports whether the value came from the data file, which helps tell
            // immediate runs from execute-sequence runs in the log.
            LogFile.Out("DataSourceFromFile = " + bIsCustomActionDataFileLoaded);

            bool bSetDefaultLogFile = false;
            // Empty covers both a missing MsiLogFileLocation and a value without a directory part,
            // because CreateLogFileName returns "" in both cases.
            if (string.IsNullOrEmpty(msiLogFileLocation))
            {
                // Use the MSI files in Temp folder
                var theMsiTempFolder = new DirectoryInfo(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Temp"));
                // Newest MSI*.log in the top level of the shared Temp folder; this file itself is
                // used, not an "_ext" sibling.
                var msiLogFileFromTempFolder = FileAndDirectoryHandler.GetNewestFile(theMsiTempFolder, "MSI*.log", SearchOption.TopDirectoryOnly);
                if (msiLogFileFromTempFolder != null)
                {
                    //
                    // Use last updated MSI*.log found in Temp folder.
                    //
                    msiLogFileLocation = msiLogFileFromTempFolder.FullName;
                }
                else
                {
                    //
                    // No MSI*.log file found, create own log file  
                    //
                    msiLogFileLocation = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Temp", CustomAction.mFolderNameLicensing + ".log");
                }

                // Only marks the fallback; the notice is written after SetLogFileName below, so it
                // lands in the file just chosen.
                bSetDefaultLogFile = true;
            }

            if (!string.IsNullOrEmpty(msiLogFileLocation))
            {
                var logFileInfo = new FileInfo(msiLogFileLocation);
                // Directory and file name are taken from the same path, so they always agree.
                LogFile.LogDirectory = logFileInfo.DirectoryName;
                LogFile.SetLogFileName(msiLogFileLocation);
            }
            else
            {
                LogFile.Out("msiLogFileName Null or Empty", LogFile.DebugLineType.Error);
            }

            if (bSetDefaultLogFile)
            {
                if (!string.IsNullOrEmpty(msiLogFileLocation))
                {
                    LogFile.Out("msiLogFileName was Empty, msiLogFileName = " + msiLogFileLocation, LogFile.DebugLineType.Error);
                }
                else
                {
                    LogFile.Out("msiLogFileName was Empty", LogFile.DebugLineType.Error);
                }
            }
        }

        /// <summary>
        /// Moves an existing data file aside by copying it under a name chosen by
        /// FileCopyWithRenameIfAlreadyExists and then deleting the original. InitExecuteSequence
        /// calls this just before writing properties, so the path is free when LoadCustomActionData
        /// writes. A missing file is only logged, and any exception is logged and swallowed.
        /// </summary>
        private static void RenameOldCustomActionDataFile(IntPtr hInstall, string theFile)
        {
            try
            {
                LogToMsiLogFile(hInstall, " - START - ");

                // Old file found
                if (File.Exists(theFile))
                {
                    var dir = new FileInfo(theFile).Directory;
                    if (dir != null)
                    {
                        // Resets attributes on every file in the folder first, so a read-only flag
                        // does not stop the copy or delete.
                        FileAndDirectoryHandler.SetFileAttributeToNormalInDirectory(dir.ToString());
                    }
                    else
                    {
                        LogFile.Out("ERROR: directory = null");
                    }

                    // Source and target are the same path, so the helper picks the new name; the
                    // returned path is checked instead of assumed.
                    string newFullTheFileName = FileAndDirectoryHandler.FileCopyWithRenameIfAlreadyExists(theFile, theFile);
                    if (File.Exists(newFullTheFileName))
                    {
                        LogFile.Out("Copied: " + theFile + " to " + newFullTheFileName);
                    }
                    else
                    {
                        LogFile.Out("ERROR: Could not Copy: " + theFile + " to " + newFullTheFileName);
                    }

                    // File.Delete does not throw for a missing file, so the check below is what
                    // reports whether the move finished.
                    File.Delete(theFile);


                    if (!File.Exists(theFile))
                    {
                        LogFile.Out("Moved: " + theFile + " to " + newFullTheFileName);
                    }
                    else
                    {
                        LogFile.Out("ERROR: Could not move: " + theFile + " to " + newFullTheFileName);
                    }
                }
                else
                {
                    // Old file not found    
                    LogToMsiLogFile(hInstall, "No need to renamne file: " + theFile);
                }

                LogToMsiLogFile(hInstall, " - DONE - ");
            }
            catch (Exception e)
            {
                LogFile.Out("ERROR: " + e.Message + Environment.NewLine + Environment.NewLine + e);
            }
        }

        /// <summary>
        /// True only when REMOVE is ALL, ignoring case; a REMOVE value that lists single features
        /// does not count as uninstalling.
        /// </summary>
        public static bool IsUninstalling(IntPtr hInstall, string productCode)
        {
            string Remove = CustomAction.MsiGetProperty(hInstall, "REMOVE", productCode);
            return Remove.Equals("ALL", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Always uses Program Files (x86) on a 64-bit OS, and Program Files on a 32-bit one, under
        /// Mimera\FNE Licensing.
        /// </summary>
        private static string SetInstallDirIfNotDefined(IntPtr hInstall)
        {
            LogToMsiLogFile(hInstall, " - START - ");

            LogToMsiLogFile(hInstall, "INSTALLDIR sets to...");

            string productInstallFolder;
            if (Environment.Is64BitOperatingSystem)
            {
                productInstallFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Mimera", mFolderNameLicensing);
            }
            else
            {
                productInstallFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Mimera", mFolderNameLicensing);
            }
            LogToMsiLogFile(hInstall, "Set Property INSTALLDIR to: " + productInstallFolder);
            // Only the session property is set here; InitExecuteSequence saves INSTALLDIR to the
            // data file right after this returns.
            MsiHelper.SetProperty(hInstall, "INSTALLDIR", productInstallFolder);

            LogToMsiLogFile(hInstall, " - DONE - ");
            return productInstallFolder;
        }

        /// <summary>
        /// Reads one property through MsiGetProperty, which also logs it, and writes it under the
        /// same name to this product's data file, from which later actions read it back.
        /// </summary>
        public static void LoadCustomActionData(IntPtr hInstall, string prop, string productCode)
        {
            string theVal = CustomAction.MsiGetProperty(hInstall, prop, productCode);
            MsiHelper.WritePropertyToFile(prop, theVal, CustomAction.GetMsiCustomActionDataFileName(productCode));
        }

        /// <summary>
        /// Builds a subfolder path without creating it. For installType "Upgrade" the name is
        /// "Installation Log &lt;yyyyMMdd HHmmss&gt; Upgrade", and for an empty type it ends in "
        /// Installation". On any exception the unchanged logFolder is returned.
        /// </summary>
        private static string CreateLogFolder(string installType, string logFolder)
        {
            string targetLogFolder = logFolder;
            try
            {
                if (string.IsNullOrEmpty(installType))
                {
                    installType = " Installation";
                }
                else
                {
                    installType = " " + installType;
                }

                // A fixed en-US format keeps the name independent of the machine culture, and the
                // year-first pattern sorts folders by time.
                var usCulture = new CultureInfo("en-US", false);
                var dtfi = usCulture.DateTimeFormat;
                string datetime = DateTime.Now.ToString("yyyyMMdd HHmmss", dtfi);
                targetLogFolder = Path.Combine(logFolder, "Installation Log " + datetime + installType);
            }
            catch (Exception e)
            {
                LogFile.Out("Exception " + e.Message + Environment.NewLine + e);
            }
            return targetLogFolder;
        }

        private static string GetCpLgfExeFullFileName(string productCode)
        {
            // Both SpawnCopyLogFileProcess and InstallHelperDll check File.Exists on this path
            // before relying on it.
            return CopyLogFileHelper.CreateCpLgfFileInFolder(CustomAction.GetTempFolderForInstallation(productCode), false);
        }

        private static string GetMsiCustomActionDataFileName(string productCode)
        {
            // All reads and writes of the data file resolve the path here, so they agree on it for
            // a given product code and assembly version.
            return Path.Combine(CustomAction.GetTempFolderForInstallation(productCode), "MsiCustomActionDataForGEInst.xml");
        }

        private static string GetTempFolderForInstallation(string productCode)
        {
            string productVersion;
            try
            {
                productVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch
            {
                // Fallback when the assembly version cannot be read, so the folder name still has
                // a version part.
                productVersion = "0.0.0.0";
            }

            if (string.IsNullOrEmpty(productCode))
            {
                LogFile.Out("ERROR: productCode Is Null Or Empty");
                // A fresh GUID replaces an empty code, so each such call names a different folder
                // and finds no earlier data file.
                productCode = Guid.NewGuid().ToString();
            }

            var installationTempFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Temp", productCode + " " + productVersion);

            if (!Directory.Exists(installationTempFolder))
            {
                Directory.CreateDirectory(installationTempFolder);
            }

            return installationTempFolder;
        }

        /// <summary>
        /// Checks the runtimes in order: .NET Framework 4.7.2 by release number, then ASP.NET Core
        /// 6, then Windows Desktop 6. It sets the matching properties as it goes and returns false
        /// at the first one missing. A DOTNETVERSION472FULL value of exactly "TRUE"
        /// (case-sensitive) skips every check, including both .NET 6 ones.
        /// </summary>
        private static bool CheckDotNetVersion(IntPtr hInstall, string productCode)
        {
            const string dotNetVersion472FullPropName = "DOTNETVERSION472FULL";

            var dotNetVer472FlagOverridedByInstaller = MsiGetProperty(hInstall, dotNetVersion472FullPropName, productCode);
            if (dotNetVer472FlagOverridedByInstaller.Equals("TRUE"))
            {
                LogToMsiLogFile(hInstall, "Flag overrided by installer: " + dotNetVersion472FullPropName + "=" + dotNetVer472FlagOverridedByInstaller);
                return true;
            }

            int releaseNumber = InstallationUtilities.GetDotNetReleaseNumber();

            if (releaseNumber < InstallationUtilities.DotNetReleaseNumberFor472)
            {
                LogToMsiLogFile(hInstall, "ERROR, Required .Net version not installed, found version: " + releaseNumber + ". Expected at least " + InstallationUtilities.DotNetReleaseNumberFor472);
                // This SetProperty call takes no file argument, so the flag goes to the session
                // only.
                MsiHelper.SetProperty(hInstall, dotNetVersion472FullPropName, "FALSE");
                return false;
            }
            else
            {
                LogToMsiLogFile(hInstall, "Found .Net version: " + releaseNumber);
                MsiHelper.SetProperty(hInstall, dotNetVersion472FullPropName, "TRUE");
            }

            //
            // Check DOTNET 6
            //
            var dotNet6AspVersion = MsiGetProperty(hInstall, "DOTNET6_ASP_CORE_VERSION", productCode);
            // Only the success of the parse matters; an empty or malformed version is replaced by
            // the fixed fallback before the installed check.
            if (!Version.TryParse(dotNet6AspVersion, out Version verResult))
            {
                LogFile.Out("ERROR: Could not parse DOTNET6_ASP_CORE_VERSION: " + dotNet6AspVersion);
                dotNet6AspVersion = "6.0.3"; // Last version as fallback
            }

            // Cleared before the check, so a failed check leaves the property empty instead of an
            // earlier value.
            MsiHelper.SetProperty(hInstall, "DOTNET6_ASP_CORE_INSTALLED", "");
            if (InstallationHandler.IsMicrosoftAspnetCoreInstalled(dotNet6AspVersion).Equals("TRUE"))
            {
                MsiHelper.SetProperty(hInstall, "DOTNET6_ASP_CORE_INSTALLED", "TRUE");
            }
            else
            {
                // Required version not found
                return false;
            }


            var dotNet6WinDesktopVersion = MsiGetProperty(hInstall, "DOTNET6_WIN_DESKTOP_VERSION", productCode);
            if (!Version.TryParse(dotNet6WinDesktopVersion, out verResult))
            {
                LogFile.Out("ERROR: Could not parse DOTNET6_WIN_DESKTOP_VERSION: " + dotNet6WinDesktopVersion);
                dotNet6WinDesktopVersion = "6.0.3"; // Last version as fallback
            }

            // Cleared first for the same reason as the ASP.NET Core property above.
            MsiHelper.SetProperty(hInstall, "DOTNET6_WIN_DESKTOP_INSTALLED", "");

            if (InstallationHandler.IsMicrosoftWindowsDesktopInstalled(dotNet6WinDesktopVersion).Equals("TRUE"))
            {
                MsiHelper.SetProperty(hInstall, "DOTNET6_WIN_DESKTOP_INSTALLED", "TRUE");
            }
            else
            {
                // Required version not found
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a ProcessHandler from the helper's process name and this product's temp folder,
        /// and stops the process if it reports running. SpawnCopyLogFileProcess calls this right
        /// before starting a new helper, so an earlier instance is not left running alongside it.
        /// </summary>
        private static void KillCopyProcess(IntPtr hInstall, string productCode)
        {
            var processName = CopyLogFileHelper.ProcessName();
            var tempFolder = GetTempFolderForInstallation(productCode);
            var process = new ProcessHandler(processName, "", tempFolder, null);
            if (process.IsRunning)
            {
                LogToMsiLogFile(hInstall, "Stop process: " + processName);
                process.StopProcess();
            }
        }


        /// <summary>
        /// Writes each message twice: plain to LogFile, and prefixed with a method name to the MSI
        /// session log along with this assembly's version. This method's own name is added to
        /// LogFile's ignore list before the lookup, so the prefix names a caller instead of this
        /// wrapper.
        /// </summary>
        public static void LogToMsiLogFile(IntPtr hInstall, string message)
        {
            LogFile.AddIgnoreMethodName(nameof(LogToMsiLogFile));
            var methodName = LogFile.GetTheMethodName(1);
            var msg = message;
            if (!string.IsNullOrEmpty(methodName))
            {
                msg = methodName + ": " + message;
            }

            string currentAssVersion;
            try
            {
                currentAssVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch
            {
                currentAssVersion = "undefined";
            }

            // The file log gets the message without the method prefix; only the session log gets
            // msg.
            LogFile.Out(message);
            MsiHelper.WriteLogFile(hInstall, msg, currentAssVersion);
        }

        private static void LogCurrentAssVersion()
        {
            InstallationHandler.LogCurrentAssVersion();
        }

        /// <summary>
        /// Starts the command hidden and without a window, then returns without waiting. Disposing
        /// the Process object at the end of the using scope does not end the started process. Start
        /// failures are logged, not thrown, so the install goes on.
        /// </summary>
        private static void RunProcessCommand(IntPtr hInstall, string command, string argument)
        {
            try
            {
                LogToMsiLogFile(hInstall, "Starting process: " + command + " " + argument);

                using var myProcess = new Process();
                myProcess.StartInfo.FileName = command;
                myProcess.StartInfo.Arguments = argument;
                myProcess.EnableRaisingEvents = true;
                myProcess.StartInfo.UseShellExecute = false;
                myProcess.StartInfo.RedirectStandardOutput = true;
                myProcess.StartInfo.RedirectStandardError = true;

                myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                myProcess.StartInfo.CreateNoWindow = true;


                myProcess.Start();
            }
            catch (Exception exep)
            {
                var errorMessage = Environment.NewLine + Environment.NewLine + exep.Message + Environment.NewLine + Environment.NewLine + exep;
                LogToMsiLogFile(hInstall, "ERROR: " + errorMessage);
            }
        }

        /// <summary>
        /// Puts "_ext" before the extension: "C:\Temp\MSI1a2b.log" becomes
        /// "C:\Temp\MSI1a2b_ext.log". Empty input, a path without a directory part, or an exception
        /// from invalid path characters all give "", which InitLogger treats as no log location.
        /// </summary>
        private static string CreateLogFileName(string logFile)
        {
            try
            {
                if (string.IsNullOrEmpty(logFile))
                {
                    return "";
                }

                string directory = Path.GetDirectoryName(logFile);
                if (string.IsNullOrEmpty(directory))
                {
                    return "";
                }

                string extension = Path.GetExtension(logFile);
                return Path.Combine(directory, Path.GetFileNameWithoutExtension(logFile)) + "_ext" + extension;
            }
            catch
            {
                // ignored
            }

            return "";
        }

        /// <summary>
        /// Every property read in this class goes through here. The data file path is passed so
        /// values can come from the file, each value is logged with an empty one shown as NULL, and
        /// an exception yields "".
        /// </summary>
        public static string MsiGetProperty(IntPtr hInstall, string propName, string productCode)
        {
            string retVal;
            bool bIsCustomActionDataFileLoaded = false;
            try
            {
                retVal = MsiHelper.MsiGetProperty(hInstall, propName, out bIsCustomActionDataFileLoaded, CustomAction.GetMsiCustomActionDataFileName(productCode));
            }
            catch (Exception e)
            {
                retVal = "";
                LogToMsiLogFile(hInstall, "ERROR: " + e.Message + Environment.NewLine + Environment.NewLine + e);
            }

            var text = "Get Msi Property";
            // The log label tells which source supplied the value: "Get the Property" when the
            // data file was loaded, "Get Msi Property" otherwise.
            if (bIsCustomActionDataFileLoaded)
            {
                text = "Get the Property";
            }

            if (!string.IsNullOrEmpty(retVal))
            {
                LogToMsiLogFile(hInstall, " " + text + ": [" + propName + "] = " + retVal);
            }
            else
            {
                LogToMsiLogFile(hInstall, " " + text + ": [" + propName + "] = " + CustomAction.NotInstalledValue);
            }

            return retVal;
        }

        /// <summary>
        /// Returns true only when the folder no longer exists afterwards. The lookup creates the
        /// folder when absent, so a missing folder is first created and then deleted. If the lookup
        /// itself throws, the message names the folder as "undefined".
        /// </summary>
        private static bool DeleteTempInstallationFolder(out string message, string productCode)
        {
            string folder = "undefined";
            try
            {
                folder = GetTempFolderForInstallation(productCode);
                if (Directory.Exists(folder))
                {
                    FileAndDirectoryHandler.DeleteDirectory(folder);
                }

                if (!Directory.Exists(folder))
                {
                    message = "Deleted Custom Action Data in TEMP folder: " + folder;
                    return true;
                }
            }
            catch
            {
                // ignored
            }

            message = "ERROR: Failed to delete temp folder: " + folder;
            return false;
        }

        /// <summary>
        /// True only when CA_DATA_LOADED is TRUE, ignoring case; InitExecuteSequence sets that
        /// property. The trace is built in message, not logged, because SystemSearchExtended calls
        /// this before InitLogger and writes the message afterwards.
        /// </summary>
        private static bool IsCustomActionDataFileAlreadyLoaded(IntPtr hInstall, out string message, string productCode)
        {
            message = "";
            try
            {
                //
                // Check if file is loaded for the Execute Sequence
                // The embedded Custom Action will be loaded for the Execute Sequence and immediate, the immediate file should not be used for the Execute Sequence
                //
                string caDataLoaded = MsiGetProperty(hInstall, "CA_DATA_LOADED", productCode);
                message = message + "Property: CA_DATA_LOADED='" + caDataLoaded + "'";
                if (!string.IsNullOrEmpty(caDataLoaded) && caDataLoaded.Equals("TRUE", StringComparison.CurrentCultureIgnoreCase))
                {
                    message = message + ". Keep the Custom Action Data file since it is already loaded for the Execute Sequence. Return -> true";
                    return true;
                }
                message = message + ". Return -> false";
            }
            catch (Exception e)
            {
                message = message + ". Exception: " + e;
            }

            return false;
        }

        /// <summary>
        /// True when this product code is not the installed one, but the upgrade code maps to an
        /// installed product whose version is not newer than this package's ProductVersion. In that
        /// case installDir gets its install location. Example: installed 2.1 with new 2.3 gives
        /// true, equal versions also give true, and installed 2.4 gives false. A ProductVersion
        /// that Version cannot parse throws into the catch and gives false.
        /// </summary>
        private static bool IsMajorUpgrade(IntPtr hInstall, out string installDir, out Version installedVersion, string productCode, string upgradeCode)
        {
            installDir = string.Empty;
            installedVersion = new Version(0, 0);
            try
            {
                string installed = MsiGetProperty(hInstall, "Installed", productCode);
                // An Installed property means this very product code is present, which is a
                // maintenance run and not an upgrade.
                if (string.IsNullOrEmpty(installed) || installed.Equals(NotInstalledValue))
                {
                    var installedProductCode = InstallationUtilities.GetProductCodeFromUpgradeCode(upgradeCode);
                    // Matching codes mean the product found is this package itself; an empty
                    // productCode also ends the check with false.
                    if (!string.IsNullOrEmpty(productCode) && !productCode.Equals(installedProductCode, StringComparison.InvariantCultureIgnoreCase))
                    {
                        installedVersion = InstallationUtilities.GetInstalledVersion(installedProductCode);
                        var newProductVersion = new Version(MsiGetProperty(hInstall, "ProductVersion", productCode));
                        if (installedVersion != null && installedVersion <= newProductVersion)
                        {
                            installDir = InstallationUtilities.GetInstalledInstallLocation(installedProductCode);
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogFile.Out("ERROR: " + e.Message + Environment.NewLine + Environment.NewLine + e);
            }
            return false;
        }


        //
        // Immediate Execution
        //   
        public static int InitExecuteSequence(IntPtr hInstall, string productCode, string LogFolderName)
        {
            // Is the Msi session immediate or execute sequence
            // -> delete any values from CA file
            bool bCustomActionLoaded = true;
            bool bDeleteCustomActionFile = false;
            try
            {
                // Done before InitLogger, whose property read is given the data file path, so that
                // read cannot pick up values from an earlier run.
                bDeleteCustomActionFile = MsiHelper.DeleteMsiPropertyFile(CustomAction.GetMsiCustomActionDataFileName(productCode));
            }
            catch
            {
                // Only an exception counts as failure; a false return still lets CA_DATA_LOADED be
                // set below.
                bCustomActionLoaded = false;
            }

            InitLogger(hInstall, productCode);
            LogToMsiLogFile(hInstall, " - START - ");

            if (bCustomActionLoaded)
            {
                LogToMsiLogFile(hInstall, "Delete any old Custom Action Data file: " + bDeleteCustomActionFile);

                // Indicate that the file is loaded for the Execute Sequence
                MsiHelper.MsiSetProperty(hInstall, "CA_DATA_LOADED", "TRUE");
            }
            else
            {
                LogToMsiLogFile(hInstall, "ERROR Delete any old Custom Action Data file FAILED");
            }

            LogCurrentAssVersion();

            if (string.IsNullOrEmpty(productCode))
            {
                LogToMsiLogFile(hInstall, "ERROR: productCode is not defined");
            }
            else
            {
                LogToMsiLogFile(hInstall, "ProductCode: " + productCode);
            }

            string theInstallDir = MsiGetProperty(hInstall, "INSTALLDIR", productCode);
            if (string.IsNullOrEmpty(theInstallDir))
            {
                // INSTALLDIR is filled in before the property list below is saved, so the data
                // file always gets a directory.
                theInstallDir = SetInstallDirIfNotDefined(hInstall);
            }

            string theCustomActionFile = GetMsiCustomActionDataFileName(productCode);
            // Runs after the delete and before any writes, so the writes below start with no file
            // at this path.
            RenameOldCustomActionDataFile(hInstall, theCustomActionFile);

            // Save data for the Execute Sequence
            LogToMsiLogFile(hInstall, "Load the Custom Action Data file for the Execute Sequence");
            // These are the values that SpawnCopyLogFileProcess (PID, log location, modes,
            // version, name) and VerifyInstallationIntegrityCheck (INSTALLDIR, name, UILevel,
            // SUPPORTDIR) read back later.
            LoadCustomActionData(hInstall, "INSTALLDIR", productCode);
            LoadCustomActionData(hInstall, "ProductName", productCode);
            LoadCustomActionData(hInstall, "UILevel", productCode);
            LoadCustomActionData(hInstall, "SUPPORTDIR", productCode);
            LoadCustomActionData(hInstall, "MsiLogFileLocation", productCode);
            LoadCustomActionData(hInstall, "PID", productCode);
            LoadCustomActionData(hInstall, "Installed", productCode);
            LoadCustomActionData(hInstall, "INSTALLMODE", productCode);
            LoadCustomActionData(hInstall, CustomAction.mPortSocketsPropertyName, productCode);
            LoadCustomActionData(hInstall, "REMOVE", productCode);
            LoadCustomActionData(hInstall, "ProductVersion", productCode);
            LoadCustomActionData(hInstall, "ProductName", productCode);

            LogToMsiLogFile(hInstall, " - DONE - ");

            return 0;
        }

        //
        // Execute Sequence
        //   
        public static CheckFilesResult VerifyInstallationIntegrityCheck(IntPtr hInstall, string productCode, string installedIntegrityCheckFile, List<string> foldersToCompareTo, string theIntegrityCheckFileName)
        {
            InitLogger(hInstall, productCode);

            LogToMsiLogFile(hInstall, " - START - ");
            string installDir = MsiGetProperty(hInstall, "INSTALLDIR", productCode);
            string theProductName = MsiGetProperty(hInstall, "ProductName", productCode);
            string theUiLevel = MsiGetProperty(hInstall, "UILevel", productCode);

            string integrityCheckFile = Path.Combine(MsiGetProperty(hInstall, "SUPPORTDIR", productCode), theIntegrityCheckFileName);
            var integrityCheckFilesPath = new FileInfo(integrityCheckFile);
            if (!File.Exists(integrityCheckFilesPath.FullName))
            {
                LogToMsiLogFile(hInstall, "ERROR: file not found: " + integrityCheckFilesPath.FullName);

                if (!theUiLevel.Equals("2"))
                {
                    Mimera.Common.Installation.Forms.InstallationUtilities.ShowMessage("ERROR: file not found: " + integrityCheckFilesPath.FullName, theProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                }
                else
                {
                    LogToMsiLogFile(hInstall, "Silent, no dialog shown");
                }

                LogToMsiLogFile(hInstall, " - DONE - ");
                return null;
            }


            // Update RootPath folder
            string installedIntegrityCheckFileRootPath = CheckInstallFilesHandler.ListToDelimitString(foldersToCompareTo);
            try
            {
                // Synch version
                CheckInstallFilesHandler.UpdateRootPath(installedIntegrityCheckFile, installedIntegrityCheckFileRootPath);
                LogFile.Out("Update RootPath: " + installedIntegrityCheckFileRootPath);
            }
            catch (Exception e)
            {
                LogFile.Out("ERROR: Could not update RootPath. " + e.Message + Environment.NewLine + Environment.NewLine + e);
            }

            // Compare Integrity Check file to the installed Integrity Check file
            var fileHandler = new CheckInstallFilesHandlerSynch();
            var errorMessage = "The file integrity checker has detected" +
                               " that one or more of the installed files are different than the" +
                               " corresponding files supplied with the installation program. Check the report that has been generated in the installation folder." + Environment.NewLine + Environment.NewLine + "Please, try to reinstall the software and if the problem persists.";
            CheckFilesResult compareResult;
            try
            {
                compareResult = fileHandler.CheckIntegrityFileToInstalledFiles(foldersToCompareTo, integrityCheckFile, true, false, false, true);
            }
            catch (Exception e)
            {
                LogFile.Out("ERROR: The file integrity check has detected that one or more of the installed. " + e.Message + Environment.NewLine + Environment.NewLine + e);
                if (!theUiLevel.Equals("2"))
                {
                    Mimera.Common.Installation.Forms.InstallationUtilities.ShowMessage(errorMessage, theProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                }
                else
                {
                    LogToMsiLogFile(hInstall, "Silent, no dialog shown");
                }

                LogToMsiLogFile(hInstall, " - DONE - ");
                return null;
            }

            LogToMsiLogFile(hInstall, "A definition file is successfully generated, found " + compareResult.IdenticalFiles.Count.ToString() + " files.");
            // This check only logs; the result is returned the same way whether or not differences
            // were found.
            if (compareResult.MissingFiles.Count == 0 && compareResult.DifferFiles.Count == 0 && compareResult.AddedFiles.Count == 0)
            {
                LogToMsiLogFile(hInstall, "Folders contains equal files, return true");
            }

            return compareResult;
        }

        /// <summary>
        /// Stores this process's id as PID, both in the session and in the data file, for
        /// SpawnCopyLogFileProcess to pass on to the helper. It returns whatever SetProperty
        /// returns.
        /// </summary>
        public static int SetMsiexecProcessId(IntPtr hInstall, string productCode)
        {
            InitLogger(hInstall, productCode);
            LogToMsiLogFile(hInstall, " - START - ");

            // Get the process Id for the installing process (msiexec), value is inherited to this ii (Immediate Execution) custom action

            string pidId = Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(pidId))
            {
                LogToMsiLogFile(hInstall, "ERROR: pidId is not defined");
                return 0;
            }

            LogToMsiLogFile(hInstall, "Set Property PID (msiexec process) to: " + pidId);
            var ret = MsiHelper.SetProperty(hInstall, "PID", pidId, GetMsiCustomActionDataFileName(productCode));

            LogToMsiLogFile(hInstall, " - DONE - id: " + ret);
            return ret;
        }

        /// <summary>
        /// Starts the copy helper with the MSI log path, a new timestamped target folder, a report
        /// name, the data file path and the PID. It returns 0 in every case. A missing PID, log
        /// location, log file or helper executable is logged and stops it before anything is
        /// started.
        /// </summary>
        public static int SpawnCopyLogFileProcess(IntPtr hInstall, string productCode, string upgradeCode, string logFolderName)
        {
            InitLogger(hInstall, productCode);

            LogToMsiLogFile(hInstall, " - START - ");

            string pidId = MsiGetProperty(hInstall, "PID", productCode);
            string msiLogFileName = MsiGetProperty(hInstall, "MsiLogFileLocation", productCode);
            string installMode = MsiGetProperty(hInstall, "INSTALLMODE", productCode);
            string installed = MsiGetProperty(hInstall, "Installed", productCode);
            string theProductVersion = MsiGetProperty(hInstall, "ProductVersion", productCode);
            string theProductName = MsiGetProperty(hInstall, "ProductName", productCode);
            string cpLgfExeFullFileName = GetCpLgfExeFullFileName(productCode);

            LogToMsiLogFile(hInstall, "Get: INSTALLMODE: " + installMode);
            LogToMsiLogFile(hInstall, "Get: mInstalled: " + installed);
            LogToMsiLogFile(hInstall, "Get: ProductVersion: " + theProductVersion);
            string reportFileName;

            // Resolved before the checks below, because both the report name and the log folder
            // name use the label.
            string installType = GetInstallTypeFromInstallationMode(hInstall, installMode, productCode, upgradeCode);
            // For example, mode "ModifyMode" with ProductName "X" gives "Modify Installation X",
            // and an empty or plain installation mode gives "Installation X".
            if (!string.IsNullOrEmpty(installType) && !installType.Equals("Installation"))
            {
                reportFileName = installType + " Installation " + theProductName;
            }
            else
            {
                reportFileName = "Installation " + theProductName;
            }

            if (string.IsNullOrEmpty(pidId))
            {
                LogToMsiLogFile(hInstall, "ERROR: PID is not defined");
                return 0;
            }

            if (string.IsNullOrEmpty(msiLogFileName))
            {
                LogToMsiLogFile(hInstall, "ERROR: MsiLogFileLocation is not defined");
                return 0;
            }

            if (!File.Exists(msiLogFileName))
            {
                LogToMsiLogFile(hInstall, "ERROR: Could not find file: " + msiLogFileName);
                return 0;
            }

            if (!File.Exists(cpLgfExeFullFileName))
            {
                LogToMsiLogFile(hInstall, "ERROR: Could not find file: " + cpLgfExeFullFileName);
                return 0;
            }

            string logFolder = InstallationHandler.GetLogsFolder(logFolderName);
            LogToMsiLogFile(hInstall, "Get msiLogFileName: " + msiLogFileName);
            LogToMsiLogFile(hInstall, "Get reportFileName: " + reportFileName);
            LogToMsiLogFile(hInstall, "Get pid: " + pidId);
            LogToMsiLogFile(hInstall, "Get logFolder: " + logFolder);

            // The target becomes a new subfolder of the logs folder, such as "Installation Log
            // <yyyyMMdd HHmmss> Modify"; the helper is given this path, not the logs folder
            // itself.
            logFolder = CreateLogFolder(installType, logFolder);

            // Produces arguments like -LOGFILENAME "C:\Temp\MSI1a2b.log" -TARGETDIR "<folder>" and
            // so on, with each value quoted so spaces in paths and names are kept.
            string commandArguments = "-LOGFILENAME " + doubleQuote + msiLogFileName + "\" -TARGETDIR " + doubleQuote + logFolder + "\" -REPORT_FILE_NAME " + doubleQuote + reportFileName + "\" -MSI_CA_DATA_FILE_NAME " + doubleQuote + CustomAction.GetMsiCustomActionDataFileName(productCode) + "\" -MSI_PROCESS_PID " + doubleQuote + pidId + "\"";

            KillCopyProcess(hInstall, productCode);
            RunProcessCommand(hInstall, cpLgfExeFullFileName, commandArguments);

            LogToMsiLogFile(hInstall, " - DONE - ");
            return 0;
        }

        /// <summary>
        /// Stops a running helper, then resolves the helper path through CreateCpLgfFileInFolder
        /// and only logs whether the file exists; it returns 0 either way, so a missing helper does
        /// not fail the install.
        /// </summary>
        public static int InstallHelperDll(IntPtr hInstall, string productCode)
        {
            InitLogger(hInstall, productCode);

            LogToMsiLogFile(hInstall, " - START - ");

            KillCopyProcess(hInstall, productCode);

            string cpLgfExeFullFileName = GetCpLgfExeFullFileName(productCode);
            if (File.Exists(cpLgfExeFullFileName))
            {
                LogToMsiLogFile(hInstall, "Installed helper program: " + cpLgfExeFullFileName);
            }
            else
            {
                LogToMsiLogFile(hInstall, "Failed to install helper program: " + cpLgfExeFullFileName);
            }

            LogToMsiLogFile(hInstall, " - DONE - ");
            return 0;
        }


        //
        // Immediate Execution
        //   
        public static int SystemSearchExtended(IntPtr hInstall, string productCode)
        {
            LogFile.DoLogDebug = false;

            bool customActionFileAlreadyLoaded = IsCustomActionDataFileAlreadyLoaded(hInstall, out var messageCustomAction, productCode);

            // Run on validate (update settings in GUI) or configure (changed settings passed in directly) and don't update, use the file.
            string messageTemp = "";
            if (!customActionFileAlreadyLoaded)
            {
                // Removes the data file and helper left by an earlier session; when CA_DATA_LOADED
                // is TRUE the file written in this session is kept instead.
                DeleteTempInstallationFolder(out messageTemp, productCode);
            }
            
            LogFile.DoLogDebug = true;
            InitLogger(hInstall, productCode);
            LogToMsiLogFile(hInstall, " - START - ");
            LogToMsiLogFile(hInstall, messageCustomAction);

            if (!customActionFileAlreadyLoaded)
            {
                LogToMsiLogFile(hInstall, messageTemp);
            }
            else
            {
                LogToMsiLogFile(hInstall, "RunFromCommandPrompt: Keep current Custom Action Data file.");
            }

            // Check .Net version installed
            if (!CheckDotNetVersion(hInstall, productCode))
            {
                // Abort installation
                string installMode = MsiGetProperty(hInstall, "INSTALLMODE", productCode);
                // The comparison ignores case, as the mode table's does. Any other mode on a failed
                // runtime check is set to the abort mode, both as a property and in the data file.
                if (!installMode.Equals(InstallationRemoveMode, StringComparison.InvariantCultureIgnoreCase))
                {
                    MsiHelper.SetProperty(hInstall, "INSTALLMODE", InstallationModeAbort, GetMsiCustomActionDataFileName(productCode));
                }
            }

            LogToMsiLogFile(hInstall, " - DONE - ");
            return 0;
        }

        /// <summary>
        /// Maps INSTALLMODE to the label used in the report and log folder names. Branches are
        /// tried in order, and the upgrade branch also calls IsMajorUpgrade, so a major upgrade
        /// turns a RepairMode, Remove, AbortMode or unknown mode into "Upgrade". An empty mode
        /// stays "Installation".
        /// </summary>
        public static string GetInstallTypeFromInstallationMode(IntPtr hInstall, string theInstallMode, string productCode, string upgradeCode)
        {
            string installType = "Installation";
            if (!string.IsNullOrEmpty(theInstallMode))
            {
                if (theInstallMode.Equals(InstallationModeInstallation, StringComparison.InvariantCultureIgnoreCase))
                {
                    installType = "Installation";
                }
                else if (theInstallMode.Equals(InstallationModifyMode, StringComparison.InvariantCultureIgnoreCase))
                {
                    installType = "Modify";
                }
                else if (theInstallMode.Equals(InstallationUpgradeMode, StringComparison.InvariantCultureIgnoreCase) || IsMajorUpgrade(hInstall, out _, out _, productCode, upgradeCode))
                {
                    installType = "Upgrade";
                }
                else if (theInstallMode.Equals(InstallationRepairMode, StringComparison.InvariantCultureIgnoreCase))
                {
                    installType = "Repair";
                }
                else if (theInstallMode.Equals(InstallationRemoveMode, StringComparison.InvariantCultureIgnoreCase) || IsUninstalling(hInstall, productCode))
                {
                    installType = InstallationRemoveMode;
                }
                else if (theInstallMode.Equals(InstallationModeAbort, StringComparison.InvariantCultureIgnoreCase))
                {
                    installType = "Abort";
                }
                else
                {
                    // An unknown mode keeps the default "Installation" label after logging this
                    // warning.
                    LogToMsiLogFile(hInstall, "WARNING: InstallMode is not valid: [" + theInstallMode + "]" + Environment.NewLine);
                }
            }

            // Always check uninstall
            if (IsUninstalling(hInstall, productCode))
            {
                installType = InstallationRemoveMode;
            }

            return installType;
        }
    }
}
