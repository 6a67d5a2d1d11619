/*
 * Runs one measurement pass over a sorted particle list and raises OnSpectrumMeasured for each
 * particle, from a thread pool thread. The settings are verified and locked first. After that come
 * PrepareMeasurement, one acquisition per position, FinishMeasurement and Unlock, with
 * MeasurementRunning true throughout. A developer flag replaces the hardware with dummy spectra.
 * When a position yields several spectra, they are combined into one by optional cosmic ray
 * removal and averaging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Measurement.PositionListSort;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.Measurement
{
    class MeasurementWithState
    {
        private readonly CRRConfiguration crrConfiguration;
        private readonly SpectrumMeasurement spectrumMeasurement;

        public MeasurementWithState(SpectrumMeasurementDependencies aDependencies, CRRConfiguration aCRRConfiguration)
        {
            crrConfiguration = aCRRConfiguration;
            spectrumMeasurement = new SpectrumMeasurement(aDependencies);
        }

        /// <summary>
        /// Becomes true only after the lock succeeds, and false only after Unlock.
        /// </summary>
        public bool MeasurementRunning { get; private set; }
        /// <summary>
        /// Subscribers are called on a worker thread and must marshal to the UI themselves.
        /// </summary>
        public event Action<ParticleAndResult> OnSpectrumMeasured;

        public async Task StartMeasurement(SpectrumMeasurementSettings aMeasurementSettings, ISortedParticleList aSortedParticleList, IProgress<IProgressReportPercentage> aProgress, CancellationToken ct)
        {
            Logger.LogWithCall();
            try
            {
                spectrumMeasurement.VerifyParameterValid(aMeasurementSettings);
                spectrumMeasurement.Lock(aMeasurementSettings);
            }
            catch(Exception e)
            {
                // The failure is shown here and not rethrown, so the caller's await finishes
                // normally.
                DialogHelper.ShowWarning("Unable to start the measurement.\n" + e.Message, "ElvoTra Warning");
                return;                 //! In this state, spectrumMeasurement.Unlock() must not be called, as the lock in the spectrumMeasurement wasn't held
            }

            // One progress step per particle in the sorted list.
            var stepReporter = new ProgressReportSteps(aSortedParticleList.Count, aProgress);

            try
            {
                MeasurementRunning = true;

                try
                {
                    if (DeveloperFlags.ParticleScout.Measurement_CreateRandomSpectraFast)
                    {
                        await Task.Run(() =>
                        {
                            try
                            {
                                var particleEnumerator = aSortedParticleList.GetEnumerator();
                                while (particleEnumerator.MoveNext())
                                {
                                    // Cancellation is checked before each particle. It is caught
                                    // below, so the caller sees a normal return.
                                    ct.ThrowIfCancellationRequested();
                                    // Builds a dummy spectrum of 1024 points named after the
                                    // particle, with a zero position and no autofocus.
                                    var spectrum = ArbitrarySpacedHelper.CreateDummy(1024, "Particle " + particleEnumerator.Current.Particle.Name);
                                    var result = new ParticleAndResult(particleEnumerator.Current.Particle, spectrum, new Data.RealPositionMicrons(0, 0, 0), new MeasurementInfo(new COM.Sequencer.SingleSpectrum.SpectraAcquisitionInfo("", 0, 0, "", ""), new AutofocusResultWithMessage(AutofocusResult.NoAutofocusUsed, null)));
                                    stepReporter.AddToCurrentStep(1);
                                    OnSpectrumMeasured?.Invoke(result);
                                }
                            }
                            catch (OperationCanceledException) { /* regular cancellation */ }
                        });
                    }
                    else
                    {
                        await Task.Run(async () =>
                        {
                            try
                            {
                                var particleEnumerator = aSortedParticleList.GetEnumerator();
                                try
                                {
                                    await spectrumMeasurement.PrepareMeasurement(ct);
                                    // Each MoveNext of the sorted list is awaited on the thread
                                    // pool.
                                    while (await Task.Run(() => { return particleEnumerator.MoveNext(); }))
                                    {
                                        var measurementResult = await spectrumMeasurement.AcquireSpectrumOnPosition(particleEnumerator.Current.MeasurementPosition, new ProgressTextVM(), ct);
                                        ArbitrarySpacedRamanSpectrumDB singleCRRSpectrum = null;
                                        // A failed sequencer result throws here. FinishMeasurement
                                        // still runs, and the exception reaches the caller unless
                                        // it is a cancellation.
                                        measurementResult.Spectrum.SequencerExecutionResult.ThrowIfFailed();
                                        // With no spectrum available, a result with a null
                                        // spectrum is still reported, so the particle counts as
                                        // measured.
                                        if (measurementResult.IsSpectrumAvailable)
                                        {
                                            var spectrumName = SpectrumHelper.CreateSpectrumNameFromParticleName(particleEnumerator.Current.Particle.Name);
                                            var spectraConverted = SpectrumHelper.ConvertToArbitrarySpaced(measurementResult.Spectrum, spectrumName);

                                            singleCRRSpectrum = spectraConverted.First();
                                            int numberOfMeasuredSpectra = spectraConverted.Count();
                                            // A single spectrum is used as it is; two or more are
                                            // combined.
                                            if (numberOfMeasuredSpectra > 1)
                                            {
                                                singleCRRSpectrum = calculateCRRAndAverageSpectrum(spectraConverted, crrConfiguration);
                                            }
                                        }

                                        var measurementInfo = new MeasurementInfo(measurementResult.Spectrum.AcquisitionInfo, measurementResult.AutofocusResult);
                                        var result = new ParticleAndResult(particleEnumerator.Current.Particle, singleCRRSpectrum, measurementResult.Position, measurementInfo);
                                        OnSpectrumMeasured?.Invoke(result);
                                        stepReporter.AddToCurrentStep(1);
                                    }
                                }
                                finally
                                {
                                    // Uses CancellationToken.None so finishing is not skipped
                                    // after a cancelled run.
                                    await spectrumMeasurement.FinishMeasurement(CancellationToken.None);
                                }
                            }
                            catch (OperationCanceledException) { /* regular cancellation */ }
                        });
                    }
                }
                finally
                {
                    // Reached only after Lock succeeded, which the early return above guarantees.
                    spectrumMeasurement.Unlock();
                }
            }
            finally
            {
                MeasurementRunning = false;
            }
        }

        private static ArbitrarySpacedRamanSpectrumDB calculateCRRAndAverageSpectrum(IEnumerable<ArbitrarySpacedRamanSpectrumDB> aSpectraConverted, CRRConfiguration aCRRConfiguration)
        {
            // One Y-value array per spectrum. They are averaged below, after cosmic ray removal if
            // it is turned on.
            var arraysOfAllSpectra = aSpectraConverted.Select(x => x.YData).ToList();

            var spectraCopy = aSpectraConverted.ToList();
            if (aCRRConfiguration.UseCRR)
            {
                var crrResult = CosmicRayRemovalForSpectrumList.Calculate(arraysOfAllSpectra, aCRRConfiguration.CRRSettings);

                for (int j = 0; j < spectraCopy.Count; j++)
                {
                    // Each raw array is replaced by its interpolated cosmic-ray-free version, with
                    // indexes matching the input order.
                    arraysOfAllSpectra[j] = crrResult.InterpolatedSpectra[j];
                }
            }

            var averageArray = AverageArrayHelper.CalculateAverage(arraysOfAllSpectra);
            var firstSpectrum = spectraCopy[0];

            // Caption, excitation wavelength and X axis come from the first spectrum, so all
            // inputs are assumed to share one axis. The result gets a new database identifier.
            var spectrum = new ArbitrarySpacedRamanSpectrumDB(DatabaseIdentifier.CreateNew(), firstSpectrum.Caption,
                firstSpectrum.ExcitationWavelength, firstSpectrum.XDataNanometer.ToArray(), averageArray);
            return spectrum;
        }
    }
}
