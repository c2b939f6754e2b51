/*
 * Filled by CheckInstallFilesHandlerSynch: each listed entry lands in exactly one of the first
 * three lists; unlisted installed files go to AddedFiles.
 */
using System.Collections.Generic;

namespace Mimera.Common.Installation.IntegrityCheck
{
    /// <summary>The installed files sorted by the integrity check.</summary>
    public class CheckFilesResult
    {
        public List<FileInfoEx> IdenticalFiles { get; } = new List<FileInfoEx>();

        public List<FileInfoEx> DifferFiles { get; } = new List<FileInfoEx>();

        /// <summary>
        /// Holds expected paths under the first folder, since these files do not exist.
        /// </summary>
        public List<FileInfoEx> MissingFiles { get; } = new List<FileInfoEx>();

        public List<FileInfoEx> AddedFiles { get; } = new List<FileInfoEx>();
    }
}
