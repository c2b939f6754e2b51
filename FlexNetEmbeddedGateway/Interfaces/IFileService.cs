/*
 * File operations: async read to bytes, sync write of bytes, directory creation, and zipping
 * request files.
 */
using System.Threading.Tasks;

namespace FlexNetEmbeddedGateway.Interfaces
{
    public interface IFileService
    {
        Task<byte[]> ReadFileDataAsync(string fileName);
        void WriteDataToFile(string filePath, byte[] data);
        void ZipCapabilityRequestFiles(string filePath);
        void CreateDirectoryToSaveFiles(string filePath);
    }
}
