using FlexNetEmbeddedGateway.Interfaces;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace FlexNetEmbeddedGateway.Common.Utilities
{
    /// <summary>
    /// Reads and writes the request and response files.
    /// </summary>
    public class FileService : IFileService
    {
        public async Task<byte[]> ReadFileDataAsync(string fileName)
        {
            return await File.ReadAllBytesAsync(fileName);
        }

        public void WriteDataToFile(string filePath, byte[] data)
        {
            File.WriteAllBytes(filePath, data);
        }

        /// <summary>
        /// Zips the files of the request folder into a .zip beside it.
        /// </summary>
        public void ZipCapabilityRequestFiles(string filePath)
        {
            string zipPath = filePath.TrimEnd(Path.DirectorySeparatorChar) + ".zip";
            File.Delete(zipPath);
            ZipFile.CreateFromDirectory(filePath, zipPath);
        }

        public void CreateDirectoryToSaveFiles(string filePath)
        {
            Directory.CreateDirectory(filePath);
        }
    }
}
