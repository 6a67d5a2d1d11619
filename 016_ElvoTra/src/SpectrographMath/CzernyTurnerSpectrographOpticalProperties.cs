/*
 * Immutable set of the optical constants the Czerny-Turner formulas need: focal length in the same
 * mm unit as detector positions, the beam angle Gamma, the detector tilt Delta and the grating.
 * Factory methods supply fixed defaults per instrument, or read the angles in radians from stored
 * calibration parameters.
 */
namespace ElvoTra.SpectrographMath
{
    public class CzernyTurnerSpectrographOpticalProperties
    {
        public readonly double FocalLength;
        public readonly Angle Gamma;
        public readonly Angle Delta;
        public readonly GratingGroovesPerMM Grating;
        /// <summary>
        /// Values are stored as given, without range checks.
        /// </summary>
        public CzernyTurnerSpectrographOpticalProperties(double focalLength,
                                                         Angle gamma,
                                                         Angle delta,
                                                         GratingGroovesPerMM grating)
        {
            FocalLength = focalLength;
            Gamma = gamma;
            Delta = delta;
            Grating = grating;
        }

        /// <summary>
        /// Values are from Acton 300 Doku S. 15
        /// </summary>
        public static CzernyTurnerSpectrographOpticalProperties Acton300DefaultProperties(GratingGroovesPerMM grating)
            => new CzernyTurnerSpectrographOpticalProperties(300, Angle.FromDegrees(30.3), Angle.FromDegrees(1.38), grating);

        /// <summary>
        /// Values from WinSpec SCW
        /// </summary>
        public static CzernyTurnerSpectrographOpticalProperties UHTS300DefaultProperties(GratingGroovesPerMM grating)
            => new CzernyTurnerSpectrographOpticalProperties(300, Angle.FromDegrees(25), Angle.Zero, grating);

        /// <summary>
        /// A zero Delta reduces the off-axis angle to atan(x/f); these factories differ only in
        /// focal length.
        /// </summary>
        public static CzernyTurnerSpectrographOpticalProperties UHTS400DefaultProperties(GratingGroovesPerMM grating)
            => new CzernyTurnerSpectrographOpticalProperties(400, Angle.FromDegrees(25), Angle.Zero, grating);

        public static CzernyTurnerSpectrographOpticalProperties UHTS600DefaultProperties(GratingGroovesPerMM grating)
            => new CzernyTurnerSpectrographOpticalProperties(600, Angle.FromDegrees(25), Angle.Zero, grating);

        /// <summary>
        /// Gamma and Delta are read as radians through Angle.FromRad, unlike the degree-based
        /// defaults above.
        /// </summary>
        public static CzernyTurnerSpectrographOpticalProperties FromUHTSCalibrationRelevantData(ElvoTra.SpectrographService.Contracts.CalibrationRelevantParameters_UHTS uhtsCalibrationRelevantParameters,
                                                                                                GratingGroovesPerMM grating)
            => new CzernyTurnerSpectrographOpticalProperties(
                uhtsCalibrationRelevantParameters.GlobalDefaults.FocalLength,
                Angle.FromRad(uhtsCalibrationRelevantParameters.GlobalDefaults.GammaRad),
                Angle.FromRad(uhtsCalibrationRelevantParameters.GlobalDefaults.DeltaRad),
                grating);
    }
}
