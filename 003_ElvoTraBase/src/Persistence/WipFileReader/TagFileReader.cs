// Very light .wip reader for reading metadata of .wip files

using System;

namespace ElvoTra.Base.Persistence.WipFileReader
{
    public class TagFileReader : IDisposable
    {
        /// <summary>
        /// Set only by the file-name constructor, which opens the stream itself; a stream passed in
        /// by the caller is left open by Close.
        /// </summary>
        private readonly bool disposeStream;
        private readonly System.IO.Stream tagStream;
        /// <summary>
        /// The file starts with 8 identification bytes, so the root tag header begins at offset 8.
        /// </summary>
        private const int identificationLength = 8;
        private bool isDisposed;

        public TagFileReader(string aFileName, bool ShareRead = true)
        {
            disposeStream = true;
            tagStream = System.IO.File.Open(aFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read,
                ShareRead ? System.IO.FileShare.Read : System.IO.FileShare.None);
            Identification = readIdentification(tagStream);
            // Only the root header is read here; sub tags are read lazily later through the same
            // stream, so it must stay open while tags are used.
            RootTag = new TagInfo(tagStream, identificationLength);
        }

        /// <summary>
        /// The stream must be seekable and readable, since every read sets its Position.
        /// </summary>
        public TagFileReader(System.IO.Stream aStream)
        {
            tagStream = aStream;
            Identification = readIdentification(tagStream);
            RootTag = new TagInfo(tagStream, identificationLength);
        }

        public string Identification { get; }
        public TagInfo RootTag { get; }

        private static string readIdentification(System.IO.Stream aTagStream)
        {
            var buffer = StreamHelper.ReadStreamPart(aTagStream, 0, identificationLength, "Identification");

            var identification = System.Text.Encoding.ASCII.GetString(buffer);
            return identification;
        }

        public void Close()
        {
            if (isDisposed)
            {
                return;
            }
            if (disposeStream)
            {
                tagStream.Close();
            }
            isDisposed = true;
        }

        /// <summary>
        /// Dispose and Close end the same way, and repeated calls do nothing after the first.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }
            Close();
        }
    }


    public class TagFileReadException : Exception
    {
        public TagFileReadException(string aMessage) : base(aMessage)
        {
        }
    }
}
