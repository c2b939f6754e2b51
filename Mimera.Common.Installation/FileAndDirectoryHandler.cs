using System.IO;
using System.Linq;

namespace Mimera.Common.Installation
{
    /// <summary>File and folder chores of the installers.</summary>
    public static class FileAndDirectoryHandler
    {
        /// <summary>The most recently written file that matches, or null when there is none or no folder.</summary>
        public static FileInfo GetNewestFile(DirectoryInfo directory, string searchPattern, SearchOption searchOption)
        {
            if (directory == null || !directory.Exists)
            {
                return null;
            }

            return directory.GetFiles(searchPattern, searchOption).OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault();
        }

        /// <summary>Clears read-only and other attributes of every file in the folder and its subfolders.</summary>
        public static void SetFileAttributeToNormalInDirectory(string directory)
        {
            foreach (string file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
        }

        /// <summary>
        /// Copies the file to the target; when the target exists, to the first free name
        /// "name_1.ext", "name_2.ext", ... beside it. Returns the name written.
        /// </summary>
        public static string FileCopyWithRenameIfAlreadyExists(string sourceFile, string targetFile)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(targetFile));
            string name = Path.GetFileNameWithoutExtension(targetFile);
            string extension = Path.GetExtension(targetFile);
            string newFile = targetFile;
            for (int i = 1; File.Exists(newFile); i++)
            {
                newFile = Path.Combine(directory, name + "_" + i + extension);
            }

            Directory.CreateDirectory(directory);
            File.Copy(sourceFile, newFile);
            return newFile;
        }

        /// <summary>Deletes the folder with all it holds, read-only files included.</summary>
        public static void DeleteDirectory(string directory)
        {
            SetFileAttributeToNormalInDirectory(directory);
            Directory.Delete(directory, true);
        }
    }
}
