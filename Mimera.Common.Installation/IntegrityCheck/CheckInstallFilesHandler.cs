using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Mimera.Common.Installation.IntegrityCheck
{
    /// <summary>
    /// The integrity-check file (.chf), a UTF-8 text file: a line "RootPath=folder;folder" naming
    /// the folders the files were taken from, then one line per file, its path relative to the
    /// root folder, a tab, and the SHA-256 hash of its content in hexadecimal.
    /// </summary>
    public static class CheckInstallFilesHandler
    {
        internal const string RootPathKey = "RootPath=";
        const char Delimiter = ';';

        /// <summary>The folders joined with ';', the form of the RootPath line.</summary>
        public static string ListToDelimitString(List<string> items)
        {
            return items == null ? "" : string.Join(Delimiter.ToString(), items);
        }

        /// <summary>Rewrites the RootPath line of the file (adds one on top when it has none).</summary>
        public static void UpdateRootPath(string integrityCheckFile, string rootPath)
        {
            List<string> lines = File.ReadAllLines(integrityCheckFile, Encoding.UTF8).ToList();
            int index = lines.FindIndex(l => l.StartsWith(RootPathKey, StringComparison.Ordinal));
            if (index < 0)
            {
                lines.Insert(0, RootPathKey + rootPath);
            }
            else
            {
                lines[index] = RootPathKey + rootPath;
            }

            File.WriteAllLines(integrityCheckFile, lines, new UTF8Encoding(false));
        }

        /// <summary>The file's entries: relative path and hash, in the file's order.</summary>
        internal static List<KeyValuePair<string, string>> ReadEntries(string integrityCheckFile)
        {
            var entries = new List<KeyValuePair<string, string>>();
            foreach (string line in File.ReadAllLines(integrityCheckFile, Encoding.UTF8))
            {
                int tab = line.LastIndexOf('\t');
                if (line.StartsWith(RootPathKey, StringComparison.Ordinal) || tab <= 0)
                {
                    continue;
                }

                entries.Add(new KeyValuePair<string, string>(line.Substring(0, tab), line.Substring(tab + 1).Trim()));
            }

            return entries;
        }

        internal static string ComputeHash(string file)
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream stream = File.OpenRead(file))
            {
                return string.Concat(sha.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
        }
    }
}
