using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Mimera.Common.Installation
{
    /// <summary>A program's processes, found by process name (the file name without extension).</summary>
    public class ProcessHandler
    {
        readonly string mProcessName;
        readonly string mArguments;
        readonly string mFolder;
        readonly Action<string> mLog;

        /// <param name="processName">The process name.</param>
        /// <param name="arguments">The program's arguments, named in the log lines.</param>
        /// <param name="folder">The program's folder, named in the log lines.</param>
        /// <param name="log">Where the log lines go; null for LogFile.</param>
        public ProcessHandler(string processName, string arguments, string folder, Action<string> log)
        {
            mProcessName = processName;
            mArguments = arguments;
            mFolder = folder;
            mLog = log ?? LogFile.Out;
        }

        public bool IsRunning
        {
            get
            {
                Process[] processes = GetProcesses();
                foreach (Process process in processes)
                {
                    process.Dispose();
                }

                return processes.Length > 0;
            }
        }

        /// <summary>Kills every process of the name and waits for each to end.</summary>
        public void StopProcess()
        {
            foreach (Process process in GetProcesses())
            {
                try
                {
                    process.Kill();
                    process.WaitForExit(10000);
                    mLog("Stopped " + mProcessName + " " + mArguments + " (" + mFolder + "), id " + process.Id);
                }
                catch (Exception e)
                {
                    mLog("ERROR: Could not stop " + mProcessName + ": " + e.Message);
                }
                finally
                {
                    process.Dispose();
                }
            }
        }

        /// <summary>
        /// The processes of the name. Under Mono a managed program that another one starts runs as
        /// "mono-sgen program.exe ...", so there the program is read from the command line.
        /// </summary>
        Process[] GetProcesses()
        {
            return Process.GetProcesses().Where(p => ProcessName(p).Equals(mProcessName, StringComparison.OrdinalIgnoreCase) || HostedProgramName(p).Equals(mProcessName, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        static string ProcessName(Process process)
        {
            try
            {
                return process.ProcessName;
            }
            catch (InvalidOperationException)
            {
                // The process ended after the list was taken.
                return "";
            }
        }

        static string HostedProgramName(Process process)
        {
            try
            {
                string commandLine = "/proc/" + process.Id + "/cmdline";
                if (process.ProcessName.StartsWith("mono", StringComparison.Ordinal) && File.Exists(commandLine))
                {
                    string[] arguments = File.ReadAllText(commandLine).Split('\0');
                    return arguments.Length > 1 ? Path.GetFileNameWithoutExtension(arguments[1]) : "";
                }
            }
            catch (Exception)
            {
                // The process has ended.
            }

            return "";
        }
    }
}
