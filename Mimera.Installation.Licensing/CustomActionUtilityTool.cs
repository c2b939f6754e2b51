/*
 * Supplies the installer's custom action entry points for the license utility tool: each takes the
 * MSI handle and mostly forwards to shared CustomAction helpers with this product's codes and log
 * folder name. InitExecuteSequence does the setup: it removes the prerequisite-check registry key
 * unless that key holds a non-empty Permanent value. When not uninstalling, it also creates the
 * installation report and stores the report's file name in the INSTALLATION_REPORT_FILENAME
 * property. The integrity check reopens that same report through the property and appends its
 * results via the shared report handler. The report is then shown to the user by
 * ShowInstallationReport.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
    using Mimera.Common.Installation;
using Mimera.Common.Installation.Forms;
namespace Mimera.Installation.Licensing
{
    /// <summary>
    /// Apart from the report handler, instances hold only constant codes and names, and each method
    /// that writes to the report reinitializes it from the MSI property rather than relying on an
    /// earlier call.
    /// </summary>
    class CustomActionUtilityTool : ICustomAction
    {
        #region Constructor
        /// <summary>
        /// Nothing to set up here; the report handler comes from its field initializer.
        /// </summary>
        public CustomActionUtilityTool()
        {

        }
        #endregion

        #region PublicVariables
        public static readonly string mProductNameFNELicenseUtilityTool = "Mimera FNE License Utility Tool";
        /// <summary>
        /// Subkey under HKEY_LOCAL_MACHINE that IsPermanent reads and
        /// ClearPrerequisiteCheckSettingsInRegistry deletes, in both the 64-bit and 32-bit registry
        /// views.
        /// </summary>
        public const string LaunchUtilityToolRegistrySubKeyName = @"SOFTWARE\Mimera\PrerequisiteCheck";
        /// <summary>
        /// Passed to InstallationHandler.GetLogsFolder and the shared helpers, so the report, the
        /// logs and the log-copy process all use the same folder.
        /// </summary>
        public static readonly string mLogFolderName = "License Utility";

        #endregion

        #region privateVariables

        /// <summary>
        /// Identifies this product in every property read and helper call below.
        /// </summary>
        readonly string mFNELicenseUtilityToolProductCode = @"{7DE3DD20-51D4-45DB-BC63-679F0137F863}";
        /// <summary>
        /// Used only by the helpers that must tell installs from upgrades: install type detection
        /// and the log-copy process.
        /// </summary>
        readonly string mFNELicenseUtilityToolUpgradeCode = @"{2A9AEC96-69C9-4AD7-8059-B36225D7D1B3}";
        /// <summary>
        /// Shared by the report-writing methods of this instance; each reinitializes it with the
        /// stored report file name before writing.
        /// </summary>
        InstallationReportHandler mInstallationReportHandler = new InstallationReportHandler();

        #endregion

        #region ICustomAction
        /// <summary>
        /// Copy installation logs to the install dir
        /// </summary>
        /// <param name="hInstall"></param>
        /// <returns></returns>
        public int CopyInstallationLogFilesToTheInstallDir(IntPtr hInstall)
        {
            // Any failure is written to the log file and swallowed, so the action returns 0 even
            // when the copy fails.
            try
            {
                CustomAction.LogToMsiLogFile(hInstall, " - START - ");
                // The log file location and install mode are read next so the copy knows where the
                // MSI log is and how the install was run.
                string installDir = CustomAction.MsiGetProperty(hInstall, "INSTALLDIR", mFNELicenseUtilityToolProductCode);
                string msiLogFileLocation = CustomAction.MsiGetProperty(hInstall, "MsiLogFileLocation", mFNELicenseUtilityToolProductCode);
                string installationMode = CustomAction.MsiGetProperty(hInstall, "INSTALLMODE", mFNELicenseUtilityToolProductCode);
                InstallationHandler.CopyInstallationLogFilesToTheInstallDir(installDir, false, msiLogFileLocation, installationMode);
                CustomAction.LogToMsiLogFile(hInstall, " - DONE - ");
            }
            catch (Exception ex)
            {
                LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + Environment.NewLine + ex);
            }
            return 0;
        }
        /// <summary>
        /// Call the InitExecuteSequence in common dll, clear the prerequisite check settings and initialize the installation report
        /// </summary>
        /// <param name="hInstall"></param>
        /// <returns></returns>
        public int InitExecuteSequence(IntPtr hInstall)
        {
            // Shared initialization for this product and log folder runs before anything else in
            // this action.
            CustomAction.InitExecuteSequence(hInstall, mFNELicenseUtilityToolProductCode, mLogFolderName);
            // Runs outside the uninstall check, so the registry cleanup happens on install and
            // uninstall alike.
            ClearPrerequisiteCheckSettingsInRegistry();
            // The report is only created and headed when installing; an uninstall skips straight
            // to loading the custom action data.
            if (!CustomAction.IsUninstalling(hInstall, mFNELicenseUtilityToolProductCode))
            {
                string productName = CustomAction.MsiGetProperty(hInstall, "ProductName", mFNELicenseUtilityToolProductCode);
                string reportFileName = CustomAction.MsiGetProperty(hInstall, "INSTALLATION_REPORT_FILENAME", mFNELicenseUtilityToolProductCode);
                // InitializeReport returns the file name it settled on, which can differ from the
                // property value passed in; writing it back below lets later actions reopen the
                // same file.
                reportFileName = mInstallationReportHandler.InitializeReport(InstallationHandler.GetLogsFolder(mLogFolderName), " " + productName, reportFileName);
                mInstallationReportHandler.Out("INSTALLATION REPORT" + Environment.NewLine + "===================");
                MsiHelper.MsiSetProperty(hInstall, "INSTALLATION_REPORT_FILENAME", reportFileName);
                string installDir = CustomAction.MsiGetProperty(hInstall, "INSTALLDIR", mFNELicenseUtilityToolProductCode);
                string productVersion = CustomAction.MsiGetProperty(hInstall, "ProductVersion", mFNELicenseUtilityToolProductCode);
                // The install type comes from INSTALLMODE together with both the product and
                // upgrade codes.
                string installType = CustomAction.GetInstallTypeFromInstallationMode(hInstall, CustomAction.MsiGetProperty(hInstall, "INSTALLMODE", mFNELicenseUtilityToolProductCode), mFNELicenseUtilityToolProductCode, mFNELicenseUtilityToolUpgradeCode);
                mInstallationReportHandler.CreateReportHeader(installDir, productName, productVersion, installType);
            }
            // Runs whether or not the product is uninstalling, so the report file name property is
            // handed on in both cases.
            CustomAction.LoadCustomActionData(hInstall, "INSTALLATION_REPORT_FILENAME", mFNELicenseUtilityToolProductCode);
            return 0;
        }

        /// <summary>
        /// Install helper dll
        /// </summary>
        /// <param name="hInstall"></param>
        /// <returns>0 on success, else false</returns>
        public int InstallHelperDll(IntPtr hInstall)
        {
            // Returns the helper's result unchanged, unlike the actions that return a fixed 0.
            return CustomAction.InstallHelperDll(hInstall, mFNELicenseUtilityToolProductCode);
        }

        public int SetMsiexecProcessId(IntPtr hInstall)
        {
            // Pass-through; the result of the shared helper is returned as is.
            return CustomAction.SetMsiexecProcessId(hInstall, mFNELicenseUtilityToolProductCode);
        }
        /// <summary>
        /// Show the installation report
        /// </summary>
        /// <param name="hInstall"></param>
        /// <returns></returns>
        public int ShowInstallationReport(IntPtr hInstall)
        {
            CustomAction.LogToMsiLogFile(hInstall, " - START - ");
            // A failure to show the report is logged to the MSI log and swallowed; the action
            // still returns 0.
            try
            {
                mInstallationReportHandler.ShowInstallationReport(InstallationHandler.GetLogsFolder(mLogFolderName));
            }
            catch
            {
                CustomAction.LogToMsiLogFile(hInstall, "ERROR: Failed the read common dll: ");
            }
            CustomAction.LogToMsiLogFile(hInstall, " - DONE - ");
            return 0;
        }
        /// <summary>
        /// Launch Log copying to the Install Dir
        /// </summary>
        /// <param name="hInstall"></param>
        /// <returns></returns>
        public int SpawnCopyLogFileProcess(IntPtr hInstall)
        {
            // Needs both codes and the log folder name, the same folder the report and logs were
            // written to.
            return CustomAction.SpawnCopyLogFileProcess(hInstall, mFNELicenseUtilityToolProductCode, mFNELicenseUtilityToolUpgradeCode, mLogFolderName);
        }

        /// <summary>
        /// Search the Registry to check if previous product is installed and fetch the install path
        /// </summary>
        /// <param name="hInstall"></param>
        /// <returns></returns>
        public int SystemSearchExtended(IntPtr hInstall)
        {
            // Pass-through that returns the shared helper's result.
            return CustomAction.SystemSearchExtended(hInstall, mFNELicenseUtilityToolProductCode);
        }

        #region VerifyInstallationIntegrityCheck
        /// <summary>
        /// Verify the integrity after installation
        /// </summary>
        /// <param name="hInstall"></param>
        /// <returns></returns>
        public int VerifyInstallationIntegrityCheck(IntPtr hInstall)
        {
            // Only this subfolder of INSTALLDIR goes into the file report.
            string[] PathsToSearch = { @"License Utility\Bin" };
            string productName = CustomAction.MsiGetProperty(hInstall, "ProductName", mFNELicenseUtilityToolProductCode);
            string installDir = CustomAction.MsiGetProperty(hInstall, "INSTALLDIR", mFNELicenseUtilityToolProductCode);
            string reportFileName = CustomAction.MsiGetProperty(hInstall, "INSTALLATION_REPORT_FILENAME", mFNELicenseUtilityToolProductCode);
            // Reopens the report under the name stored by InitExecuteSequence; the returned name
            // is not needed here because the property already holds it.
            mInstallationReportHandler.InitializeReport(InstallationHandler.GetLogsFolder(mLogFolderName), " " + productName, reportFileName);
            mInstallationReportHandler.CreateFileReport(installDir, PathsToSearch, false, true, true, null);
            // The package is expected in the License Utility folder directly under INSTALLDIR, as
            // built below.
            string IntegrityCheckPackage = "Install_fneLicenseUtility.chf";
            List<string> foldersToCompareTo = new List<string>();
            // The Bin folder is the folder the integrity check compares, and its files are also
            // listed in the file report above.
            foldersToCompareTo.Add(Path.Combine(installDir, @"License Utility\Bin"));
            // FileInfo.FullName turns the combined path into a full path before it is handed to
            // the check.
            string integrityCheckPackagePath = new FileInfo(Path.Combine(installDir, @"License Utility", IntegrityCheckPackage)).FullName;
            // The result lists the differing, missing and identical files found when the package
            // is compared with the Bin folder.
            Common.Installation.IntegrityCheck.CheckFilesResult checkFilesResult = CustomAction.VerifyInstallationIntegrityCheck(hInstall, mFNELicenseUtilityToolProductCode, integrityCheckPackagePath, foldersToCompareTo, IntegrityCheckPackage);
            ReportIntegrityCheckResult(hInstall, mFNELicenseUtilityToolProductCode, checkFilesResult, mLogFolderName);
            return 0;
        }
        #endregion
        #region PrivateFunctions
        /// <summary>
        /// Report the result of the optional integrity check
        /// </summary>
        /// <param name="hInstall"></param>
        /// <param name="productCode"></param>
        /// <param name="checkFilesResult"></param>
        void ReportIntegrityCheckResult(IntPtr hInstall, string productCode, Common.Installation.IntegrityCheck.CheckFilesResult checkFilesResult, string LogFolderName)
        {
            // UILevel 2 is the MSI no-UI level, used below to decide whether a dialog may be
            // shown.
            string uiLevel = CustomAction.MsiGetProperty(hInstall, "UILevel", productCode);
            string productName = CustomAction.MsiGetProperty(hInstall, "ProductName", productCode);
            string messageDiffer = "The file integrity checker has detected that one or more of the " +
                                               "installed files are different than the corresponding files " +
                                               "supplied with the installation program. Check the report that has " +
                                               "been generated in the installation folder." + Environment.NewLine + Environment.NewLine +
                                                "Please, try to reinstall the software and if the problem persists.";
            // For example, 1 differing, 0 missing and 12 identical files produce three count lines
            // with those numbers.
            string messageStatus = "This is the result of the integrity check: " + Environment.NewLine +
                                                                " Number of files that differ: " + checkFilesResult.DifferFiles.Count + Environment.NewLine +
                                                                " Number of missing files: " + checkFilesResult.MissingFiles.Count + Environment.NewLine +
                                                                " Number of identical files: " + checkFilesResult.IdenticalFiles.Count + Environment.NewLine;
            string reportfileName = CustomAction.MsiGetProperty(hInstall, "INSTALLATION_REPORT_FILENAME", productCode);
            // Reopens the same report file so the integrity results are appended to what earlier
            // actions wrote.
            mInstallationReportHandler.InitializeReport(InstallationHandler.GetLogsFolder(mLogFolderName), " " + productName, reportfileName);
            // The counts go to the report in every case, even when all files are identical.
            mInstallationReportHandler.Out(Environment.NewLine + Environment.NewLine + "Integrity check report:" + Environment.NewLine + messageStatus + Environment.NewLine);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The table and dialog appear only if at least one file differs or is missing;
            // identical files are never listed.
            if (checkFilesResult.DifferFiles.Count > 0 || checkFilesResult.MissingFiles.Count > 0)
            {
                // Columns are padded to 60 and 14 characters; PadRight leaves longer strings
                // unchanged, so a name over 60 characters pushes the later columns right.
                sb.AppendLine("Name".PadRight(60, ' ') + "Type".PadRight(14, ' ') + "Path".PadRight(17, ' '));
                foreach (FileInfoEx item in checkFilesResult.DifferFiles)
                {
                    sb.AppendLine(item.Name.PadRight(60, ' ') + "Differ".PadRight(14, ' ') + item.DirectoryName.PadRight(20, ' '));
                }
                foreach (FileInfoEx item in checkFilesResult.MissingFiles)
                {
                    sb.AppendLine(item.Name.PadRight(60, ' ') + "Missing".PadRight(14, ' ') + item.DirectoryName.PadRight(20, ' '));
                }
                mInstallationReportHandler.Out(sb.ToString());
                // In a silent install no dialog is shown, and the MSI log records that instead.
                if (!uiLevel.Equals("2"))
                {
                    InstallationUtilities.ShowMessage(messageDiffer, productName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                }
                else
                {
                    CustomAction.LogToMsiLogFile(hInstall, "Silent, no dialog shown");
                }                
            }
            // The status counts reach the MSI log whether or not any problem was found.
            CustomAction.LogToMsiLogFile(hInstall, messageStatus);
            CustomAction.LogToMsiLogFile(hInstall, " - DONE - ");
        }
        #endregion VerifyInstallationIntegrityCheck
        #endregion

        /// <summary>
        /// Deletes the prerequisite-check key in both registry views unless IsPermanent finds it
        /// marked permanent; any exception is logged and swallowed so InitExecuteSequence
        /// continues.
        /// </summary>
        void ClearPrerequisiteCheckSettingsInRegistry()
        {
            try
            {
                if (!IsPermanent())
                {
                    bool deleteRegistryKeyReturnValue = RegistryWorker.DeleteRegistryKeyInView(TopRegistryKey.HKEY_LOCAL_MACHINE, LaunchUtilityToolRegistrySubKeyName, true, RegistryView.Registry64);
                    // Each deletion's return value is logged separately for the 64-bit and 32-bit
                    // views.
                    LogFile.Out("Deleted (x64): " + LaunchUtilityToolRegistrySubKeyName + ": Return value: " + deleteRegistryKeyReturnValue);
                    deleteRegistryKeyReturnValue = RegistryWorker.DeleteRegistryKeyInView(TopRegistryKey.HKEY_LOCAL_MACHINE, LaunchUtilityToolRegistrySubKeyName, true, RegistryView.Registry32);
                    LogFile.Out("Deleted (x86): " + LaunchUtilityToolRegistrySubKeyName + ": Return value: " + deleteRegistryKeyReturnValue);
                }
                else
                {
                    LogFile.Out("Keep: " + LaunchUtilityToolRegistrySubKeyName);
                }
            }
            catch (Exception ex)
            {
                LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + Environment.NewLine + ex);
            }
        }

        /// <summary>
        /// Checks the 64-bit view first and then the 32-bit view, returning true as soon as either
        /// has a non-empty first value for Permanent; a null or empty result in both views gives
        /// false.
        /// </summary>
        static bool IsPermanent()
        {
            var resultList = RegistryWorker.GetRegistryKeyValueInView(TopRegistryKey.HKEY_LOCAL_MACHINE, LaunchUtilityToolRegistrySubKeyName, "Permanent", RegistryView.Registry64);
            if (resultList != null && resultList.Count >= 1 && !string.IsNullOrEmpty(resultList[0]))
            {
                return true;
            }
            resultList = RegistryWorker.GetRegistryKeyValueInView(TopRegistryKey.HKEY_LOCAL_MACHINE, LaunchUtilityToolRegistrySubKeyName, "Permanent", RegistryView.Registry32);
            if (resultList != null && resultList.Count >= 1 && !string.IsNullOrEmpty(resultList[0]))
            {
                return true;
            }
            return false;
        }
    }
}
