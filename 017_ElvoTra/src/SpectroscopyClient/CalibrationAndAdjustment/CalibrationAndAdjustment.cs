/*
 * Builds the combined calibration and grating adjustment window for one spectrograph and its
 * camera. The constructor creates the calibration controller first. It then flattens the grating
 * rows of that controller's turrets into one list and passes it to the grating adjustment, so both
 * tabs work on the grating list the calibration built. Two events link the parts: a changed
 * calibration group makes the adjustment update its emission lines, and changed calibrations make
 * the calibration side reload its current calibrations. Leaving a tab and closing the window go
 * through the same stop-or-ask logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectroscopyClient.GratingAdjustment;
using ElvoTra.SpectroscopyClient.SpectrographCalibration;

namespace ElvoTra.SpectroscopyClient.CalibrationAndAdjustment
{
    public class CalibrationAndAdjustment
    {
        /// <summary>
        /// Opens the window modally with no laser wavelength, so any Raman-based groups start
        /// without one.
        /// </summary>
        public static void ShowDialog(SpectroscopyAccessor aAccessor)
        {
	        var info = CreateView(aAccessor, null);
	        ElvoTra.Base.DialogHelper.ShowDialog(info.View, info.Title, new System.Nullable<int>(1280), new System.Nullable<int>(900), info.OpenInfo);
        }

        /// <summary>
        /// Returns the view, open info and title without showing them; the caller chooses how to
        /// display it.
        /// </summary>
        public static CalibrationAndAdjustment.ViewAndInfos CreateView(SpectroscopyAccessor aAccessor, double? aLaserWavelength)
        {
	        var aCal = new CalibrationAndAdjustment(aAccessor, aLaserWavelength);
	        var view = new CalibrationAndAdjustmentView();
	        view.DataContext = (object) aCal.VM;
	        var openInfo = new WindowOpenInfo(WindowOpenPosition.CenterScreen, (object) System.Windows.Application.Current.MainWindow);
	        // Every attempt to close the window runs TryStopAllMeasurementsAskUser.
	        openInfo.OnTryCloseByWindow = (Func<bool>) (() => aCal.TryStopAllMeasurementsAskUser());
	        // Title example with placeholders: "Spectrograph 1 - <type name> <identifier> - CCD:
	        // <brand> <serial> <head model>".
	        string aTitle = "Spectrograph " + aAccessor.Spectrograph.SpectrographNumberBased1.ToString();
	        aTitle = aTitle + " - " + aAccessor.Spectrograph.TypeDescription.DisplayName + " " + aAccessor.Spectrograph.SpectrographIdentifier;
	        aTitle = aTitle + " - CCD: " + aAccessor.CCDClient.SensorInfo.CameraBrand + " " + aAccessor.CCDClient.SensorInfo.CameraSerialNumber + " " + aAccessor.CCDClient.SensorInfo.CameraHeadModel;
	        return new ViewAndInfos(view, openInfo, aTitle);
        }

        public CalibrationAndAdjustmentVM VM { get; } = new CalibrationAndAdjustmentVM();
        
        
        private readonly GratingAdjustment.GratingAdjustment gratingAdjustment;
        private readonly SpectrographCalibration.SpectrographCalibration spectrographCalibration;

        public CalibrationAndAdjustment(SpectroscopyAccessor aAccessor, double? aLaserWavelength)
        {
            this.spectrographCalibration = new SpectrographCalibration.SpectrographCalibration(aAccessor, aLaserWavelength);
            this.VM.SpectrographCalibrationVM = this.spectrographCalibration.VM;
            // One flat list of every grating row across all turrets, in turret order and then
            // grating order.
            List<GratingAndGroupVM> list = Enumerable.ToList<GratingAndGroupVM>(Enumerable.SelectMany<TurretVM, GratingAndGroupVM>((IEnumerable<TurretVM>) this.spectrographCalibration.VM.Turrets, (Func<TurretVM, IEnumerable<GratingAndGroupVM>>) (x => x.Gratings)));
            this.gratingAdjustment = new GratingAdjustment.GratingAdjustment(aAccessor, list);
            this.VM.GratingAdjustmentVM = this.gratingAdjustment.VM;
            // The command can only run while the spectrograph reports a UHTS setup object.
            this.VM.ShowUHTSEEPROMSetupCommand = new ActionCommand(() => showUHTSEEPROMSetup(aAccessor), () => aAccessor.Spectrograph.UHTSSetup != null);
            this.spectrographCalibration.OnCalibrationGroupChanged += () => this.gratingAdjustment.UpdateEmissionLines();
            this.gratingAdjustment.OnCalibrationsChanged += () => this.spectrographCalibration.loadCurrentCalibrationsAndUpdateInfoOnGratingVMs();
            // The argument is the index of the tab being left. Leaving tab 0 may ask before a
            // running calibration is cancelled and can refuse. Leaving any other tab stops the
            // adjustment measurements and always allows the change.
            this.VM.OnTryChangeTabIndex += (Func<int, bool>) (aIndex =>
            {
                if (aIndex == 0)
                    return this.spectrographCalibration.TryCloseShowDialog();
                this.gratingAdjustment.StopAllMeasurements();
                return true;
            });
        }

        private static void showUHTSEEPROMSetup(SpectroscopyAccessor aAccessor)
        {
            var setup = new UHTSEepromSetup.Setup(aAccessor.Spectrograph.UHTSSetup, aAccessor.Spectrograph.CalibrationProxy);
            DialogHelper.ShowDialog(new UHTSEepromSetup.SetupView { DataContext = setup.VM }, "UHTS EEPROM Setup", 1000, 800, new WindowOpenInfo(WindowOpenPosition.CenterOwner));
        }

        /// <summary>
        /// The adjustment measurements are stopped before the user is asked, so they stay stopped
        /// even if the user answers Cancel and the window stays open.
        /// </summary>
        public bool TryStopAllMeasurementsAskUser()
        {
            this.gratingAdjustment.StopAllMeasurements();
            return this.spectrographCalibration.TryCloseShowDialog();
        }

        /// <summary>
        /// Everything needed to show the window: the bound view, its open options and its title.
        /// </summary>
        public record ViewAndInfos(CalibrationAndAdjustmentView View, WindowOpenInfo OpenInfo, string Title);
    }
}
