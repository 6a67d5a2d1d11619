/*
 * Init takes a file path; ReadFile returns named files as streams, optionally from a subfolder.
 */
using System.IO;

namespace ElvoTra.ParticleScout.ZeissImportExport
{
    public interface IFileSystemReader
    {
        void Init(string filePath);

        Stream ReadFile(string fileName, string subFolderOrNull);
    }
}
