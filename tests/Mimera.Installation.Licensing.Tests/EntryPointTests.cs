/*
 * Drives each public entry point of CustomActionUtilityTool through a Session opened from a
 * properties file. After each call it checks the session properties, the data file in
 * Session.TempFolder, registry keys, log copies and report files. Every test builds its Session in
 * a using block, so the next constructor deletes the data file and Dispose removes the session
 * folder. Some tests run InitExecuteSequence or InstallHelperDll first, then check what the entry
 * point under test does with the session those calls leave behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Mimera.Common.Installation;
using Xunit;

namespace Mimera.Installation.Licensing.Tests
{
    /// <summary>Each entry point as the installer calls it, over a stand-in session.</summary>
    public class EntryPointTests
    {
        /// <summary>
        /// Registry path under HKLM that the InitExecuteSequence test seeds with one value;
        /// afterwards the key must be gone unless that value was named Permanent.
        /// </summary>
        const string PrerequisiteKey = @"SOFTWARE\Mimera\PrerequisiteCheck";

        /// <summary>
        /// Starts a sleep process whose id serves as a process the helper or copy step waits on;
        /// seconds sets how long it lives, and callers dispose it or kill it.
        /// </summary>
        static Process Sleep(int seconds)
        {
            return Process.Start(new ProcessStartInfo("sleep", seconds.ToString()) { UseShellExecute = false });
        }

        /// <summary>
        /// Four cases: the TRUE flag keeps InstallationMode, an empty flag with no runtimes turns
        /// the mode into AbortMode and writes the data file, a Remove mode stays Remove, and
        /// registry entries present keep InstallationMode with both DOTNET flags TRUE.
        /// </summary>
        [Theory]
        // The installer's override skips the checks; without it the runtimes are missing here.
        [InlineData("DOTNETVERSION472FULL=TRUE", "", false, "InstallationMode")]
        [InlineData("DOTNETVERSION472FULL=", "", false, "AbortMode")]
        [InlineData("DOTNETVERSION472FULL=", "Remove", false, "Remove")]
        // Framework 4.7.2 and both .NET 6 runtimes (patch releases above the asked ones) found.
        [InlineData("DOTNETVERSION472FULL=", "", true, "InstallationMode")]
        public void SystemSearchExtended_ChecksDotNetAndAbortsWhenMissing(string flag, string mode, bool runtimesInRegistry, string expectedMode)
        {
            // Value names under these keys carry the runtime versions found; the session below
            // asks for 6.0.3 of each.
            string[] runtimeKeys = { @"SOFTWARE\dotnet\Setup\InstalledVersions\x64\sharedfx\Microsoft.AspNetCore.App", @"SOFTWARE\dotnet\Setup\InstalledVersions\x64\sharedfx\Microsoft.WindowsDesktop.App" };
            const string frameworkKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
            // Read before anything is written, so the finally block deletes only trees this test
            // made; the runtimes case asserts the key was absent so cleanup cannot remove existing
            // entries.
            bool hadFrameworkKey = Registry.LocalMachine.OpenSubKey(frameworkKey) != null;
            if (runtimesInRegistry)
            {
                Assert.False(hadFrameworkKey);
                Registry.LocalMachine.CreateSubKey(frameworkKey).SetValue("Release", 461808);
                Registry.LocalMachine.CreateSubKey(runtimeKeys[0]).SetValue("6.0.36", 1);
                Registry.LocalMachine.CreateSubKey(runtimeKeys[1]).SetValue("6.0.5", 1);
            }

            try
            {
                // An empty mode is sent as InstallationMode, so only the Remove row starts with
                // another mode.
                using (var session = new Session(flag, "INSTALLMODE=" + (mode == "" ? "InstallationMode" : mode), "DOTNET6_ASP_CORE_VERSION=6.0.3", "DOTNET6_WIN_DESKTOP_VERSION=6.0.3"))
                {
                    // The return is 0 in every row, abort included, so the outcome is read from
                    // INSTALLMODE and the data file instead.
                    Assert.Equal(0, session.Tool.SystemSearchExtended(session.Handle));
                    Assert.Equal(expectedMode, session["INSTALLMODE"]);
                    // After the call the data file exists only in the AbortMode row.
                    Assert.Equal(expectedMode == "AbortMode", File.Exists(Session.DataFile));
                    Assert.Equal(runtimesInRegistry ? "TRUE" : "", session["DOTNET6_WIN_DESKTOP_INSTALLED"]);
                    // Either the TRUE override or the registry entries give TRUE; otherwise the
                    // empty flag comes back as FALSE.
                    Assert.Equal(flag.EndsWith("TRUE") || runtimesInRegistry ? "TRUE" : "FALSE", session["DOTNETVERSION472FULL"]);
                }
            }
            finally
            {
                // Deletes both parent trees whole, siblings included; false keeps a missing tree
                // from throwing.
                if (runtimesInRegistry && !hadFrameworkKey)
                {
                    Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\NET Framework Setup", false);
                    Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\dotnet", false);
                }
            }
        }

        /// <summary>
        /// A data file written before the call survives SystemSearchExtended only when
        /// CA_DATA_LOADED is TRUE; with it empty the file is gone afterwards.
        /// </summary>
        [Theory]
        [InlineData("", false)]
        [InlineData("TRUE", true)]
        public void SystemSearchExtended_KeepsTheDataFolderOnlyWhenLoaded(string caDataLoaded, bool kept)
        {
            using (var session = new Session("DOTNETVERSION472FULL=TRUE", "CA_DATA_LOADED=" + caDataLoaded))
            {
                // Gives the call an existing data file to keep or remove.
                MsiHelper.WritePropertyToFile("INSTALLMODE", "ModifyMode", Session.DataFile);
                session.Tool.SystemSearchExtended(session.Handle);
                Assert.Equal(kept, File.Exists(Session.DataFile));
            }
        }

        /// <summary>
        /// Each row seeds the prerequisite key with one value: with LaunchUtilityTool the key is
        /// deleted, with Permanent it stays; the REMOVE=ALL row also expects no report name.
        /// </summary>
        [Theory]
        [InlineData("UpgradeMode", "", false)]
        [InlineData("ModifyMode", "ALL", true)]
        public void InitExecuteSequence_SavesPropertiesClearsKeyAndStartsReport(string mode, string remove, bool permanent)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PrerequisiteKey))
            {
                key.SetValue(permanent ? "Permanent" : "LaunchUtilityTool", "1");
            }

            // INSTALLDIR is passed empty, and the call must fill in the default under Program
            // Files (x86).
            using (var session = new Session("INSTALLMODE=" + mode, "REMOVE=" + remove, "INSTALLDIR="))
            {
                Assert.Equal(0, session.Tool.InitExecuteSequence(session.Handle));
                Assert.Equal("TRUE", session["CA_DATA_LOADED"]);
                string installDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Mimera", "FNE Licensing");
                Assert.Equal(installDir, session["INSTALLDIR"]);
                // IntPtr.Zero leaves no session to fall back on, so the value must come from the
                // data file, which fromFile confirms.
                Assert.Equal(installDir, MsiHelper.MsiGetProperty(IntPtr.Zero, "INSTALLDIR", out bool fromFile, Session.DataFile));
                Assert.True(fromFile);
                Assert.Equal(mode, MsiHelper.MsiGetProperty(IntPtr.Zero, "INSTALLMODE", out _, Session.DataFile));
                Assert.Equal(permanent, Registry.LocalMachine.OpenSubKey(PrerequisiteKey) != null);
                // The extended log name comes from MsiLogFileLocation with _ext before .log, so
                // MSI1.log gives MSI1_ext.log in the session's Logs folder.
                Assert.Contains("InitExecuteSequence:  - DONE - ", File.ReadAllText(Path.Combine(session.Folder, "Logs", "MSI1_ext.log")));
                string report = session["INSTALLATION_REPORT_FILENAME"];
                Assert.Equal(report, MsiHelper.MsiGetProperty(IntPtr.Zero, "INSTALLATION_REPORT_FILENAME", out _, Session.DataFile));
                // With REMOVE=ALL the install type is Remove and the report name is empty; the
                // UpgradeMode row gets a report whose Type line reads Upgrade.
                if (remove == "ALL")
                {
                    Assert.Equal("", report);
                }
                else
                {
                    string text = File.ReadAllText(Path.Combine(Session.LogsFolder, report));
                    Assert.StartsWith("INSTALLATION REPORT", text);
                    Assert.Contains("Type:           Upgrade", text);
                }
            }

            // Runs after the session closes; in the non-permanent row the key is already gone, and
            // false keeps the delete from throwing.
            Registry.LocalMachine.DeleteSubKeyTree(PrerequisiteKey, false);
        }

        /// <summary>
        /// The saved PID is this test process's own id, because the entry point runs inside it.
        /// </summary>
        [Fact]
        public void SetMsiexecProcessId_SavesThePid()
        {
            using (var session = new Session())
            {
                Assert.Equal(0, session.Tool.SetMsiexecProcessId(session.Handle));
                string pid = Process.GetCurrentProcess().Id.ToString();
                Assert.Equal(pid, session["PID"]);
                Assert.Equal(pid, MsiHelper.MsiGetProperty(IntPtr.Zero, "PID", out _, Session.DataFile));
            }
        }

        /// <summary>
        /// Starts a CpLgf helper tied to the sleeper and deletes its file, then expects
        /// InstallHelperDll to end that helper within five seconds and write the file again.
        /// </summary>
        [Fact]
        public void InstallHelperDll_WritesTheHelperAndStopsARunningOne()
        {
            using (var session = new Session())
            using (Process sleeper = Sleep(60))
            {
                // The helper is created in TempFolder; its path is kept to check that the file is
                // written again.
                string helper = CopyLogFileHelper.CreateCpLgfFileInFolder(Session.TempFolder, false);
                Process running = Process.Start(new ProcessStartInfo(helper, "-LOGFILENAME x -TARGETDIR y -MSI_PROCESS_PID " + sleeper.Id) { UseShellExecute = false });
                // ProcessHandler looks the helper up by the name CpLgf; waiting until it runs
                // keeps the delete and the stop check from racing its start.
                Session.WaitFor(() => new ProcessHandler("CpLgf", "", "", null).IsRunning);
                File.Delete(helper);

                Assert.Equal(0, session.Tool.InstallHelperDll(session.Handle));

                Assert.True(running.WaitForExit(5000));
                Assert.True(File.Exists(helper));
                // Killed here, since disposing alone would leave it running its full 60 seconds.
                sleeper.Kill();
            }
        }

        /// <summary>
        /// Sleep(1) ends the PID after about a second, after which the spawned process copies the
        /// MSI log into a new Installation Log folder under LogsFolder.
        /// </summary>
        [Fact]
        public void SpawnCopyLogFileProcess_CopiesTheMsiLogOnceThePidEnds()
        {
            using (Process sleeper = Sleep(1))
            using (var session = new Session("PID=" + sleeper.Id))
            {
                // Folders already present are excluded, so a copy left by an earlier run is not
                // taken for this one.
                string[] before = Directory.GetDirectories(Session.LogsFolder);
                Assert.Equal(0, session.Tool.SpawnCopyLogFileProcess(session.Handle));

                // Yields the product-named log inside a new matching folder, or null until that
                // copy exists.
                Func<string> copy = () => Directory.GetDirectories(Session.LogsFolder, "Installation Log * Installation").Except(before)
                    .Select(d => Path.Combine(d, "Installation Mimera FNE License Utility Tool.log")).FirstOrDefault(File.Exists);
                Session.WaitFor(() => copy() != null);
                Assert.Contains("SpawnCopyLogFileProcess:  - DONE - ", File.ReadAllText(copy()));
                // The copied text includes a -REPORT_FILE_NAME argument with the product name,
                // followed by an -MSI argument.
                Assert.Contains("-REPORT_FILE_NAME \"Installation Mimera FNE License Utility Tool\" -MSI", File.ReadAllText(copy()));
                Directory.Delete(Path.GetDirectoryName(copy()), true);
            }
        }

        /// <summary>
        /// Copying twice shows that a second copy gets _1 instead of replacing the first, for both
        /// MSI1.log and MSI1_ext.log, inside INSTALLDIR\Logs.
        /// </summary>
        [Fact]
        public void CopyInstallationLogFilesToTheInstallDir_CopiesBothLogsKeepingEarlierCopies()
        {
            using (var session = new Session())
            {
                // Called first with its result unchecked.
                session.Tool.InstallHelperDll(session.Handle);
                Assert.Equal(0, session.Tool.CopyInstallationLogFilesToTheInstallDir(session.Handle));
                Assert.Equal(0, session.Tool.CopyInstallationLogFilesToTheInstallDir(session.Handle));

                string[] copies = Directory.GetFiles(Path.Combine(session["INSTALLDIR"], "Logs")).Select(Path.GetFileName).OrderBy(f => f).ToArray();
                Assert.Equal(new[] { "MSI1.log", "MSI1_1.log", "MSI1_ext.log", "MSI1_ext_1.log" }, copies);
            }
        }

        /// <summary>
        /// Three files are installed and hashed, then b.dll is changed and c.txt deleted, so the
        /// report must count one file of each kind.
        /// </summary>
        [Fact]
        public void VerifyInstallationIntegrityCheck_ReportsDifferingAndMissingFiles()
        {
            using (var session = new Session())
            {
                session.Install("a.exe", "b.dll", "c.txt");
                File.AppendAllText(Path.Combine(session.BinFolder, "b.dll"), "changed");
                File.Delete(Path.Combine(session.BinFolder, "c.txt"));
                // Sets INSTALLATION_REPORT_FILENAME, which is read below to find the report.
                session.Tool.InitExecuteSequence(session.Handle);

                Assert.Equal(0, session.Tool.VerifyInstallationIntegrityCheck(session.Handle));

                string report = File.ReadAllText(Path.Combine(Session.LogsFolder, session["INSTALLATION_REPORT_FILENAME"]));
                // The counts sit on consecutive lines, the second and third starting with a space.
                Assert.Contains("Number of files that differ: 1" + Environment.NewLine + " Number of missing files: 1" + Environment.NewLine + " Number of identical files: 1", report);
                // Each file row pads the name to 60 characters before its status.
                Assert.Contains("b.dll".PadRight(60) + "Differ", report);
                Assert.Contains("c.txt".PadRight(60) + "Missing", report);
                string msiLog = File.ReadAllText(session.MsiLog);
                // The session's UILevel is 2, the Windows Installer level for no UI, and the MSI
                // log records the silent path.
                Assert.Contains("Silent, no dialog shown", msiLog);
                Assert.Contains("Number of missing files: 1", msiLog);
                // The installed check file's RootPath line is rewritten from C:\build to the Bin
                // folder.
                string installedCheckFile = Path.Combine(session["INSTALLDIR"], "License Utility", "Install_fneLicenseUtility.chf");
                Assert.Equal("RootPath=" + session.BinFolder, File.ReadLines(installedCheckFile).First());
            }
        }

        /// <summary>
        /// Puts a fake xdg-open first on PATH that writes its argument to shown.txt; the PATH
        /// change lasts for the rest of the test run.
        /// </summary>
        [Fact]
        public void ShowInstallationReport_OpensTheNewestReport()
        {
            // The report opens with the desktop's viewer (xdg-open here), which this fake records.
            string bin = Path.Combine(Path.GetTempPath(), "licensing-tests", "viewer");
            string shown = Path.Combine(bin, "shown.txt");
            Directory.CreateDirectory(bin);
            // Removes a record from an earlier run so WaitFor sees only this one.
            File.Delete(shown);
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + shown + "\n");
            Process.Start(new ProcessStartInfo("chmod", "+x " + bin + "/xdg-open") { UseShellExecute = false }).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
            using (var session = new Session())
            {
                session.Tool.InitExecuteSequence(session.Handle);

                Assert.Equal(0, session.Tool.ShowInstallationReport(session.Handle));

                // The viewer must receive the full path of the report named in the session.
                Session.WaitFor(() => File.Exists(shown));
                Assert.Equal(Path.Combine(Session.LogsFolder, session["INSTALLATION_REPORT_FILENAME"]), File.ReadAllText(shown).Trim());
            }
        }
    }
}
