/*
 * Reads an unencrypted file through ReadLibrary, first parsing text tokens and then a 32-bit
 * integer that BitConverter appended as binary. The second test reopens the same file and checks
 * that a Position or Seek set after reopening controls the next ReadChar.
 */
using System.IO;
using System.Text;
using ObveVel.libDecryptLibraryNet;
using Xunit;

namespace ObveVel.libDecryptLibraryNet.Tests
{
  public class ReadLibraryTests
  {
    [Fact]
    public void PlainFileReadsBackWhatWasWritten()
    {
      string path = Path.GetTempFileName();
      // The text is exactly 16 bytes: "SPECTRUM" 8, two spaces 2, "42" 2, "3.5" 3 and the newline
      // 1.
      File.WriteAllBytes(path, Encoding.ASCII.GetBytes("SPECTRUM 42 3.5\n"));
      using (var append = new FileStream(path, FileMode.Append))
        append.Write(System.BitConverter.GetBytes(7), 0, 4);

      // Windows' default code page has one byte a character; Mono's default is UTF-8.
      var library = new ReadLibrary { FileEncoding = Encoding.ASCII, FileCulture = System.Globalization.CultureInfo.InvariantCulture };
      Assert.True(library.Open(path));
      Assert.False(library.IsEncrypted);
      Assert.Equal(-1, library.PartsAllowed);
      Assert.Equal("SPECTRUM", library.ReadWord());
      Assert.Equal(42, library.ReadInt());
      Assert.Equal(3.5, library.ReadDouble());
      // Offset 16 lands just past the text, on the four appended bytes of 7.
      library.Seek(16, SeekOrigin.Begin);
      Assert.Equal(7, library.ReadIntB32());
      // 16 text bytes plus 4 integer bytes, 20 in all, leave nothing to read.
      Assert.True(library.EOF);
      library.Close();
      File.Delete(path);
    }

    [Fact]
    public void ReopenedFileReadsAtPositionSetBeforeFirstRead()
    {
      string path = Path.GetTempFileName();
      File.WriteAllBytes(path, Encoding.ASCII.GetBytes("0123456789"));

      var library = new ReadLibrary { FileEncoding = Encoding.ASCII };
      Assert.True(library.Open(path));
      Assert.Equal('0', library.ReadChar());
      // Opening again after one read must not keep the old position, or the reads below would
      // return the wrong characters.
      Assert.True(library.Open(path));
      library.Position = 4;
      Assert.Equal('4', library.ReadChar());
      Assert.True(library.Open(path));
      library.Seek(6, SeekOrigin.Begin);
      Assert.Equal('6', library.ReadChar());
      library.Close();
      File.Delete(path);
    }
  }
}
