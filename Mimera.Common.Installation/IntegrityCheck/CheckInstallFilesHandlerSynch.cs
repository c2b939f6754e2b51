using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Mimera.Common.Installation.IntegrityCheck
{
    /// <summary>Compares installed files with an integrity-check file, on the calling thread.</summary>
    public class CheckInstallFilesHandlerSynch
    {
        /// <summary>
        /// Looks up each file of the integrity-check file in the folders (the first folder that
        /// holds its relative path): identical or differing by hash, or missing. Files in the
        /// folders that the check file does not list are added files.
        /// </summary>
        /// <param name="folders">The installed folders, each standing for the check file's root.</param>
        /// <param name="integrityCheckFile">The .chf file.</param>
        /// <param name="compareHash">Compare content by hash; when false, a present file counts as identical.</param>
        /// <param name="caseSensitive">Compare relative paths case-sensitively.</param>
        /// <param name="skipAddedFiles">Do not look for added files.</param>
        /// <param name="includeSubfolders">Look for added files in subfolders too.</param>
        public CheckFilesResult CheckIntegrityFileToInstalledFiles(List<string> folders, string integrityCheckFile, bool compareHash, bool caseSensitive, bool skipAddedFiles, bool includeSubfolders)
        {
            var result = new CheckFilesResult();
            StringComparer comparer = caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
            var listed = new HashSet<string>(comparer);
            var installed = new List<KeyValuePair<string, string>>();
            foreach (string folder in folders)
            {
                if (Directory.Exists(folder))
                {
                    foreach (string file in Directory.GetFiles(folder, "*", includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                    {
                        installed.Add(new KeyValuePair<string, string>(Normalize(file.Substring(folder.Length)), file));
                    }
                }
            }

            foreach (KeyValuePair<string, string> entry in CheckInstallFilesHandler.ReadEntries(integrityCheckFile))
            {
                string relativePath = Normalize(entry.Key);
                listed.Add(relativePath);
                string file = installed.FirstOrDefault(i => comparer.Equals(i.Key, relativePath)).Value;
                if (file == null)
                {
                    string expected = Path.Combine(folders.FirstOrDefault() ?? "", relativePath.Replace('/', Path.DirectorySeparatorChar));
                    result.MissingFiles.Add(new FileInfoEx(expected));
                }
                else if (compareHash && !CheckInstallFilesHandler.ComputeHash(file).Equals(entry.Value, StringComparison.OrdinalIgnoreCase))
                {
                    result.DifferFiles.Add(new FileInfoEx(file));
                }
                else
                {
                    result.IdenticalFiles.Add(new FileInfoEx(file));
                }
            }

            if (!skipAddedFiles)
            {
                foreach (KeyValuePair<string, string> file in installed.Where(i => !listed.Contains(i.Key)))
                {
                    result.AddedFiles.Add(new FileInfoEx(file.Value));
                }
            }

            return result;
        }

        static string Normalize(string relativePath)
        {
            return relativePath.Replace('\\', '/').Trim('/');
        }
    }
}
