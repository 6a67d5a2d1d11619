using System;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.ParticleManager.SpectrumPropertyCalculator;
using ElvoTra.TrueMatch.Contracts;
using ElvoTra.Base.Tests;
using Xunit;

namespace ElvoTra.ParticleScout.Tests
{
    public class SpectrumPropertiesTests
    {
        // The calculator's view model holds a graph viewer, which needs WPF.
        [WpfFact]
        public void CalculatorSplitsTheSpectrumIntoRamanAndFluorescenceSignal()
        {
            // A sloped background (the fluorescence) 1000 + 0.1 per 1/cm, with one narrow Raman band of
            // height 3000 at 1500 1/cm; every 2 1/cm from 0 to 4000.
            var wavenumbers = Enumerable.Range(0, 2001).Select(i => i * 2.0).ToArray();
            var intensities = wavenumbers.Select(x => (float)(1000 + 0.1 * x + 3000 * Math.Exp(-(x - 1500) * (x - 1500) / 32.0))).ToArray();
            var particle = new Particle("1");
            particle.SetSpectrum(new ArbitrarySpacedRamanSpectrumDB(DatabaseIdentifier.CreateNew(), "s", 532, wavenumbers.Select(x => WavenumberConverter.WavenumberToNanometer(x, 532)).ToArray(), intensities));

            new Calculator(new[] { particle, new Particle("without spectrum") });

            var values = Calculator.VM.ResultString.Split('\n').Select(x => double.Parse(x.Split(':')[1], System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            Assert.False(Calculator.VM.IsError);
            // The band's area over the 1851 points of the signal range (300 to 4000 1/cm).
            Assert.InRange(values[0], 0.9 * 3000 * 4 * Math.Sqrt(2 * Math.PI) / 2 / 1851, 1.2 * 3000 * 4 * Math.Sqrt(2 * Math.PI) / 2 / 1851);
            // The mean background in the signal range above the spectrum's minimum (1000).
            Assert.InRange(values[1], 0.9 * 215, 1.1 * 215);
        }
    }
}
