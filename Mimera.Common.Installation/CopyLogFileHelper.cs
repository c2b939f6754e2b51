using System;
using System.IO;

namespace Mimera.Common.Installation
{
    /// <summary>
    /// The log-copy helper program (CpLgf.exe), carried in this assembly as a resource: it waits
    /// for the installer process to end and then copies the MSI log into the log folder.
    /// </summary>
    public static class CopyLogFileHelper
    {
        const string ExeFileName = "CpLgf.exe";

        public static string ProcessName()
        {
            return Path.GetFileNameWithoutExtension(ExeFileName);
        }

        /// <summary>
        /// Writes the helper program into the folder, replacing any earlier copy unless
        /// keepExistingFile is set, and returns its full name. A failed write is only logged.
        /// </summary>
        public static string CreateCpLgfFileInFolder(string folder, bool keepExistingFile)
        {
            string fileName = Path.Combine(folder, ExeFileName);
            if (keepExistingFile && File.Exists(fileName))
            {
                return fileName;
            }

            try
            {
                Directory.CreateDirectory(folder);
                using (Stream resource = typeof(CopyLogFileHelper).Assembly.GetManifestResourceStream(ExeFileName))
                using (FileStream file = File.Create(fileName))
                {
                    resource.CopyTo(file);
                }
            }
            catch (Exception e)
            {
                LogFile.Out("ERROR: Could not write " + fileName + ": " + e.Message, LogFile.DebugLineType.Error);
            }

            return fileName;
        }
    }
}
