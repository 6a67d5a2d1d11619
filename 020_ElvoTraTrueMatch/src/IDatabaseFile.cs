/*
 * Disposable handle that opens an existing database file, read-only or read-write, or creates a
 * new one with an id and a name.
 */
using System;

namespace ElvoTra.TrueMatch
{
    public interface IDatabaseFile : IDisposable
    {
        bool IsModifiable { get; }

        void OpenDatabaseFile(string aFilePath, bool ReadWrite);
        void CreateDatabaseFile(string aFilePath, Guid aDatabaseId, string aDatabaseName);
    }
}
