/*
 * Checks the rules the entry points rely on: the install type chosen from INSTALLMODE and REMOVE,
 * the extended log name, the XML data file with its session fallback, the four-way integrity
 * comparison and numbered copies of existing files. CreateLogFileName is private and is reached
 * through reflection. Tests that need no session work in their own GUID-named folder under the
 * temp path and delete it at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mimera.Common.Installation;
using Mimera.Common.Installation.IntegrityCheck;
using Xunit;

namespace Mimera.Installation.Licensing.Tests
{
    /// <summary>The rules the entry points rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Mode matching ignores case, unknown or empty modes fall back to Installation, and
        /// REMOVE=ALL in any case wins over the mode; a REMOVE naming one feature does not.
        /// </summary>
        [Theory]
        [InlineData("InstallationMode", "", "Installation")]
        [InlineData("modifymode", "", "Modify")]
        [InlineData("UpgradeMode", "", "Upgrade")]
        [InlineData("RepairMode", "", "Repair")]
        [InlineData("Remove", "", "Remove")]
        [InlineData("AbortMode", "", "Abort")]
        [InlineData("Unknown", "", "Installation")]
        [InlineData("", "", "Installation")]
        [InlineData("ModifyMode", "all", "Remove")]
        [InlineData("", "ALL", "Remove")]
        [InlineData("RepairMode", "Feature1", "Repair")]
        public void GetInstallTypeFromInstallationMode_MapsModeAndRemoveAllWins(string mode, string remove, string expected)
        {
            using (var session = new Session("REMOVE=" + remove))
            {
                Assert.Equal(expected, CustomAction.GetInstallTypeFromInstallationMode(session.Handle, mode, Session.ProductCode, "{2A9AEC96-69C9-4AD7-8059-B36225D7D1B3}"));
                // IsUninstalling follows REMOVE equalling ALL ignoring case, so all gives true and
                // Feature1 false.
                Assert.Equal(remove.Equals("ALL", StringComparison.OrdinalIgnoreCase), CustomAction.IsUninstalling(session.Handle, Session.ProductCode));
            }
        }

        /// <summary>
        /// Only a path with a folder gets _ext before .log; a bare file name and an empty string
        /// both give an empty result.
        /// </summary>
        [Theory]
        [InlineData("/var/log/MSI4d2.log", "/var/log/MSI4d2_ext.log")]
        [InlineData("MSI4d2.log", "")]
        [InlineData("", "")]
        public void CreateLogFileName_AddsExtBeforeTheExtension(string msiLog, string expected)
        {
            // The method is private static and found by name, so renaming it breaks this test only
            // at run time.
            MethodInfo method = typeof(CustomAction).GetMethod("CreateLogFileName", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(expected, method.Invoke(null, new object[] { msiLog }));
        }

        /// <summary>
        /// A second write of INSTALLDIR replaces the first, and the XML special characters in it
        /// survive the round trip.
        /// </summary>
        [Fact]
        public void DataFile_RoundTripsAndFallsBackToTheSession()
        {
            using (var session = new Session("ProductName=From session"))
            {
                string file = Path.Combine(session.Folder, "data", "MsiCustomActionDataForGEInst.xml");
                MsiHelper.WritePropertyToFile("INSTALLDIR", @"C:\old", file);
                MsiHelper.WritePropertyToFile("INSTALLDIR", @"C:\Program Files (x86)\Mimera <&> ""x""", file);
                // SetProperty writes both the session and the file, as the reads before and after
                // the file's deletion show.
                MsiHelper.SetProperty(session.Handle, "PID", "42", file);

                Assert.Equal(@"C:\Program Files (x86)\Mimera <&> ""x""", MsiHelper.MsiGetProperty(session.Handle, "INSTALLDIR", out bool fromFile, file));
                Assert.True(fromFile);
                Assert.Equal("42", MsiHelper.MsiGetProperty(IntPtr.Zero, "PID", out _, file));
                // ProductName exists only in the session, so the read falls back and fromFile is
                // false.
                Assert.Equal("From session", MsiHelper.MsiGetProperty(session.Handle, "ProductName", out fromFile, file));
                Assert.False(fromFile);
                Assert.True(MsiHelper.DeleteMsiPropertyFile(file));
                // With the file deleted, PID still resolves from the session value SetProperty
                // set.
                Assert.Equal("42", MsiHelper.MsiGetProperty(session.Handle, "PID", out fromFile, file));
                Assert.False(fromFile);
            }
        }

        /// <summary>
        /// Check-file names are stored upper-case with backslash paths, so matching ignores case
        /// and separators; found files keep their on-disk spelling, missing ones the check file's.
        /// </summary>
        [Fact]
        public void IntegrityCheck_SortsFilesIntoFourLists()
        {
            string root = Path.Combine(Path.GetTempPath(), "licensing-tests", Guid.NewGuid().ToString("N"));
            string bin = Path.Combine(root, "Bin");
            Directory.CreateDirectory(Path.Combine(bin, "Sub"));
            // RootPath names another folder, yet entries are resolved against the bin folder
            // passed in.
            var lines = new List<string> { "RootPath=C:\\build" };
            foreach (string file in new[] { "Same.dll", @"Sub\Changed.dll", "Gone.dll" })
            {
                string path = Path.Combine(bin, file.Replace('\\', Path.DirectorySeparatorChar));
                File.WriteAllText(path, file);
                lines.Add(file.ToUpperInvariant() + "\t" + Session.Hash(path));
            }

            string checkFile = Path.Combine(root, "Install.chf");
            File.WriteAllLines(checkFile, lines);
            // Changed after hashing, so Changed.dll differs, Gone.dll is missing and New.dll is
            // added.
            File.AppendAllText(Path.Combine(bin, "Sub", "Changed.dll"), "!");
            File.Delete(Path.Combine(bin, "Gone.dll"));
            File.WriteAllText(Path.Combine(bin, "Sub", "New.dll"), "new");

            CheckFilesResult result = new CheckInstallFilesHandlerSynch().CheckIntegrityFileToInstalledFiles(new List<string> { bin }, checkFile, true, false, false, true);

            Assert.Equal(new[] { "Same.dll" }, result.IdenticalFiles.Select(f => f.Name));
            Assert.Equal(new[] { "Changed.dll" }, result.DifferFiles.Select(f => f.Name));
            Assert.Equal(new[] { "GONE.DLL" }, result.MissingFiles.Select(f => f.Name));
            Assert.Equal(new[] { "New.dll" }, result.AddedFiles.Select(f => f.Name));
            // A missing file's folder is the searched bin folder, not the RootPath.
            Assert.Equal(bin, result.MissingFiles[0].DirectoryName);
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Copying onto an existing name adds _1, then _2; a free target name is used as given.
        /// </summary>
        [Fact]
        public void FileCopyWithRenameIfAlreadyExists_NumbersTheCopies()
        {
            string folder = Path.Combine(Path.GetTempPath(), "licensing-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "data.xml");
            File.WriteAllText(file, "x");

            Assert.Equal(Path.Combine(folder, "data_1.xml"), FileAndDirectoryHandler.FileCopyWithRenameIfAlreadyExists(file, file));
            Assert.Equal(Path.Combine(folder, "data_2.xml"), FileAndDirectoryHandler.FileCopyWithRenameIfAlreadyExists(file, file));
            Assert.Equal(Path.Combine(folder, "new.xml"), FileAndDirectoryHandler.FileCopyWithRenameIfAlreadyExists(file, Path.Combine(folder, "new.xml")));
            // The numbered copy carries the source's content.
            Assert.Equal("x", File.ReadAllText(Path.Combine(folder, "data_2.xml")));
            Directory.Delete(folder, true);
        }
    }
}
