/*
 * Replays spectra from a file instead of measuring them. The spectra are loaded once in the
 * constructor. Each measurement returns the next spectrum and wraps around at the end. All other
 * sequencer operations do nothing or always succeed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.Base.Persistence.SpectrumImporter;
using ElvoTra.COM.Sequencer;
using ElvoTra.COM.Sequencer.SingleSpectrum;

namespace ElvoTra.ParticleScout.ElvoTraControl
{
    public class SingleSpectrumSequencerDummy2 : ISingleSpectrumSequencer
    {
        private readonly List<string> dummySpectraOrNull;
        /// <summary>
        /// Index of the next spectrum to return. It is always in the range 0 to Count-1.
        /// </summary>
        private int aCounter;
        
        public SingleSpectrumSequencerDummy2()
        {
            // Spectra load only when both the dummy flag and a file name are set. Otherwise the
            // list stays null and every measurement throws. A configured but missing file throws
            // here, at construction.
            if (DeveloperFlags.ParticleScout.UseDummiesIfElvoTraControlNotAvailable)
            {
                var dummyFile = DeveloperFlags.ParticleScout.Measurement_DummySpectraFileName;
                if (dummyFile != null)
                {
                    DeveloperFlags.ThrowIfFileNotExists(dummyFile);
                    dummySpectraOrNull = ElvoTraASCIIFileSplitter.SplitSpectraFromFile(dummyFile);
                }
            }
        }

        public bool Lock()
        {
            return true;
        }

        public async Task<SpectraAsStringWithAcquisitionInfo> MeasureSingleSpectrumGetResult(CancellationToken ct)
        {
            // Fails on each call, not at construction, when no spectra were loaded or the file
            // held none.
            if (dummySpectraOrNull == null || dummySpectraOrNull.Count == 0)
                throw new Exception("Dummy Spectra Sequencer has no spectra, use \"UseDummiesIfElvoTraControlNotAvailable\" and\n\"Measurement_DummySpectraFileName\"");

            // Acquisition info is made of empty strings and zeros, and every result is marked
            // Finished.
            var dummyAcqData = new SpectraAcquisitionInfo("", 0, 0, "", "");
            var result = new SpectraAsStringWithAcquisitionInfo(dummySpectraOrNull[aCounter], dummyAcqData, SequencerExecutionResult.Finished);

            // Cycles through the spectra. With 3 spectra the calls return indices 0, 1, 2, 0, 1
            // and so on.
            aCounter++;
            if (aCounter == dummySpectraOrNull.Count)
                aCounter = 0;

            return await Task.FromResult(result);
        }

        public Task MeasureSingleSpectrumSaveInElvoTraControl(CancellationToken ct)
        {
            return Task.CompletedTask;
        }

        public void SetParameters(SilentSingleSpectrumSettings settings)
        {
        }

        public void Unlock()
        {
        }
    }
}
