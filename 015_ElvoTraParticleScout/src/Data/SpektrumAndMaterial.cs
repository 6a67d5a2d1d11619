/*
 * Plain containers for one particle measurement: the spectrum, where it was taken, the assigned
 * material and derived spectrum properties. SpectrumAndMaterial is freely settable and any part
 * may be null, which the export code checks; the other two types are immutable after construction.
 */
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.Data
{
    public class SpectrumAndMaterial
    {
        public ArbitrarySpacedRamanSpectrumDB Spectrum { get; set; }

        public RealPositionMicrons MeasurementPosition { get; set; }

        public Material Material { get; set; }

        public SpectrumProperties SpectrumProperties { get; set; }
    }

    public class SpectrumProperties
    {
        /// <summary>
        /// The signal is optional, so SpectrumSignalOrNull may be null while the saturation flag is
        /// always set.
        /// </summary>
        public SpectrumProperties(bool aIsOversaturated, SpectrumSignal aSpectrumSignal = null)
        {
            IsOversaturated = aIsOversaturated;
            SpectrumSignalOrNull = aSpectrumSignal;
        }

        public bool IsOversaturated { get; }

        public SpectrumSignal SpectrumSignalOrNull { get; }
    }

    public class SpectrumSignal
    {
        public SpectrumSignal(double aTotalRamanSignal, double aTotalFluorescenceSignal)
        {
            RamanSignal = aTotalRamanSignal;
            FluorescenceSignal = aTotalFluorescenceSignal;
        }

        public double RamanSignal { get; }

        public double FluorescenceSignal { get; }
    }
}
