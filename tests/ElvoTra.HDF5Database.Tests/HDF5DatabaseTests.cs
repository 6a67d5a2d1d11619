using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Castle.Windsor;
using ElvoTra.Base;
using ElvoTra.HDF5Database;
using ElvoTra.TrueMatch;
using ElvoTra.TrueMatch.Contracts;
using Xunit;

namespace ElvoTra.HDF5Database.Tests
{
  public class HDF5DatabaseTests : IDisposable
  {
    private readonly WindsorContainer container = new WindsorContainer();
    private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".h5");

    public HDF5DatabaseTests()
    {
      container.Install(new HDF5WindsorInstaller());
    }

    public void Dispose()
    {
      container.Dispose();
      File.Delete(path);
    }

    private IModifiableRamanDatabase Resolve()
    {
      return (IModifiableRamanDatabase)container.Resolve<IDatabaseFile>(HDF5WindsorInstaller.HDF5DatabaseFileString);
    }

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
      using (var created = (IDatabaseFile)CreateWithSample(databaseId, sampleId, spectrum))
      {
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
      Assert.Null(database.GetSampleByIDOrNull(Guid.NewGuid()));

      var equidistant = (EquidistantRamanSpectrum)database.GetRamanData(DatabaseSpectrumKind.EquidistantSearchSpectrum).Single();
      Assert.Equal(spectrum.YData, equidistant.YData);
      Assert.Equal(spectrum.TransWavenumbers.StepX, equidistant.TransWavenumbers.StepX);
      Assert.Equal(new[] { databaseId, sampleId, spectrum.Identifier.SpectrumID }, new[] { equidistant.Identifier.DatabaseID, equidistant.Identifier.SampleID, equidistant.Identifier.SpectrumID });

      var sample = database.GetSampleByIDOrNull(sampleId);
      var arbitrary = (ArbitrarySpacedRamanSpectrumDB)sample.GetSpectrumByID(spectrum.Identifier.SpectrumID).GetSpectralDataOrNull(DatabaseSpectrumKind.ArbitrarySpacedOriginalSpectrum);
      Assert.Equal(EquidistantHelper.CreateArbitrarySpacedRamanSpectrum(spectrum).XDataNanometer, arbitrary.XDataNanometer);
      Assert.Equal(532, arbitrary.ExcitationWavelength);

      var reader = sample.GetPropertyReader();
      Assert.Equal("Brazil", reader.GetProperty<string>("Origin"));
      Assert.Equal(3, reader.GetProperty<int>("Grade"));
      Assert.Equal(0.1, reader.GetProperty<double>("Purity"));

      database.RemoveSample(sampleId);
      Assert.Empty(database.GetAllSamples());
    }

    [Fact]
    public void AFileThatIsNoDatabaseIsRefused()
    {
      File.WriteAllText(path, "not a database");
      Assert.Throws<OpenHDF5DatabaseException>(() => ((IDatabaseFile)Resolve()).OpenDatabaseFile(path, false));
    }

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
      progress.Entered.Wait();

      var second = Task.Run(() => database.GetRamanData(DatabaseSpectrumKind.EquidistantSearchSpectrum));
      Assert.False(second.Wait(300));
      progress.Release.Set();
      Assert.Single(second.Result);
      Assert.Single(first.Result);
    }
  }
}
