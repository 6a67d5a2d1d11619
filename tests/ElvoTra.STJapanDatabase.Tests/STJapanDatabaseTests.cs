using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using ElvoTra.STJapanDatabase;
using ElvoTra.TrueMatch;
using ElvoTra.TrueMatch.Contracts;
using ObveVel.libDecryptLibraryNet;
using Xunit;

namespace ElvoTra.STJapanDatabase.Tests
{
  public class STJapanDatabaseTests : IDisposable
  {
    /// <summary>
    /// The assertions tie bit 0x2 to Aldehydes and bit 0x4 to Alcohols.
    /// </summary>
    private static readonly Guid Aldehydes = new Guid("E0BE3A33-AD45-4E6C-8438-C245F0DEC490"), Alcohols = new Guid("E3B3138B-5AA8-4D33-A999-1E9DA3B8DD1B");
    private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    private readonly WindsorContainer container = new WindsorContainer();
    /// <summary>
    /// The companion files share this base name, with the extensions spct, peak, info and chst.
    /// </summary>
    private string LibraryPath => Path.Combine(folder, "raman.main");

    public void Dispose()
    {
      container.Dispose();
      Directory.Delete(folder, true);
    }

    /// <summary>
    /// Writes a plain (unencrypted) library in the layout of the file structs: entry A in the
    /// category of bit 0x2, entry B in that of bit 0x4; y values 0 at both ends are trimmed.
    /// </summary>
    private void WriteLibrary()
    {
      var entries = new[] { (Mask: 0x2UL, Name: "A", Y: new[] { 0f, 1f, 2f, 0f }), (Mask: 0x4UL, Name: "B", Y: new[] { 3f, 4f, 5f, 6f }) };
      byte[] U(uint v) => BitConverter.GetBytes(v);
      byte[] F(float v) => BitConverter.GetBytes(v);
      // The mask is written with its bytes reversed, while every other number is in BitConverter's
      // byte order.
      byte[] M(ulong m) => Enumerable.Reverse(BitConverter.GetBytes(m)).ToArray();
      void Write(Stream s, params byte[][] parts) => parts.ToList().ForEach(p => s.Write(p, 0, p.Length));
      var files = new[] { "spct", "peak", "info", "chst" }.ToDictionary(e => e, e => new MemoryStream());
      foreach (var file in files.Values)
        Write(file, new byte[8], U(1), U(2));
      var main = new MemoryStream();
      // The entry table follows this header. Each entry row holds the mask and the current lengths
      // of the four companion files, which are the offsets of the records written right after it.
      Write(main, new byte[8], U(1), new byte[160], U(0), U(0), U(2));
      for (uint i = 0; i < entries.Length; i++)
      {
        var e = entries[i];
        byte[] info = Encoding.UTF8.GetBytes($"ST_JAPAN_ID_1={i}\nST_JAPAN_ID_2=1\nNAME={e.Name}\n");
        Write(main, M(e.Mask), U((uint)files["spct"].Length), U((uint)files["peak"].Length), U((uint)files["info"].Length), U((uint)files["chst"].Length));
        // A spectrum record holds the mask, the excitation 532, the first x 100, the step 2, the
        // count and the y values. Trimming A's leading 0 moves its start to 102 and leaves the
        // values 1 and 2.
        Write(files["spct"], M(e.Mask), F(532), F(100), F(2), U((uint)e.Y.Length), e.Y.SelectMany(F).ToArray());
        Write(files["peak"], M(e.Mask), U(0));
        Write(files["info"], M(e.Mask), U(0), U((uint)info.Length), info);
        Write(files["chst"], M(e.Mask), U(0), U(0));
      }
      File.WriteAllBytes(LibraryPath, main.ToArray());
      foreach (var file in files)
        File.WriteAllBytes(Path.ChangeExtension(LibraryPath, file.Key), file.Value.ToArray());
    }

    private IRamanDatabase Open()
    {
      // The installer comes after any registration a test made beforehand, so in Windsor the first
      // registered Stream, the test's own, is used.
      container.Install(new STJapanWindsorInstaller());
      WriteLibrary();
      var database = container.Resolve<IDatabaseFile>("STJapanDatabaseFile");
      database.OpenDatabaseFile(LibraryPath, false);
      return (IRamanDatabase)database;
    }

    [Fact]
    public void WithoutLicensedPartsTheLibraryOpensButShowsNothing()
    {
      var database = Open();
      // The database name is the file name without its extension, "raman".
      Assert.Equal(new StructuredDataStoreInformation("ST-JAPAN SPECTRAL DATABASE", "raman", "1"), ((IStructuredDataStore)database).GetStoreInformation());
      Assert.Equal("raman", database.DatabaseInfo.DatabaseName);
      // With only the installer's components, no category, spectrum or sample is accessible.
      Assert.Empty(database.GetSampleCategoriesAndCount());
      Assert.Empty(database.GetRamanData(DatabaseSpectrumKind.EquidistantSearchSpectrum));
      Assert.Empty(database.GetAllSamples());
    }

