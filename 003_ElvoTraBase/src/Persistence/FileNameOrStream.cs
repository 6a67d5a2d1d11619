using System.IO;

namespace ElvoTra.Base.Persistence
{
    /// <summary>
    /// Where a configuration is loaded from or saved to: a file or a stream.
    /// </summary>
    public abstract class FileNameOrStream
    {
        /// <summary>
        /// Names the source in error messages.
        /// </summary>
        public abstract string StringForError { get; }
    }

    public class FileNameValue : FileNameOrStream
    {
        public FileNameValue(string aFileName)
        {
            FileName = aFileName;
        }

        public string FileName { get; }

        public override string StringForError => "\"" + FileName + "\"";
    }

    public class StreamValue : FileNameOrStream
    {
        public StreamValue(Stream aStream)
        {
            Stream = aStream;
        }

        public Stream Stream { get; }

        public override string StringForError => "(Stream)";
    }
}
