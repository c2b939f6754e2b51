using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace Mimera.Common.Installation
{
    /// <summary>
    /// The installation report: a text file in the logs folder that the actions of one
    /// installation append to, shown to the user at the end.
    /// </summary>
    public class InstallationReportHandler
    {
        const string ReportFilePrefix = "Installation Report";

        string mReportFile;

        /// <summary>
        /// Points the handler at the report in the folder: the given file name, or a new
        /// "Installation Report yyyyMMdd HHmmss{nameSuffix}.txt" when none is given. Returns the
        /// report's file name.
        /// </summary>
        public string InitializeReport(string reportFolder, string nameSuffix, string reportFileName)
        {
            if (string.IsNullOrEmpty(reportFileName))
            {
                reportFileName = ReportFilePrefix + " " + DateTime.Now.ToString("yyyyMMdd HHmmss", CultureInfo.InvariantCulture) + nameSuffix + ".txt";
            }

            Directory.CreateDirectory(reportFolder);
            mReportFile = Path.Combine(reportFolder, reportFileName);
            return reportFileName;
        }

        /// <summary>Appends the text as a line to the report.</summary>
        public void Out(string text)
        {
            if (mReportFile == null)
            {
                LogFile.Out("ERROR: The report is not initialized: " + text, LogFile.DebugLineType.Error);
                return;
            }

            File.AppendAllText(mReportFile, text + Environment.NewLine);
        }

        public void CreateReportHeader(string installDir, string productName, string productVersion, string installType)
        {
            var header = new StringBuilder();
            header.AppendLine("Product:        " + productName);
            header.AppendLine("Version:        " + productVersion);
            header.AppendLine("Type:           " + installType);
            header.AppendLine("Install folder: " + installDir);
            header.AppendLine("Date:           " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            header.AppendLine("Computer:       " + Environment.MachineName);
            header.AppendLine("User:           " + Environment.UserName);
            Out(header.ToString());
        }

        /// <summary>
        /// Lists the files of each folder (relative to installDir) with their size and, as asked,
        /// file version and last write time.
        /// </summary>
        public void CreateFileReport(string installDir, string[] relativeFolders, bool includeSubfolders, bool includeFileVersion, bool includeFileDate, string searchPattern)
        {
            var report = new StringBuilder();
            foreach (string relativeFolder in relativeFolders)
            {
                string folder = Path.Combine(installDir, relativeFolder);
                report.AppendLine();
                if (!Directory.Exists(folder))
                {
                    report.AppendLine("Folder not found: " + folder);
                    continue;
                }

                report.AppendLine("Files in " + folder + ":");
                foreach (string file in Directory.GetFiles(folder, searchPattern ?? "*", includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                {
                    var info = new FileInfo(file);
                    string line = "  " + file.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar).PadRight(58) + info.Length.ToString(CultureInfo.InvariantCulture).PadLeft(12);
                    if (includeFileVersion)
                    {
                        line += "  " + (FileVersionInfo.GetVersionInfo(file).FileVersion ?? "").PadRight(16);
                    }

                    if (includeFileDate)
                    {
                        line += "  " + info.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    }

                    report.AppendLine(line);
                }
            }

            Out(report.ToString());
        }

        /// <summary>Opens the newest report in the folder with the user's viewer for text files.</summary>
        public void ShowInstallationReport(string reportFolder)
        {
            FileInfo report = FileAndDirectoryHandler.GetNewestFile(new DirectoryInfo(reportFolder), ReportFilePrefix + "*.txt", SearchOption.TopDirectoryOnly);
            if (report == null)
            {
                LogFile.Out("No installation report in " + reportFolder);
                return;
            }

            LogFile.Out("Show " + report.FullName);
            // Off Windows the desktop's opener, xdg-open, stands for the shell's file association.
            ProcessStartInfo startInfo = Environment.OSVersion.Platform == PlatformID.Unix
                ? new ProcessStartInfo("xdg-open", "\"" + report.FullName + "\"") { UseShellExecute = false }
                : new ProcessStartInfo(report.FullName) { UseShellExecute = true };
            Process.Start(startInfo)?.Dispose();
        }
    }
}
