/*
 * Init takes a project file name and directory. AddFile passes a stream to a callback that writes
 * one file, optionally under a subfolder, and Close finishes.
 */
using System;
using System.IO;

namespace ElvoTra.ParticleScout.ZeissImportExport
{
    public interface IFileSystemSaver
    {
        void Init(string projectFileName, string directory);

        void AddFile(string fileName, string subFolderOrNull, Action<Stream> addToStreamAction);

        void Close();
    }
}
