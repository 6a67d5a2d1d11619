/*
 * Test double for a movable UHTS grating. It fills the desired center wavelength and the emission
 * lines, and reuses those lines for the quick list. It builds one grating with one calibration
 * group of two UHTS emission lines, selects that grating, marks the CCD spectrum view active and
 * attaches a fresh GratingAdjustmentUHTSVM.
 */
using ElvoTra.Base;
using ElvoTra.SpectroscopyClient.GratingAdjustment;
using ElvoTra.SpectroscopyClient.SpectrographCalibration;
using ElvoTra.SpectrographService.Contracts.Calibration;
using System.Collections.Generic;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;

namespace UnitTest.Mocks
{
    internal class DummyGratingAdjustmentUHTSVM : GratingAdjustmentVM
    {
        public DummyGratingAdjustmentUHTSVM()
        {
            DesiredCenterWavelength.Value = 3542.424242;
            
            EmissionLines = new List<WavelengthVM>()
                {
                    new WavelengthVM(512.23),
                    new WavelengthVM(785.22)
                };

            SupportLicenseAvailable = true;

            // Assigns the same list instance as EmissionLines, so both properties refer to one
            // collection.
            QuickListVM.EmissionLinesQuickList = EmissionLines;

            List<EmissionLineInfoBase> emissionLineInfos = new List<EmissionLineInfoBase>();
            emissionLineInfos.Add(new EmissionLineInfoUHTS("S1", new Wavelength(42.43), 5d, true, true, true, 1, null));
            emissionLineInfos.Add(new EmissionLineInfoUHTS("S2", new Wavelength(3200.43), 5d, true, true, true, 1, null));

            List<CalibrationGroup> groups = new List<CalibrationGroup>
            {
                new CalibrationGroup("VIS", "UHTS600_VIS", new GratingGroovesPerMM(300), emissionLineInfos)
            };

            Grating grating = new Grating(GratingType.Grating, GratingNr.One, 300, "BLZ 500 nm", TurretNr.One);
            var gratingAndGroups = new List<GratingAndGroupVM> { new GratingAndGroupVM(grating, groups, null, new CalibrationIdentifierConfig()) };
            // The possible values are set before ValueIndex, so that index 0 refers to the list
            // just supplied; the lambda picks GratingName for each entry.
            Gratings.SetPossibleValues(gratingAndGroups, x => x.GratingName);
            Gratings.ValueIndex = 0;
            GratingIsMovable = true;

            CCDSpectrumIsActive = true;

            UHTSVM = new GratingAdjustmentUHTSVM();
        }
    }
}
