/*
 * Main window view-model. It gathers the sub-view-models and the commands that the main view binds
 * to. The popup flag, the measurement VM and the main view raise property-changed notifications,
 * and only when their value actually changes. The command properties are plain settable
 * properties. They stay null until they are assigned, and replacing one later does not notify the
 * view.
 */
using ElvoTra.Base;
using ElvoTra.ParticleScout.FindParticles;
using ElvoTra.COM;
using System.Windows.Controls;
using ElvoTra.ParticleScout.Measurement;
using ElvoTra.ParticleScout.ImportExport.Export;
using ElvoTra.TrueMatch.Contracts;
using ElvoTra.ParticleScout.TrueMatch;
using ElvoTra.ParticleScout.ElvoTraControl;
using ElvoTra.ParticleScout.ParticleManager;

namespace ElvoTra.ParticleScout
{
	public class ParticleScoutMainVM : VMBase
	{
        /// <summary>
        /// These three are get-only and created with the VM, so bindings to them never see null or
        /// a replaced instance.
        /// </summary>
        public DisplayOptionsVM DisplayOptions { get; } = new DisplayOptionsVM();
        public NavigationActionsVM NavigationActionsVM { get; } = new NavigationActionsVM();
        public ProjectFileInfoVM ProjectFileInfoVM { get; } = new ProjectFileInfoVM();

        public ActionCommand ShowMeasurementPointFinderCommandDEVELOP { get; set; }
        public ActionCommand ExportZeissCommand { get; set; }
        public ActionCommand SaveParticleProjectCommand { get; set; }
        public ActionCommand SaveParticleProjectAsCommand { get; set; }

        public ActionCommand SaveImageToFileCommand { get; set; }
        public ActionCommand SaveImageToWIPFileCommand { get; set; }

        public ActionCommand LoadMaskFromFileCommand { get; set; }

        public ParticleManagerActionsVM ParticleManagerActionsVM { get; set; } = new ParticleManagerActionsVM();
        public TrueMatchVM TrueMatchVM { get; set; } = new TrueMatchVM();

        private bool displayOptionsPopupOpen;
        public bool DisplayOptionsPopupOpen
        {
            get { return displayOptionsPopupOpen; }
            set
            {
                // The equality check skips notification when the same value is set again, which
                // avoids redundant binding updates.
                if (displayOptionsPopupOpen != value)
                {
                    displayOptionsPopupOpen = value;
                    PropChanged(nameof(DisplayOptionsPopupOpen));
                }
            }
        }

        private MeasurementVM measurementVMOrNull;
        /// <summary>
        /// May be null. Setting a different instance notifies bindings, so the view can swap the
        /// measurement panel.
        /// </summary>
        public MeasurementVM MeasurementVMOrNull
        {
            get { return measurementVMOrNull; }
            set
            {
                if (measurementVMOrNull != value)
                {
                    measurementVMOrNull = value;
                    PropChanged(nameof(MeasurementVMOrNull));
                }
            }
        }

        public FindParticlesVM FindParticlesVM { get; set; }
        public ExportVM ExportVM { get; set; }

        private MainView mainView;

        public MainView MainView
        {
            get { return mainView; }
            set
            {
                if (mainView != value)
                {
                    mainView = value;
                    PropChanged(nameof(MainView));
                }
            }
        }

        /// <summary>
        /// Read fresh from the developer flags on each access, with no change notification. A flag
        /// change at runtime shows only when the binding re-reads.
        /// </summary>
        public bool DevelopVisible
        {
            get { return DeveloperFlags.IsDevelop(); }
        }
    }

    /// <summary>
    /// Plain holder for the Back and Use Results commands. They have no notifications, so they must
    /// be assigned before the view binds.
    /// </summary>
    public class NavigationActionsVM
    { 
        public ActionCommand BackCommand { get; set; }
        public ActionCommand UseResultsCommand { get; set; }
    }
}
