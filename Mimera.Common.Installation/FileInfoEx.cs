using System.IO;

namespace Mimera.Common.Installation
{
    /// <summary>A file named by the integrity check; the file need not exist.</summary>
    public class FileInfoEx
    {
        public FileInfoEx(string fullName)
        {
            Name = Path.GetFileName(fullName);
            DirectoryName = Path.GetDirectoryName(fullName);
        }

        public string Name { get; }

        public string DirectoryName { get; }
    }
}
