using System;
using System.IO;

namespace ElvoTra.Base.Persistence.PersistenceBinary
{
    /// <summary>
    /// Tells the current binary format (BinaryLoadSaver) from the old one
    /// (BinaryLoadSaver_OldVersion1_UsedByParticleScout_V52), which is a .NET BinaryFormatter
    /// stream.
    /// </summary>
    public static class BinaryLoadSaverVersion
    {
        public const string Identification = "ElvoTra Binary Persistence";
        public const int CurrentVersion = 2;

        /// <summary>
        /// True if the stream starts with a BinaryFormatter header: record type 0, root and header
        /// IDs, then format version 1.0. The stream position is left where it was.
        /// </summary>
        public static bool IsOldVersion(Stream aStream)
        {
            var start = aStream.Position;
            try
            {
                var header = new byte[17];
                var read = aStream.Read(header, 0, header.Length);
                return read == header.Length && header[0] == 0
                    && BitConverter.ToInt32(header, 9) == 1 && BitConverter.ToInt32(header, 13) == 0;
            }
            finally
            {
                aStream.Position = start;
            }
        }
    }
}
