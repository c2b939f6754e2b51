/*
 * Opens an install session from a key=value properties file through MsiOpenPackage from msi.dll
 * and reads properties through MsiHelper. The constructor clears the shared TempFolder holding the
 * data file, writes defaults merged with the caller's overrides and opens the handle; Dispose
 * closes the handle and deletes the per-session folder. Install lays out Bin files and check files
 * for the integrity tests. Test parallelization is off for the whole assembly because TempFolder,
 * the logs folder and the registry keys are shared by every session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Mimera.Common.Installation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mimera.Installation.Licensing.Tests
{
    /// <summary>An install session over a properties file, opened through the msi.dll stand-in.</summary>
    sealed class Session : IDisposable
    {
        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiOpenPackageW")]
        static extern uint MsiOpenPackage(string szPackagePath, out IntPtr hProduct);

        [DllImport("msi.dll")]
        static extern uint MsiCloseHandle(IntPtr hAny);

        public const string ProductCode = "{7DE3DD20-51D4-45DB-BC63-679F0137F863}";
        /// <summary>
        /// Built from the product code and the version of the assembly holding CustomAction.
        /// </summary>
        public static readonly string TempFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Temp", ProductCode + " " + typeof(CustomAction).Assembly.GetName().Version);
        public static readonly string DataFile = Path.Combine(TempFolder, "MsiCustomActionDataForGEInst.xml");
        /// <summary>
        /// Recomputed through InstallationHandler on every read.
        /// </summary>
        public static string LogsFolder => InstallationHandler.GetLogsFolder("License Utility");

        /// <summary>
        /// A new GUID per session keeps each session's properties, logs and INSTALLDIR apart.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "licensing-tests", Guid.NewGuid().ToString("N"));
        public readonly IntPtr Handle;
        public readonly CustomActionUtilityTool Tool = new CustomActionUtilityTool();

        /// <summary>
        /// Later arguments override defaults and earlier arguments with the same name.
        /// </summary>
        public Session(params string[] properties)
        {
            // Each session starts without the data file a previous one left.
            if (Directory.Exists(TempFolder))
            {
                Directory.Delete(TempFolder, true);
            }

            Directory.CreateDirectory(Path.Combine(Folder, "Logs"));
            var values = new Dictionary<string, string>
            {
                ["ProductName"] = "Mimera FNE License Utility Tool",
                ["ProductVersion"] = "1.2.0",
                ["INSTALLDIR"] = Path.Combine(Folder, "INSTALLDIR"),
                ["SUPPORTDIR"] = Path.Combine(Folder, "SUPPORTDIR"),
                ["MsiLogFileLocation"] = Path.Combine(Folder, "Logs", "MSI1.log"),
                ["UILevel"] = "2",
                ["INSTALLMODE"] = "InstallationMode"
            };
            foreach (string property in properties)
            {
                // Splits at the first '=', so values may contain '='; REMOVE= gives an empty
                // value, and an argument without '=' throws because IndexOf returns -1.
                values[property.Substring(0, property.IndexOf('='))] = property.Substring(property.IndexOf('=') + 1);
            }

            File.WriteAllLines(Path.Combine(Folder, "session.properties"), values.Select(v => v.Key + "=" + v.Value));
            // Zero is ERROR_SUCCESS; the handle stays open until Dispose.
            Assert.Equal(0u, MsiOpenPackage(Path.Combine(Folder, "session.properties"), out Handle));
        }

        public string this[string name] => MsiHelper.MsiGetProperty(Handle, name, out _, null);

        public string MsiLog => this["MsiLogFileLocation"];

        public string BinFolder => Path.Combine(this["INSTALLDIR"], @"License Utility\Bin");

        /// <summary>Installs files into the Bin folder and lists them in a .chf in SUPPORTDIR and beside Bin.</summary>
        public void Install(params string[] files)
        {
            Directory.CreateDirectory(BinFolder);
            Directory.CreateDirectory(this["SUPPORTDIR"]);
            Directory.CreateDirectory(Path.Combine(this["INSTALLDIR"], "License Utility"));
            // Each line after the RootPath header pairs a file name with its hash, separated by a
            // tab.
            var lines = new List<string> { "RootPath=C:\\build" };
            foreach (string file in files)
            {
                string path = Path.Combine(BinFolder, file);
                File.WriteAllText(path, file);
                lines.Add(file + "\t" + Hash(path));
            }

            File.WriteAllLines(Path.Combine(this["SUPPORTDIR"], "Install_fneLicenseUtility.chf"), lines);
            File.WriteAllLines(Path.Combine(this["INSTALLDIR"], "License Utility", "Install_fneLicenseUtility.chf"), lines);
        }

        public static string Hash(string file)
        {
            using (var sha = SHA256.Create())
            {
                // Lowercase hex of the whole file's SHA-256, 64 characters.
                return string.Concat(sha.ComputeHash(File.ReadAllBytes(file)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Polls up to 100 times at 200 ms, about 20 seconds, then asserts once more so a timeout
        /// fails the test.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                System.Threading.Thread.Sleep(200);
            }

            Assert.True(condition());
        }

        public void Dispose()
        {
            MsiCloseHandle(Handle);
            // Removes the session folder with its logs; TempFolder is left for the next
            // constructor to clear.
            Directory.Delete(Folder, true);
        }
    }
}
