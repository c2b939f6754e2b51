using System;

namespace Mimera.Common.Installation
{
    /// <summary>
    /// The entry points that the installer calls, each with the install session handle. Each
    /// returns the custom action's result code, 0 for success.
    /// </summary>
    public interface ICustomAction
    {
        int SystemSearchExtended(IntPtr hInstall);

        int InitExecuteSequence(IntPtr hInstall);

        int SetMsiexecProcessId(IntPtr hInstall);

        int InstallHelperDll(IntPtr hInstall);

        int SpawnCopyLogFileProcess(IntPtr hInstall);

        int CopyInstallationLogFilesToTheInstallDir(IntPtr hInstall);

        int VerifyInstallationIntegrityCheck(IntPtr hInstall);

        int ShowInstallationReport(IntPtr hInstall);
    }
}
