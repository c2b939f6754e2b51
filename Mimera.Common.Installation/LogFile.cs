using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace Mimera.Common.Installation
{
    /// <summary>
    /// The installers' log: one time-stamped line per call, appended to the file that
    /// LogDirectory and SetLogFileName point at (by default Installation.log in %TEMP%\Mimera).
    /// </summary>
    public static class LogFile
    {
        public enum DebugLineType
        {
            Debug,
            Error
        }

        private static readonly object mLock = new object();
        private static readonly HashSet<string> mIgnoreMethodNames = new HashSet<string>();
        private static string mLogFileName = "Installation.log";

        /// <summary>The folder of the log file; a rooted file name given to SetLogFileName wins.</summary>
        public static string LogDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "Mimera");

        /// <summary>When false, plain (debug) lines are dropped; error lines are always written.</summary>
        public static bool DoLogDebug { get; set; } = true;

        /// <summary>Sets the log file, as a name inside LogDirectory or as a full path.</summary>
        public static void SetLogFileName(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                mLogFileName = fileName;
            }
        }

        /// <summary>Leaves the named method out when the calling method is looked up.</summary>
        public static void AddIgnoreMethodName(string methodName)
        {
            lock (mLock)
            {
                mIgnoreMethodNames.Add(methodName);
            }
        }

        /// <summary>
        /// The name of the calling method: skipFrames frames above the caller of this method are
        /// passed over, as are LogFile's own methods and the ignored names.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTheMethodName(int skipFrames)
        {
            var frames = new StackTrace(skipFrames + 1, false).GetFrames();
            if (frames == null)
            {
                return "";
            }

            foreach (var frame in frames)
            {
                var method = frame.GetMethod();
                if (method == null || method.DeclaringType == typeof(LogFile))
                {
                    continue;
                }

                lock (mLock)
                {
                    if (mIgnoreMethodNames.Contains(method.Name))
                    {
                        continue;
                    }
                }

                return method.Name;
            }

            return "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Out(string message)
        {
            Out(message, DebugLineType.Debug);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Out(string message, DebugLineType lineType)
        {
            if (lineType == DebugLineType.Debug && !DoLogDebug)
            {
                return;
            }

            var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " +
                       (lineType == DebugLineType.Error ? "ERROR " : "") +
                       GetTheMethodName(0) + ": " + message + Environment.NewLine;
            try
            {
                lock (mLock)
                {
                    var path = Path.Combine(LogDirectory ?? "", mLogFileName);
                    var directory = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    File.AppendAllText(path, line);
                }
            }
            catch (Exception ex)
            {
                // The log must never stop an installation.
                Trace.WriteLine("LogFile: " + ex.Message);
            }
        }
    }
}
