using System;
using System.IO;
using System.Linq;

namespace CALTADEX.Windows
{
    /// <summary>
    /// A folder for files shared by every user and service of the machine.
    /// </summary>
    public class FileLocation
    {
        public string folder { get; }

        FileLocation(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// The folder under the machine's common application data, created if missing.
        /// </summary>
        public static FileLocation sharedFolder(string[] parts)
        {
            var path = Path.Combine(new[] { Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) }.Concat(parts).ToArray());
            Directory.CreateDirectory(path);
            return new FileLocation(path);
        }

        /// <summary>
        /// The full path of a file in this folder, created empty if missing.
        /// </summary>
        public string touch(string name)
        {
            var path = Path.Combine(folder, name);
            if (!File.Exists(path))
                File.WriteAllText(path, "");
            return path;
        }
    }
}
