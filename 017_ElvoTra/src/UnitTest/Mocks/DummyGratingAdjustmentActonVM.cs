/*
 * Test double of the grating adjustment model set up for the Acton check: the grating is movable,
 * a fresh ActonCheckVM is attached, and that check is marked active.
 */
using ElvoTra.Base;
using ElvoTra.SpectroscopyClient.GratingAdjustment;
using ElvoTra.SpectrographMath;

namespace UnitTest.Mocks
{
    internal class DummyGratingAdjustmentActonVM : GratingAdjustmentVM
    {
        public DummyGratingAdjustmentActonVM()
        {
            GratingIsMovable = true;
            ActonCheckVM = new ActonCheckVM();
            ActonCheckIsActive = true;
        }
    }
}
