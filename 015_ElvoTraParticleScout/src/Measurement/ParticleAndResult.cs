/*
 * Pairs a particle with the outcome of measuring it: the spectrum (null if none was acquired), the
 * stage position where it was measured, and the acquisition and autofocus details. Instances are
 * created by MeasurementWithState and collected by MeasurementModel.
 */
using ElvoTra.ParticleScout.Data;
using ElvoTra.TrueMatch.Contracts;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Measurement.VM;
using ElvoTra.COM.Sequencer.SingleSpectrum;

namespace ElvoTra.ParticleScout.Measurement
{
    internal class ParticleAndResult
    {
        public ParticleAndResult(Particle aParticle, ArbitrarySpacedRamanSpectrumDB aSpectrumOrNull, RealPositionMicrons aPosition, MeasurementInfo aMeasurementInfo)
        {
            Particle = aParticle;
            SpectrumOrNull = aSpectrumOrNull;
            Position = aPosition;
            MeasurementInfo = aMeasurementInfo;
        }
        public Particle Particle { get; }
        /// <summary>
        /// A null spectrum means the particle was visited but gave no spectrum;
        /// AttachSpectraToParticles skips it.
        /// </summary>
        public ArbitrarySpacedRamanSpectrumDB SpectrumOrNull { get; }
        public RealPositionMicrons Position { get; }
        public MeasurementInfo MeasurementInfo { get; }
    }
}
