/*
 * Test double for a fixed grating: it builds a FixedGratingVM with two emission lines whose
 * captions come from GratingAdjustment.CreateFixedGratingEmissionLineString, and it leaves the
 * selection unset.
 */
using ElvoTra.SpectroscopyClient.GratingAdjustment;
using ElvoTra.SpectroscopyClient.SpectrographCalibration;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;
using ElvoTra.SpectrographMath;

namespace UnitTest.Mocks
{
    internal class DummyGratingAdjustmentFixedVM : GratingAdjustmentVM
    {
        public DummyGratingAdjustmentFixedVM()
        {
            // Both lines share the ID "ID" and differ only in wavelength and the last constructor
            // argument, so tests can tell them apart by those values.
            EmissionLineInfoFixed line1 = new EmissionLineInfoFixed("ID", new Wavelength(532.235), 10d, true, true, 42, 5);
            EmissionLineInfoFixed line2 = new EmissionLineInfoFixed("ID", new Wavelength(620.123), 10d, true, true, 42, 10);

            FixedGratingVM = new FixedGratingVM();
            FixedGratingVM.EmissionLines = new FixedGratingEmissionLineVM[] 
            {
                new FixedGratingEmissionLineVM(line1, GratingAdjustment.CreateFixedGratingEmissionLineString(line1)),
                new FixedGratingEmissionLineVM(line2, GratingAdjustment.CreateFixedGratingEmissionLineString(line2))
            };
        }
    }
}
