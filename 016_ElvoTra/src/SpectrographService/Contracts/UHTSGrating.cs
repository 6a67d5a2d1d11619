/*
 * Serializable grating description for UHTS spectrographs that adds blaze wavelength, step offset,
 * calibrated focal length and gamma to the base Grating, always on turret One. It also converts
 * between 0-based grating indexes and GratingNr values.
 */
using System;
using ElvoTra.Base;
using ElvoTra.SpectrographMath;

namespace ElvoTra.SpectrographService.Contracts
{
    [Serializable]
    public class UHTSGrating : Grating
    {
        /// <summary>
        /// Converts between internal Grating Index in Range [0..2] and GratingNr's [1..3]
        /// </summary>
        /// <param name="aGratingIndex"></param>
        /// <returns></returns>
        public static GratingNr GratingNumberFromInternalGratingIndex(int aGratingIndex)
        {
            // Adds one with no range check: index 0 gives the GratingNr with value 1, and index 2
            // the one with value 3.
            return (GratingNr)(aGratingIndex + 1);
        }

        /// <summary>
        /// Converts between GratingNumber and internal Grating Index in Range [0..2]
        /// </summary>
        /// <param name="gratingNr">Grating Number</param>
        /// <returns>Grating Index</returns>
        public static int InternalGratingIndexFromGratingNumber(GratingNr gratingNr)
        {
            if (gratingNr == GratingNr.invalid)
            {
                // Only the invalid marker is rejected; every other value is converted by
                // subtracting one, e.g. the GratingNr with value 3 gives index 2.
                throw new Exception("Invalid Grating Number");
            }
            return (int)gratingNr - 1;
        }

        public readonly Wavelength BlazeWavelength;
        public readonly double StepOffset;
        public readonly double CalibratedFocalLength_mm;
        public readonly Angle CalibratedGamma;
        public static UHTSGrating NoGrating(GratingNr aGratingOnTurret)
        {
            // Placeholder for an empty turret slot: invalid type, zero grooves, blaze, step offset
            // and focal length, zero gamma, and a name built from blaze 0.
            return new UHTSGrating(GratingType.invalid, aGratingOnTurret, 0, 0, 0, 0, Angle.Zero);
        }

        public UHTSGrating(GratingType type, GratingNr GratingNrOnTurret, int grovesPerMM, float blazeWL,
            double stepOffset, double calibratedFocalLength_mm, Angle calibratedGamma)
            : base(type, GratingNrOnTurret, grovesPerMM, "BLZ " + blazeWL.ToStringInvariant("f2") + " nm", TurretNr.One)
        {
            BlazeWavelength = new Wavelength(blazeWL);
            StepOffset = stepOffset;
            CalibratedFocalLength_mm = calibratedFocalLength_mm;
            CalibratedGamma = calibratedGamma;
        }
    }
}
