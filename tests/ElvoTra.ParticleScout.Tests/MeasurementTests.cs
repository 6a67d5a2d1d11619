/*
 * Runs a full spectrum measurement on dummy hardware. It writes a spectra file and a developer
 * flags file pointing to it, runs measure in a fresh application domain, and reads back one text
 * line per measured particle. measure wires the dummy components into
 * SpectrumMeasurementDependencies and orders three particles with the nearest-neighbour strategy.
 * It then waits for StartMeasurement and collects each OnSpectrumMeasured result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.COM.MCA.Laser;
using ElvoTra.COM.MCA.MicroscopeState;
using ElvoTra.COM.Positioner;
using ElvoTra.COM.ScanTable;
using ElvoTra.COM.Sequencer;
using ElvoTra.COM.Sequencer.Autofocus;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.ElvoTraControl;
using ElvoTra.ParticleScout.Measurement;
using ElvoTra.ParticleScout.Measurement.PositionListSort;
using Xunit;

namespace ElvoTra.ParticleScout.Tests
{
    public class MeasurementTests
    {
        /// <summary>
        /// Builds one spectrum block of three points whose middle intensity is aHeight and whose
        /// outer ones are 10, so YData[1] tells the spectra apart.
        /// </summary>
        private static string asciiSpectrum(string aTitle, int aHeight) =>
            "[SpectrumHeader]\nTitle = " + aTitle + "\nExcitationWavelength = 532\nSpectrumSize = 3\nXDataKind = 1/cm\n[SpectrumData]\n500 10\n1000 " + aHeight + "\n1500 10\n";

        /// <summary>
        /// The path that runs without the instrument control software: with the developer flags the
        /// single spectrum dummy serves the spectra of a file, the other components are 006's dummies,
        /// the autofocus included.
        /// </summary>
        [Fact]
        public void OnTheDummiesASpectrumIsMeasuredOnEachParticlePositionInTheChosenOrder()
        {
            var spectraFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            // The file holds two spectra: "First" with height 100 and "Second" with height 200.
            File.WriteAllText(spectraFile, "[ELVOTRA_TRUEMATCH_ASCII_HEADER]\n" + asciiSpectrum("First", 100) + asciiSpectrum("Second", 200));
            var flags = ElvoTraDirectories.DeveloperFlagsFileName;
            // The flags folder may not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(flags));
            File.WriteAllLines(flags, new[] { "ParticleScout.UseDummiesIfElvoTraControlNotAvailable=true", "ParticleScout.Measurement_DummySpectraFileName=" + spectraFile });
            // The flags are read once a process, at the first one asked for: a new application domain reads them afresh.
            var domain = AppDomain.CreateDomain("Measurement", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // measure is static, so DoCallBack can run it inside the other domain, and its
                // string array comes back through the domain data.
                domain.DoCallBack(measure);
                // The order is (10, 50) first as the top, then (0, 0), then (50, 0). The heights
                // 100, 200, 100 show the dummy handing out the file's spectra in turn and starting
                // again after the last. The caption carries the particle name, not the spectrum
                // title.
                Assert.Equal(new[] { "Particle (10, 50) at 10 50: 100 Finished", "Particle (0, 0) at 0 0: 200 Finished", "Particle (50, 0) at 50 0: 100 Finished" }, (string[])domain.GetData("results"));
            }
            finally
            {
                // The domain is unloaded before the files it used are deleted.
                AppDomain.Unload(domain);
                File.Delete(flags);
                File.Delete(spectraFile);
            }
        }

        private static void measure()
        {
            // One Z stepper instance goes both to the XY mover and to the dependencies.
            IZStepper zStepper = new ZStepperDummy(false);
            var dependencies = new SpectrumMeasurementDependencies(new GlobalPositionXYMover(new SamplePositionerDummy(), new ScanTableDummy(new ElvoTraControlScanTableDummyVM()), zStepper),
                new SpectralAutofocusDummy(false), zStepper, new SingleSpectrumSequencerDummy2(), new MicroscopeStateControlDummy(false), new LaserControlDummy(), new ManualTrueSurfaceDummy());
            var measurement = new MeasurementWithState(dependencies, new CRRConfiguration());
            var results = new List<ParticleAndResult>();
            // Results are collected in the order the events are raised.
            measurement.OnSpectrumMeasured += results.Add;

            // The particles are given in the reverse of the expected measurement order.
            var particles = new[] { (50, 0), (0, 0), (10, 50) }.Select(p => new Particle(p.ToString()) { VisualCenterPoint = new RealPositionMicrons(p.Item1, p.Item2, 0) });
            var sorted = StrategySelector.GetStrategy(particles.Select(x => new ParticleWithMeasurementPosition(x, x.GetMeasurementPositionOrNull())).ToList(), SortListStrategy.TravelSalesMan);
            // The call blocks on the returned task until the measurement ends.
            measurement.StartMeasurement(new SpectrumMeasurementSettings(), sorted, new Progress<IProgressReportPercentage>(), CancellationToken.None).GetAwaiter().GetResult();

            // Only the flattened strings cross the domain boundary, so each result becomes
            // caption, X, Y, middle intensity and autofocus result.
            AppDomain.CurrentDomain.SetData("results", results.Select(x => $"{x.SpectrumOrNull.Caption} at {x.Position.X} {x.Position.Y}: {x.SpectrumOrNull.YData[1]} {x.MeasurementInfo.AutofocusResult}").ToArray());
        }
    }
}
