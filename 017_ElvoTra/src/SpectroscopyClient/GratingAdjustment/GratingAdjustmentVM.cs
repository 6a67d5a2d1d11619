/*
 * Central view model for grating adjustment. It holds the grating list, the wavelength parameters,
 * order and CCD position values, and references to sub-view-models for UHTS control, fixed-grating
 * lines, the Acton and UHTS checks, the CCD image and spectrum views, and an emission-line quick
 * list. Commands and sub-view-models are settable, so a creator or derived class can assign them.
 * The test dummies do this in their constructors. Each property with a backing field raises
 * PropChanged only when its value actually changes. The plain auto-properties raise nothing.
 */
using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.SpectroscopyClient.CCDCameraImage;
using ElvoTra.SpectroscopyClient.SpectrographCalibration;
using ElvoTra.SpectrographMath;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
    public class GratingAdjustmentVM : VMBase
    {
        private int order;
        /// <summary>
        /// Get-only parameters are created here, so derived classes can fill them in their own
        /// constructors.
        /// </summary>
        public ListParameter<GratingAndGroupVM> Gratings { get; } = new ListParameter<GratingAndGroupVM>("Grating");

        /// <summary>
        /// Generic command that takes a WavelengthVM argument, unlike the parameterless commands
        /// elsewhere here.
        /// </summary>
        public ActionCommand<WavelengthVM> SetWorkingWavelengthCommand { get; set; }

        public DoubleParameter WorkingWavelength { get; } = new DoubleParameter("Working Wavelength [nm]");

        public DoubleParameter CurrentCenterWavelength { get; } = new DoubleParameter("Current Center Wavelength [nm]");

        public DoubleParameter DesiredCenterWavelength { get; } = new DoubleParameter("Desired Center Wavelength [nm]");

        public DoubleParameter WavelengthFromLaserWLAndWavenumber { get; } = new DoubleParameter("Wavelength [nm]");

        public DoubleParameter LaserWavelengthForWavenumberConversion { get; } = new DoubleParameter("Laser Wavelength [nm]");

        public DoubleParameter WavenumberForWavenumberConversion { get; } = new DoubleParameter("Wavenumber [1/cm]");

        public ActionCommand SetWorkingWavelengthFromWavenumberConversion { get; set; }

        public GratingAdjustmentUHTSVM UHTSVM { get; set; }
        public FixedGratingVM FixedGratingVM { get; set; }

        public ActonCheckVM ActonCheckVM { get; set; }

        public UHTSFocusCheckVM UHTSFocusCheckVM { get; set; }

        public UHTSReproducabilityVM UHTSReproducabilityVM { get; set; }

        public ActionCommand MoveToDesiredCenterWavelengthCommand { get; set; }

        public ActionCommand MoveByOrderOrCCDPositionCommand { get; set; }
        /// <summary>
        /// Neither GratingIsMovable nor SupportLicenseAvailable raises PropChanged, so a view sees
        /// only the value present when it reads them; the dummies set them in their constructors.
        /// </summary>
        public bool GratingIsMovable { get; set; }

        public bool SupportLicenseAvailable { get; set; }

        public IEnumerable<WavelengthVM> LaserWavelengths { get; }

        /// <summary>
        /// Order and CCDLMR are plain ints with change notification, unlike CCDLMRBorder, which is
        /// an IntParameter created here.
        /// </summary>
        public int Order { get => order; set { if (order != value) { order = value; PropChanged(nameof(Order)); } } }

        private int ccdLMR;

        /// <summary>
        /// Created with only a name, so its range and starting value are whatever IntParameter
        /// gives such an instance.
        /// </summary>
        public IntParameter CCDLMRBorder { get; } = new IntParameter("CCD Border [pixels]");

        public int CCDLMR { get => ccdLMR; set { if (ccdLMR != value) { ccdLMR = value; PropChanged(nameof(CCDLMR)); } } }

        public ActionCommand ShowCCDImageCommand { get; set; }
        public ActionCommand ShowCCDSpectrumCommand { get; set; }

        public ActionCommand ShowActonCheckCommand { get; set; }

        public ActionCommand ShowUHTSFocusCheckCommand { get; set; }

        /// <summary>
        /// The *IsActive flags are independent booleans, and nothing in this class keeps them
        /// exclusive, so several can be true at once.
        /// </summary>
        private bool ccdImageIsActive;

        public bool CCDImageIsActive { get => ccdImageIsActive; set { if (ccdImageIsActive != value) { ccdImageIsActive = value; PropChanged(nameof(CCDImageIsActive)); } } }

        private bool ccdSpectrumIsActive;

        public bool CCDSpectrumIsActive { get => ccdSpectrumIsActive; set { if (ccdSpectrumIsActive != value) { ccdSpectrumIsActive = value; PropChanged(nameof(CCDSpectrumIsActive)); } } }

        private bool actonCheckIsActive;
        public bool ActonCheckIsActive { get => actonCheckIsActive; set { if (actonCheckIsActive != value) { actonCheckIsActive = value; PropChanged(nameof(ActonCheckIsActive)); } } }

        private bool uhtsFocusCheckIsActive;

        public bool UHTSFocusCheckIsActive { get => uhtsFocusCheckIsActive; set { if (uhtsFocusCheckIsActive != value) { uhtsFocusCheckIsActive = value; PropChanged(nameof(UHTSFocusCheckIsActive)); } } }

        public ActionCommand ShowUHTSReproducabilityCommand { get; set; }

        private bool uhtsReproducabilityActive;

        public bool UHTSReproducabilityIsActive { get => uhtsReproducabilityActive; set { if (uhtsReproducabilityActive != value) { uhtsReproducabilityActive = value; PropChanged(nameof(UHTSReproducabilityIsActive)); } } }

        public CCDCameraImageVM CCDCameraImageVM { get; set; }

        public CCDSpectrumVM CCDSpectrumVM { get; set; }

        /// <summary>
        /// Notifies when the reference changes; replacing items inside the same collection raises
        /// nothing here.
        /// </summary>
        private IEnumerable<WavelengthVM> emissionLines;

        public IEnumerable<WavelengthVM> EmissionLines { get => emissionLines; set { if (emissionLines != value) { emissionLines = value; PropChanged(nameof(EmissionLines)); } } }

        public EmissionLineQuickListVM QuickListVM { get; set; }

        private string peakAnalysisInfo;

        /// <summary>
        /// Free-text output; setting equal text does not raise PropChanged again.
        /// </summary>
        public string PeakAnalysisInfo { get => peakAnalysisInfo; set { if (peakAnalysisInfo != value) { peakAnalysisInfo = value; PropChanged(nameof(PeakAnalysisInfo)); } } }
    }
}
