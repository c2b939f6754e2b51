using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Mimera.Common.Installation.CopyLogFile
{
    /// <summary>
    /// The log-copy helper. The installer starts it with
    /// -LOGFILENAME "msi log" -TARGETDIR "log folder" -REPORT_FILE_NAME "name" -MSI_CA_DATA_FILE_NAME "data file" -MSI_PROCESS_PID "pid";
    /// it waits for the installer process to end (the MSI log is complete only then) and copies
    /// the MSI log, named after the report, and the property data file into the log folder.
    /// An argument's value is every word up to the next switch, so an unquoted name may hold spaces.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            Dictionary<string, string> options = ParseArguments(args);
            options.TryGetValue("LOGFILENAME", out string logFile);
            options.TryGetValue("TARGETDIR", out string targetDir);
            options.TryGetValue("REPORT_FILE_NAME", out string reportName);
            options.TryGetValue("MSI_CA_DATA_FILE_NAME", out string dataFile);
            options.TryGetValue("MSI_PROCESS_PID", out string pid);
            if (string.IsNullOrEmpty(logFile) || string.IsNullOrEmpty(targetDir))
            {
                Console.Error.WriteLine("Usage: CpLgf -LOGFILENAME file -TARGETDIR folder [-REPORT_FILE_NAME name] [-MSI_CA_DATA_FILE_NAME file] [-MSI_PROCESS_PID pid]");
                return 1;
            }

            if (int.TryParse(pid, out int processId))
            {
                WaitForProcessToEnd(processId);
            }

            try
            {
                Directory.CreateDirectory(targetDir);
                string name = string.IsNullOrEmpty(reportName) ? Path.GetFileNameWithoutExtension(logFile) : reportName;
                File.Copy(logFile, Path.Combine(targetDir, name + Path.GetExtension(logFile)), true);
                if (!string.IsNullOrEmpty(dataFile) && File.Exists(dataFile))
                {
                    File.Copy(dataFile, Path.Combine(targetDir, Path.GetFileName(dataFile)), true);
                }

                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ERROR: " + e.Message);
                return 2;
            }
        }

        static Dictionary<string, string> ParseArguments(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string key = null;
            foreach (string arg in args)
            {
                if (arg.StartsWith("-", StringComparison.Ordinal) && arg.Length > 1)
                {
                    key = arg.Substring(1);
                    options[key] = "";
                }
                else if (key != null)
                {
                    options[key] = options[key].Length == 0 ? arg : options[key] + " " + arg;
                }
            }

            return options;
        }

        static void WaitForProcessToEnd(int processId)
        {
            while (true)
            {
                try
                {
                    using (Process process = Process.GetProcessById(processId))
                    {
                        if (process.HasExited)
                        {
                            return;
                        }
                    }
                }
                catch (ArgumentException)
                {
                    // No process has the id any more.
                    return;
                }
                catch (InvalidOperationException)
                {
                    return;
                }

                Thread.Sleep(500);
            }
        }
    }
}
