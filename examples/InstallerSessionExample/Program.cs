/*
 * Builds what the custom actions inspect. A bin folder gets three files, and an integrity-check
 * file listing each file with its SHA-256 hash goes into SUPPORTDIR and into the install folder;
 * one file is then altered and one deleted, so the check has differences to find. The session
 * properties are written to a text file whose path is given to MsiOpenPackage as the package. The
 * one handle it returns is passed to every entry point and then used to read four properties.
 * Afterwards the program prints report, data-file and log paths and closes the handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Mimera.Common.Installation;

// Plays the installer for the license utility tool's custom actions: lays out a package folder,
// opens an install session over its properties file through the Windows Installer stand-in
// (stubs/msi), and calls the custom actions' entry points in installer order, by reflection as the
// host does. Arguments: [package folder] [--ui] (full UI level 5 instead of silent 2: dialogs show)
// [--check-dotnet] (leave DOTNETVERSION472FULL unset, so the .NET runtime checks run).
static class Program
{
    [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiOpenPackageW")]
    static extern uint MsiOpenPackage(string szPackagePath, out IntPtr hProduct);

    [DllImport("msi.dll")]
    static extern uint MsiCloseHandle(IntPtr hAny);

    /// <summary>
    /// These are invoked in array order, each with the session handle as its only argument.
    /// GetMethod returns null for a missing name, which makes the Invoke call throw.
    /// </summary>
    static readonly string[] EntryPoints =
    {
        "SystemSearchExtended", "InitExecuteSequence", "SetMsiexecProcessId", "InstallHelperDll",
        "VerifyInstallationIntegrityCheck", "CopyInstallationLogFilesToTheInstallDir",
        "SpawnCopyLogFileProcess", "ShowInstallationReport"
    };

    static int Main(string[] args)
    {
        // The first argument not starting with "--" is the folder; without one, a folder under the
        // temp path is used. The path is made absolute either way.
        string packageFolder = Path.GetFullPath(args.FirstOrDefault(a => !a.StartsWith("--")) ?? Path.Combine(Path.GetTempPath(), "InstallerSessionExample"));
        string installDir = Path.Combine(packageFolder, "INSTALLDIR");
        string supportDir = Path.Combine(packageFolder, "SUPPORTDIR");
        // For example, a TickCount of 123456789 gives MSI56789.log. Once TickCount turns negative,
        // the name gets a minus sign.
        string msiLog = Path.Combine(packageFolder, "Logs", "MSI" + Environment.TickCount % 100000 + ".log");
        // The whole package folder is deleted first, earlier logs included, so every run starts
        // from the same files.
        if (Directory.Exists(packageFolder))
        {
            Directory.Delete(packageFolder, true);
        }

        Directory.CreateDirectory(Path.GetDirectoryName(msiLog));
        Directory.CreateDirectory(supportDir);

        // "Install" the files, describe them in the integrity-check file, then alter one and remove one.
        string binFolder = Path.Combine(installDir, @"License Utility\Bin");
        Directory.CreateDirectory(binFolder);
        Directory.CreateDirectory(Path.Combine(installDir, "License Utility"));
        var installed = new Dictionary<string, string>
        {
            ["LicenseUtility.exe"] = "license utility program",
            ["LicenseUtility.exe.config"] = "<configuration />",
            ["Readme.txt"] = "Mimera FNE License Utility Tool"
        };
        // The file is a RootPath line followed by one line per file: its name, a tab and its
        // lowercase hex hash.
        var checkFile = new List<string> { "RootPath=" + binFolder };
        foreach (var file in installed)
        {
            File.WriteAllText(Path.Combine(binFolder, file.Key), file.Value);
            // The hash is taken right after writing, so it matches the content as first installed.
            checkFile.Add(file.Key + "\t" + Sha256(Path.Combine(binFolder, file.Key)));
        }

        File.WriteAllLines(Path.Combine(supportDir, "Install_fneLicenseUtility.chf"), checkFile);
        File.WriteAllLines(Path.Combine(installDir, "License Utility", "Install_fneLicenseUtility.chf"), checkFile);
        // These changes come after hashing. The config's hash no longer matches, Readme.txt is
        // missing, and LicenseUtility.exe is unchanged.
        File.AppendAllText(Path.Combine(binFolder, "LicenseUtility.exe.config"), "altered");
        File.Delete(Path.Combine(binFolder, "Readme.txt"));

        var properties = new List<string>
        {
            "ProductName=Mimera FNE License Utility Tool",
            "ProductVersion=1.2.0",
            "INSTALLDIR=" + installDir,
            "SUPPORTDIR=" + supportDir,
            "MsiLogFileLocation=" + msiLog,
            "UILevel=" + (args.Contains("--ui") ? "5" : "2"),
            "INSTALLMODE=InstallationMode",
            "DOTNET6_ASP_CORE_VERSION=6.0.3",
            "DOTNET6_WIN_DESKTOP_VERSION=6.0.3"
        };
        if (!args.Contains("--check-dotnet"))
        {
            // The installer's own override of the .NET checks.
            properties.Add("DOTNETVERSION472FULL=TRUE");
        }

        string propertiesFile = Path.Combine(packageFolder, "session.properties");
        File.WriteAllLines(propertiesFile, properties);

        // A non-zero result is an error code. The program exits with 1 before any custom action
        // runs.
        uint opened = MsiOpenPackage(propertiesFile, out IntPtr session);
        if (opened != 0)
        {
            Console.Error.WriteLine("MsiOpenPackage failed: " + opened);
            return 1;
        }

        // Passing true makes GetType throw when the type is missing, instead of returning null.
        Type tool = Assembly.Load("Mimera.Installation.Licensing").GetType("Mimera.Installation.Licensing.CustomActionUtilityTool", true);
        // One instance serves every entry point, so any state it keeps carries from one call to
        // the next.
        object customActions = Activator.CreateInstance(tool);
        foreach (string entryPoint in EntryPoints)
        {
            object result = tool.GetMethod(entryPoint).Invoke(customActions, new object[] { session });
            Console.WriteLine(entryPoint.PadRight(42) + " returned " + result);
        }

        foreach (string name in new[] { "INSTALLMODE", "PID", "CA_DATA_LOADED", "INSTALLATION_REPORT_FILENAME" })
        {
            Console.WriteLine("Property " + name.PadRight(29) + " = " + MsiHelper.MsiGetProperty(session, name, out _, null));
        }

        string logsFolder = InstallationHandler.GetLogsFolder("License Utility");
        Console.WriteLine("Report:     " + Path.Combine(logsFolder, MsiHelper.MsiGetProperty(session, "INSTALLATION_REPORT_FILENAME", out _, null)));
        string tempFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Temp");
        // The search is recursive, and it throws if the Temp folder does not exist.
        foreach (string dataFile in Directory.GetFiles(tempFolder, "MsiCustomActionDataForGEInst.xml", SearchOption.AllDirectories))
        {
            Console.WriteLine("Data file:  " + dataFile);
        }

        Console.WriteLine("MSI log:    " + msiLog);
        Console.WriteLine("Extra log:  " + Path.ChangeExtension(msiLog, null) + "_ext.log");
        Console.WriteLine("Logs copied to " + Path.Combine(installDir, "Logs") + "; the MSI log is copied into a new");
        Console.WriteLine("'Installation Log ...' folder in " + logsFolder + " when this process has ended.");
        // The handle is closed only after all property reads.
        MsiCloseHandle(session);
        return 0;
    }

    /// <summary>
    /// Produces 64 lowercase hex characters, two for each of the 32 hash bytes.
    /// </summary>
    static string Sha256(string file)
    {
        using (var sha = SHA256.Create())
        {
            return string.Concat(sha.ComputeHash(File.ReadAllBytes(file)).Select(b => b.ToString("x2")));
        }
    }
}
