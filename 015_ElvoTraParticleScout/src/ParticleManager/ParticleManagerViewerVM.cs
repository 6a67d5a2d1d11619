using ElvoTra.Base;
using ElvoTra.ParticleScout.ImageViewer;

namespace ElvoTra.ParticleScout.ParticleManager
{
    /// <summary>
    /// The layers of the particle manager's image viewer and the command that moves the stage to the
    /// cross hair, which needs a sample positioner.
    /// </summary>
    public class ParticleManagerViewerVM : VMBase
    {
        private bool samplePositionerAvailable;

        public ParticleManagerViewerVM(DisplayAdaptedImageListVM aDisplayAdaptedImageListVM)
        {
            DisplayAdaptedImageListVM = aDisplayAdaptedImageListVM;
        }

        public DisplayAdaptedImageListVM DisplayAdaptedImageListVM { get; }

        public ActionCommand MoveToCrossHairCommand { get; set; }

        public bool SamplePositionerAvailable { get => samplePositionerAvailable; set { samplePositionerAvailable = value; PropChanged(); } }
    }
}
