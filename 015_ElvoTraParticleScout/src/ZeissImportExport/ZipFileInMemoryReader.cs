/*
 * Reads named entries from a zip archive through IFileSystemReader. Init must be called before
 * ReadFile; it opens the file and keeps it open for the reader's lifetime. ReadFile builds the
 * path as sub-folder, "/" and name and matches it exactly against each entry's full name. A
 * missing entry raises an exception. Dispose closes the archive and the file, then forces a
 * garbage collection.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.ZeissImportExport
{
    public class ZipFileInMemoryReader : IFileSystemReader, IDisposable
    {
        private ZipArchive archiv;
        private FileStream file;

        void IFileSystemReader.Init(string filePath)
        {
            file = File.OpenRead(filePath);
            archiv = new ZipArchive(file, ZipArchiveMode.Read);
        }

        Stream IFileSystemReader.ReadFile(string fileName, string subFolderOrNull)
        {
            string fileNameWithPath = "";
            // Zip entry names use forward slashes whatever the platform's separator is, so "/" is
            // appended directly.
            if (subFolderOrNull != null)
                fileNameWithPath = subFolderOrNull + "/";
            fileNameWithPath += fileName;
            var entry = archiv.Entries.Where(x => x.FullName == fileNameWithPath).SingleOrNull();
            if (entry == null)
                throw new Exception("File: " + fileNameWithPath + " not found");

            return entry.Open();
        }

        public void Dispose()
        {
            // The archive is disposed before the file stream it reads from.
            archiv?.Dispose();
            file?.Dispose();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
