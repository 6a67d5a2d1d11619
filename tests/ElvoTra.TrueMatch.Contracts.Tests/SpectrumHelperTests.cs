/*
 * Checks conversions between equidistant and arbitrary-spaced Raman spectra: a straight line in
 * wavenumbers is resampled to arbitrary spacing and back, and must keep its point count, x values,
 * identifier and shape. Two more tests check that converting a stored spectrum keeps its database
 * identifier, and that identifiers with the same three IDs are equal and hash alike.
 */
using System;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;
using Xunit;

namespace ElvoTra.TrueMatch.Contracts.Tests
{
  public class SpectrumHelperTests
  {
    [Fact]
    public void EquidistantAndArbitrarySpacedConvertIntoEachOther()
    {
      // A straight line in wavenumbers stays one through both resamplings.
      Func<double, float> line = wn => (float)(2 + 0.01 * wn);
      // Start 100 and step 20 give the x values 100, 120, … 880 1/cm for the 40 y values built
      // next, so index 1 is 120, as the nanometer check below expects.
      var trans = new LinearStepsTransformation(100, 20);
      var yData = Enumerable.Range(0, 40).Select(i => line(100 + 20 * i)).ToArray();
      var equidistant = new EquidistantRamanSpectrum(DatabaseIdentifier.CreateNew(), "line", 532, yData, trans);

      ArbitrarySpacedRamanSpectrumDB arbitrary = EquidistantHelper.CreateArbitrarySpacedRamanSpectrum(equidistant);
      Assert.Equal(40, arbitrary.NumValues);
      Assert.Equal(WavenumberConverter.WavenumberToNanometer(120, 532), arbitrary.XDataNanometer[1], 9);
      Assert.Equal(yData[1], arbitrary.YData[1], 4);

      EquidistantRamanSpectrum back = ArbitrarySpacedHelper.CreateEquidistantRamanSpectrum(arbitrary);
      Assert.Equal(equidistant.Identifier.SpectrumID, back.Identifier.SpectrumID);
      // Resampling back may trim or shift the ends, so only ranges are checked: the start within
      // 100 to 200 and the last x within 700 to 880.
      Assert.InRange(back.TransWavenumbers.StartX, 100 - 1e-6, 200);
      Assert.InRange(back.LastXWavenumbers, 700, 880 + 1e-6);
      double[] x = EquidistantHelper.GetXDataWavenumbers(back);
      // Since the data is linear, every resampled point must still lie on the line at its own x,
      // to three decimals.
      for (int i = 0; i < back.NumValues; i++)
        Assert.Equal(line(x[i]), back.YData[i], 3);
    }

    [Fact]
    public void AStoredSpectrumKeepsItsIdentifierInItsSearchForm()
    {
      var identifier = DatabaseIdentifier.CreateNew(Guid.NewGuid(), Guid.NewGuid());
      var wavelengths = Enumerable.Range(0, 40).Select(i => WavenumberConverter.WavenumberToNanometer(100 + 20 * i, 532)).ToArray();
      // Forty wavenumbers from 100 to 880 1/cm at 532 nm excitation, converted to nanometers, each
      // with intensity 1.
      var stored = new ArbitrarySpacedRamanSpectrumDB(identifier, "stored", 532, wavelengths, Enumerable.Repeat(1f, 40).ToArray());

      Assert.Equal(identifier, ArbitrarySpacedHelper.CreateEquidistantRamanSpectrum(stored).Identifier);
    }

    [Fact]
    public void DatabaseIdentifiersCompareByValue()
    {
      var a = DatabaseIdentifier.CreateNew(Guid.NewGuid(), Guid.NewGuid());
      // Same three IDs, built by the initializer and not by CreateNew, so equality must come from
      // the values.
      var b = new DatabaseIdentifier { DatabaseID = a.DatabaseID, SampleID = a.SampleID, SpectrumID = a.SpectrumID };
      Assert.Equal(a, b);
      Assert.Equal(a.GetHashCode(), b.GetHashCode());
      // Changing only SpectrumID is enough to make the two unequal.
      b.SpectrumID = Guid.NewGuid();
      Assert.NotEqual(a, b);
    }
  }
}
