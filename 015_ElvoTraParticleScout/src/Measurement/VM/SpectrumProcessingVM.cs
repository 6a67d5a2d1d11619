/*
 * Binds the cosmic ray removal settings of a CRRConfiguration to five parameter objects: one flag
 * and four numeric values. Each parameter is created with a range and a default. The constructor
 * then overwrites that value with the configuration's current setting and attaches a lambda that
 * writes every later change straight back into the same configuration.
 */
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Measurement.VM
{
    public  class SpectrumProcessingVM : VMBase
    {
        private readonly CRRConfiguration configuration;

        /// <summary>
        /// These defaults (true, 16, 32, 10 and 1) hold only until the constructor copies the
        /// configuration values over them.
        /// </summary>
        public BoolParameter UseCRR { get; } = new BoolParameter("Use Cosmic Ray Removal", defaultValue: true);
        public IntParameter MedianFilterSizeForOffsetSubtraction { get; } = new IntParameter("Offset Subtraction Filter Size", 1, 100, aInitialValue: 16);
        public IntParameter MedianFilterSizeForNoiseEstimation { get; } = new IntParameter("Noise Estimation Filter Size", 1, 100, aInitialValue: 32);
        public FloatParameter NoiseFactor { get; } = new FloatParameter("Noise Factor", 0.001f, 100000f, aInitialValue: 10);
        public FloatParameter NeighborNoiseFactor { get; } = new FloatParameter("Neighbor Noise Factor", 0.001f, 100000f, aInitialValue: 1f);

        public SpectrumProcessingVM(CRRConfiguration aConfiguration)
        {
            this.configuration = aConfiguration;

            this.UseCRR.Value = this.configuration.UseCRR;
            // Subscribing after the value is copied in means loading from the configuration cannot
            // cause a write-back into it; each of the five parameters uses this order.
            this.UseCRR.OnParameterChanged += () => this.configuration.UseCRR = this.UseCRR.Value;

            this.MedianFilterSizeForOffsetSubtraction.Value = this.configuration.CRRSettings.MedianFilterSizeForOffsetSubtraction;
            this.MedianFilterSizeForOffsetSubtraction.OnParameterChanged += () => this.configuration.CRRSettings.MedianFilterSizeForOffsetSubtraction = this.MedianFilterSizeForOffsetSubtraction.Value;

            this.MedianFilterSizeForNoiseEstimation.Value = this.configuration.CRRSettings.MedianFilterSizeForNoiseEstimation;
            this.MedianFilterSizeForNoiseEstimation.OnParameterChanged += () => this.configuration.CRRSettings.MedianFilterSizeForNoiseEstimation = this.MedianFilterSizeForNoiseEstimation.Value;

            this.NoiseFactor.Value = this.configuration.CRRSettings.NoiseFactor;
            this.NoiseFactor.OnParameterChanged += () => this.configuration.CRRSettings.NoiseFactor = this.NoiseFactor.Value;

            this.NeighborNoiseFactor.Value = this.configuration.CRRSettings.NeighborNoiseFactor;
            this.NeighborNoiseFactor.OnParameterChanged += () => this.configuration.CRRSettings.NeighborNoiseFactor = this.NeighborNoiseFactor.Value;
        }
    }
}
