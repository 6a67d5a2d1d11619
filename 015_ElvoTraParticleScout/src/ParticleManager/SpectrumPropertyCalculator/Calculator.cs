/*
 * Drives the spectrum property calculation. A new instance keeps only particles with spectra,
 * becomes the target of the static VM's change events, and recomputes the preview for the selected
 * particle whenever a setting changes. CalculateAllShowProgress then processes every kept particle
 * in parallel under a progress dialog and stores the resulting SpectrumProperties on each
 * particle's first spectrum entry. Oversaturated spectra are stored with the oversaturated flag
 * and no signal, while other failures end the run and go to handleException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.ParticleManager;
using ElvoTra.ParticleScout.ParticleManager.SpectrumPropertyCalculator;

namespace ElvoTra.ParticleScout.ParticleManager.SpectrumPropertyCalculator
{
    internal partial class Calculator
    {
        #region Data

        /// <summary>
        /// Pairs x and y arrays of equal length and throws on a mismatch. Callers pass wavenumber x
        /// values despite the parameter name.
        /// </summary>
        private class SpectrumAndXData
        {
            public SpectrumAndXData(double[] aXDataNanometer, float[] aYData)
            {
                if (aXDataNanometer.Length != aYData.Length)
                {
                    throw new ArgumentException("XData Length != yData Length");
                }
                XData = aXDataNanometer;
                YData = aYData;
                Size = YData.Length;
            }

            public double[] XData { get; }
            public float[] YData { get; }
            public int Size { get; }
        }

        /// <summary>
        /// Filled once in the constructor and never empty afterwards.
        /// </summary>
        private readonly Particle[] particles;

        #endregion


        #region Calculate Signals

        /// <summary>
        /// Only OversaturatedException is absorbed here. RangeNotValidException and any other error
        /// propagate out of the per-particle loop.
        /// </summary>
        private static void calculateForParticle(Particle p)
        {
            SpectrumAndXData iSpectrum = getParticleSpectrum(p);
            SpectrumProperties iProps;
            try
            {
                SpectrumSignal signal = calculateSpectrumSignal(iSpectrum);
                iProps = new SpectrumProperties(false, signal);
            }
            catch (OversaturatedException)
            {
                iProps = new SpectrumProperties(true, null);
            }
            // Replaces any properties from an earlier run.
            p.FirstSpectrumAndMaterial.SpectrumProperties = iProps;
        }

        private static SpectrumAndXData getParticleSpectrum(Particle p)
        {
            // The conditional access still leaves spectrum null when there is no first entry, so
            // both callers pass only particles kept by the HasSpectrum filter.
            var spectrum = p.FirstSpectrumAndMaterial?.Spectrum;
            var wavnumberYandXData = WavenumberConverter.NanometerToWavenumberTakeOnlyCorrectWavenumbers(spectrum.YData, spectrum.XDataNanometer, spectrum.ExcitationWavelength);
            return new SpectrumAndXData(wavnumberYandXData.XDataWavenumber, wavnumberYandXData.YData);
        }

        /// <summary>
        /// Range errors become a warning dialog, cancellation is ignored, and every other exception
        /// is rethrown to the caller.
        /// </summary>
        private static void handleException(Exception e)
        {
            if (e is RangeNotValidException)
            {
                DialogHelper.ShowWarning("Could not calculate results:\n\n" + e.Message);
            }
            else if (e is OperationCanceledException)
            {
                // OK
            }
            else
            {
                throw e;
            }
        }
        #endregion

        #region VM and View Stuff


        /// <summary>
        /// Static, so settings persist between dialog openings. A single OnChanged handler
        /// forwards to the most recently constructed calculator.
        /// </summary>
        public static readonly CalculatorVM VM = new CalculatorVM();

        /// <summary>
        /// The most recently constructed calculator, to which the static VM's change handler
        /// forwards.
        /// </summary>
        private static Calculator current;

        /// <summary>
        /// Runs once per type, so exactly one handler is attached to the shared VM, however many
        /// calculators are created.
        /// </summary>
        static Calculator()
        {
            VM.OnChanged += () => current?.updatePreview();
        }
        #endregion
        #region Construction


        public Calculator(IEnumerable<Particle> aParticles)
        {
            particles = aParticles.Where(x => x.HasSpectrum).ToArray();
            if (particles.Length < 1)
            {
                throw new ArgumentException("No Particles with Spectrum");
            }
            // The particle number is 1-based, so the range is set before the value to keep 1
            // valid.
            VM.SelectedParticleNumber.SetMinMax(1, particles.Length);
            VM.SelectedParticleNumber.Value = 1;
            // Later VM changes reach this instance from here on. The explicit call below draws its
            // first preview.
            current = this;

            updatePreview();
        }
        #endregion

        #region Methoden

        #region Private Methoden

        private void updatePreview()
        {
            // Converts the 1-based selection to an array index.
            var particle = particles[VM.SelectedParticleNumber.Value - 1];
            VM.SelectedParticleName = particle.Name;

            // Called outside the try block, so its errors are not turned into a preview error
            // message.
            SpectrumAndXData spectrum = getParticleSpectrum(particle);
            try
            {
                // The raw spectrum is set before the calculation, so it stays visible when the
                // calculation fails.
                VM.GraphSpectrum.Spectrum = new SpectrumWithCaption(spectrum.YData, spectrum.XData);
                SpectrumSignal signal = calculateSpectrumSignal(spectrum, VM);
                VM.ResultString = createResultString(signal);
                VM.IsError = false;

            }
            catch (SpectrumCalculationException e)
            {
                // Covers oversaturation and range errors. The derived graphs are cleared so no
                // curves from a previous particle remain.
                VM.IsError = true;
                VM.ResultString = e.Message;
                VM.GraphRollingCircleOffset.Spectrum = null;
                VM.GraphSignalOffset.Spectrum = null;
                VM.GraphRamanSignal.Spectrum = null;
            }
        }

        private static string createResultString(SpectrumSignal aSignal)
        {
            // Invariant F2 gives two decimals with a dot, e.g. 3.14159 prints as 3.14.
            return "Raman Signal: " + aSignal.RamanSignal.ToStringInvariant("F2") + "\nFluorescence Signal: " + aSignal.FluorescenceSignal.ToStringInvariant("F2");
        }
        #endregion

        #region Public Methoden

        internal void CalculateAllShowProgress()
        {
            Logger.LogWithCall(particles.Length + " Particles");
            try
            {
                ProgressHelper.ShowRunTask("Calculating Spectrum Properties", (aProgress) =>
                {
                    var cts = aProgress.GetOrCreateCTS();
                    // One step per particle, added before that particle is processed.
                    var progSteps = new ProgressReportSteps(particles.Length, aProgress.Percentage);
                    // Runs particles in parallel with the progress cancellation token. Each call
                    // writes only to its own particle and reads the static VM without writing to
                    // it.
                    particles.AsElvoTraParallel(cts.Token).ForEach(p =>
                   {
                       progSteps.AddToCurrentStep(1);
                       calculateForParticle(p);

                   }
                    );
                });

                // Shown only when no exception escapes the run.
                DialogHelper.ShowInformation("Calculation Done.");
            }
            catch (AggregateException e)
            {
                // Only the first inner exception is examined and handled.
                handleException(e.InnerExceptions[0]);
            }
            catch (Exception e)
            {
                handleException(e);
            }
        }
        #endregion

        #endregion
    }
}
