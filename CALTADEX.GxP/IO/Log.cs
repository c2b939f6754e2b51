using System;
using System.IO;
using System.Reflection;

namespace CALTADEX.IO
{
    /// <summary>
    /// The app's log: one time-stamped line per entry, in the temporary folder, named after the
    /// program.
    /// </summary>
    public static class Log
    {
        static readonly object gate = new object();

        public static readonly string path = Path.Combine(Path.GetTempPath(), (Assembly.GetEntryAssembly()?.GetName().Name ?? "CALTADEX") + ".log");

        public static void write(string message)
        {
            lock (gate)
                File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
        }

        /// <summary>
        /// Runs the action; an exception it throws is logged and thrown on to the caller.
        /// </summary>
        public static void writeExceptions(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                write(e.ToString());
                throw;
            }
        }
    }
}
