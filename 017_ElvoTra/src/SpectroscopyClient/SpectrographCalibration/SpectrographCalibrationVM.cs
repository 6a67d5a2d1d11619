/*
 * View model state for the spectrograph calibration screen: the turrets and their gratings, the
 * commands for calibrating, verifying, deleting and handling reports, a laser wavelength
 * parameter, and the last measured spectrum. Property setters raise change notifications only when
 * the value actually changes. Switching VerifyOnly rewrites the two button captions before raising
 * OnVerifyOnlyChanged. LastSpectrumVM wraps a graph viewer with a single spectrum series and an
 * integration time label. DummySpectrographCalibrationVM fills everything with fixed sample data
 * covering four grating statuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;
using Calibration = ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
    public class SpectrographCalibrationVM : VMBase
    {
        private string _calibrateAllCaption;
        private string _calibrateGratingCaption;

        public SpectrographCalibrationVM()
        {
            // VerifyOnly starts false, so the captions start as "Calibrate All" and "Calibrate ".
            // Without this call both captions would be null until VerifyOnly first changes.
            updateCalibrateOrVerifyStrings();
        }

        private bool _isCalibrating;
        private bool _isCalibrationGroupEnabled;
        private bool _verifyOnly;
        private LastSpectrumVM _lastSpectrumVM;
        private bool _showLaserWavelength;

        /// <summary>
        /// Plain auto-property with no change notification, so a view bound to it only sees the
        /// collection that was assigned before binding.
        /// </summary>
        public IEnumerable<TurretVM> Turrets { get; set; }

        public string CalibrateAllCaption { get { return _calibrateAllCaption; }
                                            set { if (_calibrateAllCaption != value) { _calibrateAllCaption = value; PropChanged(nameof(CalibrateAllCaption)); } } }
        /// <summary>
        /// The command properties have public setters and start null; this class never creates
        /// them.
        /// </summary>
        public ActionCommand<TurretVM> CalibrateAllCommand { get; set; }


        public string CalibrateGratingCaption { get { return _calibrateGratingCaption; }
                                                set { if (_calibrateGratingCaption != value) { _calibrateGratingCaption = value; PropChanged(nameof(CalibrateGratingCaption)); } } }
        public ActionCommand<GratingAndGroupVM> CalibrateGratingCommand { get; set; }
        public ActionCommand<GratingAndGroupVM> DeleteCalibrationCommand { get; set; }
        public ActionCommand<GratingAndGroupVM> ShowCalibrationManagerCommand { get; set; }
        public ActionCommand CancelCommand { get; set; }
        public ActionCommand ShowNewestReportsCommand { get; set; }
        public ActionCommand ExportReportsCommand { get; set; }
        public ActionCommand DeleteReportsCommand { get; set; }
        public ActionCommand ImportFromClipboardCommand { get; set; }
        public NullableDoubleParameter LaserWavelength { get; } = new NullableDoubleParameter("Laser Wavelength [nm]", 1d, 2000d, null);

        public bool IsCalibrating
        {
            get { return _isCalibrating; }
            set
            {
                if (_isCalibrating != value)
                {
                    _isCalibrating = value;
                    PropChanged(nameof(IsCalibrating));
                }
            }
        }

        public bool IsCalibrationGroupEnabled
        {
            get { return _isCalibrationGroupEnabled; }
            set
            {
                if (_isCalibrationGroupEnabled != value)
                {
                    _isCalibrationGroupEnabled = value;
                    PropChanged(nameof(IsCalibrationGroupEnabled));
                }
            }
        }


        /// <summary>
        /// Raised only on a real change of VerifyOnly, and only after the captions have been
        /// updated, so handlers already see the new caption text.
        /// </summary>
        public event Action OnVerifyOnlyChanged;
        public bool VerifyOnly
        {
            get { return _verifyOnly; }
            set
            {
                if (_verifyOnly != value)
                {
                    _verifyOnly = value;
                    PropChanged(nameof(VerifyOnly));
                    // Must run after _verifyOnly is assigned, because
                    // updateCalibrateOrVerifyStrings reads VerifyOnly to choose the captions.
                    updateCalibrateOrVerifyStrings();
                    OnVerifyOnlyChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Maps the mode to the two captions. Verify mode gives "Verify All" and "Verify";
        /// calibrate mode gives "Calibrate All" and "Calibrate ". Each assignment notifies only if
        /// the text differs.
        /// </summary>
        private void updateCalibrateOrVerifyStrings()
        {
            if (VerifyOnly)
            {
                CalibrateAllCaption = "Verify All";
                CalibrateGratingCaption = "Verify";
            }
            else
            {
                CalibrateAllCaption = "Calibrate All";
                CalibrateGratingCaption = "Calibrate ";
            }
        }

        public LastSpectrumVM LastSpectrumVM
        {
            get { return _lastSpectrumVM; }
            set
            {
                // Compares by reference, so assigning the same instance again raises nothing,
                // while any different instance raises a notification.
                if (!ReferenceEquals(_lastSpectrumVM, value))
                {
                    _lastSpectrumVM = value;
                    PropChanged(nameof(LastSpectrumVM));
                }
            }
        }

        public bool ShowLaserWavelength
        {
            get { return _showLaserWavelength; }
            set
            {
                if (_showLaserWavelength != value)
                {
                    _showLaserWavelength = value;
                    PropChanged(nameof(ShowLaserWavelength));
                }
            }
        }
    }

    /// <summary>
    /// Holds the most recent spectrum for display together with its integration time text.
    /// </summary>
    public class LastSpectrumVM : VMBase
    {
        /// <summary>
        /// Readonly and registered once as the graph's only series in the constructor. New data is
        /// shown by setting its Spectrum, as the dummy view model does, rather than by replacing
        /// the series.
        /// </summary>
        public readonly DisplaySpectrum RamanData = new DisplaySpectrum();

        private string _integrationTimeString;
        public GraphViewerVM GraphViewerVM { get; } = new GraphViewerVM();

        public LastSpectrumVM()
        {
            GraphViewerVM.DataSeriesList.Add(RamanData);

            GraphViewerVM.XAxisTitle = "nm";
            // Starts the label as "Integration Time [s]: 0.000", so the text is never null after
            // construction.
            this.SetIntegrationTime(TimeSpan.FromSeconds(0));
        }

        public void SetIntegrationTime(TimeSpan aTime)
        {
            // Seconds are rounded to three decimals. For example, 15.123 s gives "Integration Time
            // [s]: 15.123".
            this.IntegrationTimeString = "Integration Time [s]: " + aTime.TotalSeconds.ToStringInvariant("F3");
        }

        public string IntegrationTimeString
        {
            get
            {
                return _integrationTimeString;
            }
            // The private setter means SetIntegrationTime is the only way to change the label from
            // outside.
            private set
            {
                if(_integrationTimeString != value)
                {
                    _integrationTimeString = value;
                    PropChanged(nameof(IntegrationTimeString));
                }
            }
        }
    }

    /// <summary>
    /// Builds a fully populated instance from fixed sample values, including gratings in the Error,
    /// Successful, Calibrating and InQueue states.
    /// </summary>
    class DummySpectrographCalibrationVM : SpectrographCalibrationVM
    {
        public DummySpectrographCalibrationVM()
        {
            this.IsCalibrationGroupEnabled = true;
            var aGrat = new Grating(GratingType.Grating, GratingNr.Two, 300, "BLZ 500 nm", TurretNr.Two);
            var bGrat = new Grating(GratingType.Grating, GratingNr.Three, 600, "BLZ 500 nm", TurretNr.Two);
            var Group1 = new Calibration.CalibrationGroup("VIS", "SpecType", new GratingGroovesPerMM(300), new List<Calibration.EmissionLineInfoBase> { });
            var Group2 = new Calibration.CalibrationGroup("NIR", "SpecType", new GratingGroovesPerMM(600), new List<Calibration.EmissionLineInfoBase> { });


            // The first, third and fourth entries reuse grating aGrat and Group1; only their
            // report status differs.
            var gratings = new List<GratingAndGroupVM>
            {
                new GratingAndGroupVM(aGrat, new List<Calibration.CalibrationGroup>{Group1} ,Group1, new CalibrationIdentifierConfig())
                {
                    SmallGratingReportVM = new SmallGratingReportVM
                    {
                        Status = CalibrationDataStatus.Error,
                        StatusString = "Failed: Peak not found",
                        DeviationBeforeTable = DummyCalibrationDataVM.CreateDummyTableVM()
                    }
                },
                new GratingAndGroupVM(bGrat, new List<Calibration.CalibrationGroup>{Group2} ,Group2, new CalibrationIdentifierConfig())
                {
                    SmallGratingReportVM = new SmallGratingReportVM
                    {
                        Status = CalibrationDataStatus.Successful,
                        StatusString = "Successfully Calibrated",
                        DeviationBeforeTable = DummyCalibrationDataVM.CreateDummyTableVM(),
                        DeviationAfterTable = DummyCalibrationDataVM.CreateDummyTableVM(),
                    }
                },
                new GratingAndGroupVM(aGrat, new List<Calibration.CalibrationGroup>{Group1} ,Group1, new CalibrationIdentifierConfig())
                {
                    SmallGratingReportVM = new SmallGratingReportVM
                    {
                        Status = CalibrationDataStatus.Calibrating,
                        StatusString = "Spectrum 1 of 99"
                    }
                },
                new GratingAndGroupVM(aGrat, new List<Calibration.CalibrationGroup>{Group1} ,Group1, new CalibrationIdentifierConfig())
                {
                    SmallGratingReportVM = new SmallGratingReportVM
                    {
                        Status = CalibrationDataStatus.InQueue,
                        StatusString = "In Queue"
                    }
                }
                };
           // Only the first grating gets a calibration date.
           gratings.First().SetCalibrationDate(DateTime.Now);
            // Both turrets share the same gratings list instance, so each shows the same four
            // entries.
            this.Turrets = new List<TurretVM>
            {
                new TurretVM
                {
                    Caption = "Turret One",
                    Gratings = gratings
                },
                new TurretVM
                {
                    Caption = "Turret Two",
                    Gratings = gratings
                }
            };
            this.LastSpectrumVM = new LastSpectrumVM();
            this.LastSpectrumVM.SetIntegrationTime(TimeSpan.FromSeconds(15.123));
            // Sets a four-point sample spectrum on the existing series rather than replacing the
            // series.
            this.LastSpectrumVM.RamanData.Spectrum = new SpectrumWithCaption(new float[] { 5, 3, 8, 1 }, new double[] { 1, 2, 3, 4 });
        }
    }
}
