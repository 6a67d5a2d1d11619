/*
 * Holds the view models of the mask, filter and viewer parts and exposes which find-particles step
 * is active, raising a change notification only when the step value actually differs.
 */
using ElvoTra.Base;
using ElvoTra.ParticleScout.FindParticles.CreateMask;
using ElvoTra.ParticleScout.FindParticles.ParticleFilter;

namespace ElvoTra.ParticleScout.FindParticles
{
    public class FindParticlesVM : VMBase
    {
        public MaskCalculatorVM CreateMaskVM { get; }
        public ParticleFilterVM ParticleFilterVM { get; }
        public FindParticlesImageViewerVM FindParticlesImageViewerVM { get; }

        private FindParticlesStep currentStep = FindParticlesStep.Undefined;

        public FindParticlesVM(MaskCalculatorVM aCreateMaskVM, ParticleFilterVM aParticleFilterVM, FindParticlesImageViewerVM aFindParticlesImageViewerVM)
        {
            CreateMaskVM = aCreateMaskVM;
            ParticleFilterVM = aParticleFilterVM;
            this.FindParticlesImageViewerVM = aFindParticlesImageViewerVM;
        }

        public FindParticlesStep CurrentStep
        {
            get => this.currentStep;
            set
            {
                if (currentStep != value)
                {
                    this.currentStep = value;
                    PropChanged(nameof(CurrentStep));
                }
            }
        }

        /// <summary>
        /// Goes through the CurrentStep setter, so a change notification is still raised whenever
        /// the value differs.
        /// </summary>
        internal void SetStepSilent(FindParticlesStep step)
        {
            this.CurrentStep = step;
        }
    }
}