    /// <summary>
    /// The library's stream, granting the parts of Mask in place of the licence.
    /// </summary>
    public class PartsGrantingStream : STJapanDecryptionStream, IAccessMaskProvider
    {
      /// <summary>
      /// Static because the container builds the stream and cannot be handed a value; set it before
      /// Open.
      /// </summary>
      public static ulong Mask;

      public PartsGrantingStream(string path, ReadLibrary aLibrary) : base(path, aLibrary)
      { }

      /// <summary>
      /// This only hides the base method, but the class names IAccessMaskProvider itself, so calls
      /// through that interface reach this one.
      /// </summary>
      public new ulong ProvideAccessMask() => Mask;
    }

    [Theory]
    [InlineData(0x2UL, new[] { "A" })]
    [InlineData(0x6UL, new[] { "A", "B" })]
    public void SpectraAndCategoriesFollowTheAccessMaskAndTheFilter(ulong aAccessMask, string[] aAccessible)
    {
      PartsGrantingStream.Mask = aAccessMask;
      // Transient, so each resolve builds a new stream that reads the current Mask.
      container.Register(Component.For<Stream>().ImplementedBy<PartsGrantingStream>().LifestyleTransient());
      var database = Open();

      // Counts the categories that hold exactly one accessible spectrum.
      Assert.Equal(aAccessible.Length, database.GetSampleCategoriesAndCount().Count(c => c.Count == 1));
      var spectra = database.GetRamanData(DatabaseSpectrumKind.EquidistantSearchSpectrum).Cast<EquidistantRamanSpectrum>().OrderBy(s => s.Caption).ToList();
      Assert.Equal(aAccessible, spectra.Select(s => s.Caption));
      Assert.Equal(new[] { 1f, 2f }, spectra[0].YData);
      Assert.Equal(102, spectra[0].TransWavenumbers.StartX);
      Assert.Equal(new[] { Aldehydes }, spectra[0].SampleCategories);
      var sample = database.GetSampleByIDOrNull(spectra[0].Identifier.SampleID);
      Assert.Equal("A", sample.GetPropertyReader().GetProperty<string>("NAME"));
      // The original spectrum is trimmed the same way, to 2 values.
      Assert.Equal(2, ((ArbitrarySpacedRamanSpectrumDB)sample.GetSpectra().Single().GetSpectralDataOrNull(DatabaseSpectrumKind.ArbitrarySpacedOriginalSpectrum)).NumValues);

      database.ApplySampleCategoryFilter(new List<Guid> { Alcohols });
      // Filtering to Alcohols leaves only B, and only when B is accessible.
      Assert.Equal(aAccessible.Contains("B") ? 1 : 0, database.GetAllSamples().Count);
    }

    /// <summary>
    /// A stream that, like the library's decryption stream may, hands out fewer bytes per read
    /// than asked for.
    /// </summary>
    private class ChunkedStream : MemoryStream
    {
      public ChunkedStream(byte[] aData) : base(aData)
      { }

      /// <summary>
      /// At most 5 bytes per read, so 4-byte fields straddle chunk borders and the reader has to
      /// loop until it has every byte it asked for.
      /// </summary>
      public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 5));
    }

    [Fact]
    public void ASpectrumIsReadWholeFromAStreamThatReadsInChunks()
    {
      var y = new[] { 1f, 2f, 3f, 4f, 5f };
      // The same record layout as in the spct file: 8 mask bytes, excitation, first x, step, count
      // and y values, read from offset 0.
      var bytes = new byte[8].Concat(BitConverter.GetBytes(532f)).Concat(BitConverter.GetBytes(100f)).Concat(BitConverter.GetBytes(2f))
        .Concat(BitConverter.GetBytes((uint)y.Length)).Concat(y.SelectMany(BitConverter.GetBytes)).ToArray();

      var spectrum = STJapanSpectrumStruct.ReadFromStreamAtOffset(new ChunkedStream(bytes), 0);

      Assert.Equal(532f, spectrum.ExcitationWavelength);
      Assert.Equal(100f, spectrum.FirstX);
      Assert.Equal(y, spectrum.YValues);
    }

    [Fact]
    public void RevokedAccessFilesAndWritingAreRefused()
    {
      var database = (IDatabaseFile)Open();
      Assert.Throws<NotSupportedException>(() => database.CreateDatabaseFile(Path.Combine(folder, "new.main"), Guid.NewGuid(), "new"));
      // Opening with true as the second argument is refused.
      Assert.Throws<ArgumentException>(() => container.Resolve<IDatabaseFile>("STJapanDatabaseFile").OpenDatabaseFile(LibraryPath, true));

      // An empty file with this name beside the library makes the following open throw, even
      // though the earlier opens succeeded.
      File.WriteAllText(Path.Combine(folder, "312974692_raman.stx"), "");
      Assert.Throws<AccessDongleDeniedException>(() => container.Resolve<IDatabaseFile>("STJapanDatabaseFile").OpenDatabaseFile(LibraryPath, false));
    }
  }
}
