/*
 * Tests the HDF5 Raman database resolved from a Windsor container. It creates a file with one
 * sample and two spectrum kinds, reopens it, and reads samples, spectra and typed properties back.
 * It also checks that a file that is no database is refused, that stored properties survive a
 * commit after the property setters throw, and that concurrent calls run one at a time. Each test
 * uses its own temporary path, deleted in Dispose together with the container. One test writes the
 * property dataset with the raw HDF5 library instead of the database API.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Castle.Windsor;
using ElvoTra.Base;
using ElvoTra.HDF5Database;
using ElvoTra.TrueMatch;
using ElvoTra.TrueMatch.Contracts;
using HDF.PInvoke;
using Xunit;

namespace ElvoTra.HDF5Database.Tests
{
  public class HDF5DatabaseTests : IDisposable
  {
    private readonly WindsorContainer container = new WindsorContainer();
    private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".h5");

    public HDF5DatabaseTests()
    {
      // Registers the HDF5 database under the key Resolve asks for.
      container.Install(new HDF5WindsorInstaller());
    }

    public void Dispose()
    {
      container.Dispose();
      File.Delete(path);
    }

    private IModifiableRamanDatabase Resolve()
    {
      // Resolved by the installer's key as IDatabaseFile and cast, so one object serves both the
      // file and the sample interfaces.
      return (IModifiableRamanDatabase)container.Resolve<IDatabaseFile>(HDF5WindsorInstaller.HDF5DatabaseFileString);
    }

    /// <summary>
    /// Creates the file at the test path and stores the spectrum twice in one sample: as
    /// equidistant search spectrum and, converted by EquidistantHelper, as arbitrary-spaced
    /// original. The database comes back still open.
    /// </summary>
    private IModifiableRamanDatabase CreateWithSample(Guid aDatabaseId, Guid aSampleId, EquidistantRamanSpectrum aSpectrum)
    {
      var database = Resolve();
      ((IDatabaseFile)database).CreateDatabaseFile(path, aDatabaseId, "Minerals");
      var sample = database.AddSample(aSampleId, "Quartz");
      sample.AddSpectralData(aSpectrum, DatabaseSpectrumKind.EquidistantSearchSpectrum);
      sample.AddSpectralData(EquidistantHelper.CreateArbitrarySpacedRamanSpectrum(aSpectrum), DatabaseSpectrumKind.ArbitrarySpacedOriginalSpectrum);
      return database;
    }

    [Fact]
    public void SamplesSpectraAndPropertiesAreReadBackAfterReopening()
    {
      Guid databaseId = Guid.NewGuid(), sampleId = Guid.NewGuid();
      var spectrum = EquidistantHelper.GetDummy();
      // Leaving this using block disposes the first instance before a newly resolved one opens the
      // same path.
      using (var created = (IDatabaseFile)CreateWithSample(databaseId, sampleId, spectrum))
      {
        // The modifier collects values of three types, and CommitChanges writes them.
        var properties = ((IModifiableRamanDatabase)created).GetModifiableSample(new DatabaseIdentifier { SampleID = sampleId }).GetPropertyModifier();
        properties.SetProperty("Origin", "Brazil");
        properties.SetProperty("Grade", 3);
        properties.SetProperty("Purity", 0.1);
        properties.CommitChanges();
      }

      var database = Resolve();
      ((IDatabaseFile)database).OpenDatabaseFile(path, true);
      Assert.Equal("Minerals", database.DatabaseInfo.DatabaseName);
      Assert.Equal("Quartz", database.GetAllSamples().Single().SampleInfo.SampleName);
      // An unknown sample id gives null, not an exception.
      Assert.Null(database.GetSampleByIDOrNull(Guid.NewGuid()));

      var equidistant = (EquidistantRamanSpectrum)database.GetRamanData(DatabaseSpectrumKind.EquidistantSearchSpectrum).Single();
      Assert.Equal(spectrum.YData, equidistant.YData);
      Assert.Equal(spectrum.TransWavenumbers.StepX, equidistant.TransWavenumbers.StepX);
      // Every spectrum identifier carries database, sample and spectrum ids, and all three must
      // match what was created.
      Assert.Equal(new[] { databaseId, sampleId, spectrum.Identifier.SpectrumID }, new[] { equidistant.Identifier.DatabaseID, equidistant.Identifier.SampleID, equidistant.Identifier.SpectrumID });

      var sample = database.GetSampleByIDOrNull(sampleId);
      var arbitrary = (ArbitrarySpacedRamanSpectrumDB)sample.GetSpectrumByID(spectrum.Identifier.SpectrumID).GetSpectralDataOrNull(DatabaseSpectrumKind.ArbitrarySpacedOriginalSpectrum);
      Assert.Equal(EquidistantHelper.CreateArbitrarySpacedRamanSpectrum(spectrum).XDataNanometer, arbitrary.XDataNanometer);
      Assert.Equal(532, arbitrary.ExcitationWavelength);

      var reader = sample.GetPropertyReader();
      Assert.Equal("Brazil", reader.GetProperty<string>("Origin"));
      Assert.Equal(3, reader.GetProperty<int>("Grade"));
      Assert.Equal(0.1, reader.GetProperty<double>("Purity"));

      // Removing the only sample leaves the list empty.
      database.RemoveSample(sampleId);
      Assert.Empty(database.GetAllSamples());
    }

    [Fact]
    public void AFileThatIsNoDatabaseIsRefused()
    {
      // Plain text at the path; opening must fail with the database's own exception type.
      File.WriteAllText(path, "not a database");
      Assert.Throws<OpenHDF5DatabaseException>(() => ((IDatabaseFile)Resolve()).OpenDatabaseFile(path, false));
    }

    /// <summary>
    /// Writes a one-dimensional dataset of variable-length UTF-8 strings. Each value is copied to a
    /// NUL-terminated byte array and pinned, and H5D.write reads a pinned array of their addresses,
    /// so the handles are freed only after the write. The zero arguments select the whole memory
    /// and file space with default transfer properties.
    /// </summary>
    private static void writeStrings(long aFileId, string aPath, params string[] aValues)
    {
      var type = H5T.create(H5T.class_t.STRING, H5T.VARIABLE);
      H5T.set_cset(type, H5T.cset_t.UTF8);
      var space = H5S.create_simple(1, new[] { (ulong)aValues.Length }, null);
      var dataSet = H5D.create(aFileId, aPath, type, space);
      var strings = aValues.Select(x => GCHandle.Alloc(Encoding.UTF8.GetBytes(x + "\0"), GCHandleType.Pinned)).ToArray();
      var pointers = GCHandle.Alloc(strings.Select(x => x.AddrOfPinnedObject()).ToArray(), GCHandleType.Pinned);
      H5D.write(dataSet, type, 0, 0, 0, pointers.AddrOfPinnedObject());
      pointers.Free();
      foreach (var x in strings)
        x.Free();
      H5D.close(dataSet);
      H5S.close(space);
      H5T.close(type);
    }

    [Fact]
    public void PropertiesThatFailToLoadAreNotOverwrittenByACommit()
    {
      var fileId = H5F.create(path, H5F.ACC_TRUNC);
      try
      {
        // Two entries in key, type and value form; the second is typed System.Decimal.
        writeStrings(fileId, "/Properties", "<k:Origin><t:System.String><v:Brazil>", "<k:Grade><t:System.Decimal><v:3>");
        // Accessor on the dataset just written; the test keeps the file open itself.
        var properties = new HDF5DataBaseCustomPropertiesAccessor_HDFPInvoke(fileId, false, "/Properties");

        // The test expects every SetProperty to throw, the repeated call too, and the commit
        // afterwards to leave the dataset at its two stored entries.
        Assert.ThrowsAny<Exception>(() => properties.SetProperty("Purity", 0.1));
        Assert.ThrowsAny<Exception>(() => properties.SetProperty("Purity", 0.1));
        properties.CommitChanges();

        var dataSet = H5D.open(fileId, "/Properties");
        var space = H5D.get_space(dataSet);
        Assert.Equal(2, H5S.get_simple_extent_npoints(space));
        H5S.close(space);
        H5D.close(dataSet);
      }
      finally
      {
        // Closed in finally so a failed assertion does not leave the file open.
        H5F.close(fileId);
      }
    }

    /// <summary>
    /// Report signals that a call has reached progress reporting and then blocks until the test
    /// releases it, holding that call halfway through its work.
    /// </summary>
    private class BlockingProgress : IProgress<IProgressReportPercentage>
    {
      public readonly ManualResetEventSlim Entered = new ManualResetEventSlim(), Release = new ManualResetEventSlim();

      public void Report(IProgressReportPercentage value)
      {
        Entered.Set();
        Release.Wait();
      }
    }

    [Fact]
    public void ConcurrentCallsAreSerialized()
    {
      var database = CreateWithSample(Guid.NewGuid(), Guid.NewGuid(), EquidistantHelper.GetDummy());
      var progress = new BlockingProgress();
      var first = Task.Run(() => database.GetAllSamples(progress));
      // From here the first call is held inside GetAllSamples.
      progress.Entered.Wait();

      var second = Task.Run(() => database.GetRamanData(DatabaseSpectrumKind.EquidistantSearchSpectrum));
      // While the first call is held, the second must still be waiting after 300 ms; that is the
      // serialisation under test.
      Assert.False(second.Wait(300));
      // After release both calls finish, each finding the one sample or spectrum.
      progress.Release.Set();
      Assert.Single(second.Result);
      Assert.Single(first.Result);
    }
  }
}
