/*
 * Converts between stepper positions and grating angles for a grating driven through a harmonic
 * drive with an encoder. The class wraps a plain UHTS_GratingRotation_Correction built with no
 * sine terms. It rescales positions between that inner step scale and encoder counts, using
 * StepsPerWormwheelRotation, the grating angle correction factor and an integer offset fixed in
 * the constructor. Angle conversions rescale first and then delegate to the inner correction,
 * while CalculateHarmonicDrivePosition and CalculateStepPositionFromHDPosition map between the
 * step and encoder scales.
 */
using System;
using System.Linq;
using Polly;
using Polly.Retry;
using ElvoTra.InstrumentationService.Contracts;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrographMath
{
    public class UHTS_GratingRotation_Correction_HarmonicDriveException : Exception
    {
        public UHTS_GratingRotation_Correction_HarmonicDriveException(string aMessage) : base(aMessage)
        {
            
        }
    }

    /// <summary>
    /// Holds the inputs for the harmonic-drive corrector, each set once in the constructor: the
    /// grating offset in steps, the factor that scales steps into encoder units, and the sensor
    /// parameters whose encoder info supplies StepsPerWormwheelRotation.
    /// </summary>
    public class HarmonicDriveCorrectionParameter
    {
        public HarmonicDriveCorrectionParameter(double aCurrentGratingOffset, double aGratingAngleCorrectionFactor, RotationSensorParameters aRotationSensorParameters)
        {
            CurrentGratingOffset = aCurrentGratingOffset;
            GratingAngleCorrectionFactor = aGratingAngleCorrectionFactor;
            RotationSensorParameters = aRotationSensorParameters;
        }        

        public double CurrentGratingOffset { get; private set; }
        public double GratingAngleCorrectionFactor { get; private set; }
        public RotationSensorParameters RotationSensorParameters { get; private set; }
    }

    public class UHTS_GratingRotation_Correction_HarmonicDrive : IUHTSRotationCorrectionCalculator
    {

        /// <summary>
        /// Inner correction built from the current offset and an empty sine-parameter list. Its
        /// GratingOffset anchors every step conversion here, and its RotationSteps supplies
        /// StepsForOneWormWheelRotation.
        /// </summary>
        private readonly UHTS_GratingRotation_Correction mUncorrectedGratingRotationCorrection;
        private readonly HarmonicDriveCorrectionParameter mCorrectionParameters;

        /// <summary>
        /// Grating offset in encoder counts, rounded to an integer and fixed for the life of the
        /// object. CalculateHarmonicDrivePosition adds its remainder within one wormwheel rotation,
        /// and the angle methods use its whole rotations.
        /// </summary>
        private readonly int mCurrentHarmonicDriveGratingOffset;

        public UHTS_GratingRotation_Correction_HarmonicDrive(HarmonicDriveCorrectionParameter aParameters)
        {
            mCorrectionParameters = aParameters;
            RotationSteps rotationSteps = new RotationSteps(mCorrectionParameters.RotationSensorParameters);
            mUncorrectedGratingRotationCorrection = new UHTS_GratingRotation_Correction(new UHTSRotationCorrectionParameters(mCorrectionParameters.CurrentGratingOffset, Enumerable.Empty<SineParameter>()), rotationSteps);
            // This must run after the inner correction is assigned, because
            // CalculateHarmonicDrivePosition reads its GratingOffset. During this call the field
            // itself is still 0, so the offset term inside that method adds 0.
            mCurrentHarmonicDriveGratingOffset = (int)Math.Round(CalculateHarmonicDrivePosition(mCorrectionParameters.CurrentGratingOffset), 0);
        }

        public double CalculateStepPositionFromHDPosition(double aHarmonicDrivePosition)
        {
            double pos;
            // About one call in ten, chosen by the last digit of Environment.TickCount, reads the
            // spectrograph position through a retry policy; otherwise the position is read once.
            if (Math.Abs(Environment.TickCount) % 10 == 9)
            {
                // Retries while the read returns exactly 0.0, up to five more times, logging each
                // retry with a fresh read. If every attempt gives 0.0, Execute returns 0.0.
                Polly.Retry.RetryPolicy<double> pollyRetryPolicy = Policy.HandleResult<double>(d => d == 0.0).Retry(5, (d, i) =>
                {
                    InstrumentationLogger.LogErrorExceptionless(
                        string.Format("Retried with new trigger because a 0.0 position value was receiv. lastPos={0}",
                            ServiceInterfaceManager.GetService<IUHTSSpectrographService>().GetSpectrographState()
                                .SpectrographPosition));
                });
                pos = pollyRetryPolicy.Execute(() =>
                {
                    return
                        ServiceInterfaceManager.GetService<IUHTSSpectrographService>().GetSpectrographState()
                            .SpectrographPosition;
                });
            }
            else
            {
                pos = ServiceInterfaceManager
                    .GetService<IUHTSSpectrographService>()
                    .GetSpectrographState()
                    .SpectrographPosition;
            }
            // Converts the given position back to motor steps: subtract the grating offset, then
            // divide by the factor that CalculateHarmonicDrivePosition multiplies by. A factor of 0
            // divides by zero.
            pos = (aHarmonicDrivePosition - mUncorrectedGratingRotationCorrection.GratingOffset) /
                  mCorrectionParameters.GratingAngleCorrectionFactor;
            return pos;
        }

        /// <summary>
        /// Maps a step position into encoder counts. It scales the distance from the grating
        /// offset, splits it into whole harmonic-drive rotations and a remainder, and snaps
        /// remainders within 1e-4 of a period edge. It then adds the offset's remainder and scales
        /// the whole rotations by StepsPerWormwheelRotation.
        /// </summary>
        public double CalculateHarmonicDrivePosition(double aStepPosition)
        {
            double uncorrectedHDPosition =
                 (aStepPosition - mUncorrectedGratingRotationCorrection.GratingOffset) * mCorrectionParameters.GratingAngleCorrectionFactor;
            // For example, with StepsPerWormwheelRotation = 1000 and a factor of 0.36, this period
            // is 360 / (0.36 * 1000) = 1.0, so an uncorrected position of 69.32 splits into 69
            // rotations and a remainder of 0.32.
            double stepsPerHDRotation = (360.0 / (mCorrectionParameters.GratingAngleCorrectionFactor * mCorrectionParameters.RotationSensorParameters.EncoderInfos.StepsPerWormwheelRotation));
            // This count holds whole rotations only, truncated toward zero like the % remainder
            // below, so the fractional part is carried by the remainder alone.
            double HDRotations = Math.Truncate(uncorrectedHDPosition / stepsPerHDRotation);
            // C# % keeps the sign of the dividend, so a position below the offset gives a negative
            // remainder. Only a remainder near zero passes the next check and is zeroed.
            double HDPositionDuringLastHDRotation = uncorrectedHDPosition % stepsPerHDRotation;
            if (Math.Abs(HDPositionDuringLastHDRotation / stepsPerHDRotation) <= 1.0e-04) HDPositionDuringLastHDRotation = 0.0;
            // A remainder just short of a full period is counted as one more rotation. The
            // remainder itself is then cleared.
            if ((1.0 - (HDPositionDuringLastHDRotation / stepsPerHDRotation)) <= 1.0e-04) { HDRotations += 1.0; HDPositionDuringLastHDRotation = 0.0; }
            double correctedHDPosition = HDPositionDuringLastHDRotation + (mCurrentHarmonicDriveGratingOffset % mCorrectionParameters.RotationSensorParameters.EncoderInfos.StepsPerWormwheelRotation);
            // Continuing the example: 0.32 + (offset % 1000) + 69 * 1000.
            return correctedHDPosition + (HDRotations)*mCorrectionParameters.RotationSensorParameters.EncoderInfos.StepsPerWormwheelRotation;
        }

        /// <summary>
        /// Converts an encoder position to a grating angle. w1 is the position in wormwheel
        /// rotations, w2 the whole rotations in the offset, and their difference is scaled to inner
        /// steps before delegating. With 1000 steps per rotation and an offset of 2500, position
        /// 3250 gives 3.25 - 2 = 1.25 rotations.
        /// </summary>
        public Angle GetGratingRotation_FromStepperMotorPosition(double aStepperMotorPosition)
        {
            double w1 = aStepperMotorPosition / mCorrectionParameters.RotationSensorParameters.EncoderInfos.StepsPerWormwheelRotation;
            // Math.Floor rounds down, so an offset of -500 with 1000 steps per rotation gives -1
            // rather than 0.
            double w2 = Math.Floor(mCurrentHarmonicDriveGratingOffset /
                                   (double) mCorrectionParameters.RotationSensorParameters.EncoderInfos
                                       .StepsPerWormwheelRotation);
            double step = (w1 - w2) * mUncorrectedGratingRotationCorrection.RotationSteps.StepsForOneWormWheelRotation;

            return mUncorrectedGratingRotationCorrection.GetGratingRotation_FromStepperMotorPosition(step);
        }

        /// <summary>
        /// Inverse of GetGratingRotation_FromStepperMotorPosition: the inner step becomes wormwheel
        /// rotations, which are scaled by StepsPerWormwheelRotation and added to the offset's whole
        /// rotations. Continuing that example, 1.25 rotations gives 2000 + 1250 = 3250. The
        /// offset's sub-rotation part is not added here, unlike in CalculateHarmonicDrivePosition.
        /// </summary>
        public double GetStepperMotorPosition_FromActualGratingRotation(Angle aGratingAngle)
        {
            double step = mUncorrectedGratingRotationCorrection.GetStepperMotorPosition_FromActualGratingRotation(aGratingAngle);
            double HDPos = Math.Floor(mCurrentHarmonicDriveGratingOffset /
                                      (double)mCorrectionParameters.RotationSensorParameters.EncoderInfos
                                          .StepsPerWormwheelRotation) * mCorrectionParameters.RotationSensorParameters.EncoderInfos.StepsPerWormwheelRotation;
            return HDPos + (step / mUncorrectedGratingRotationCorrection.RotationSteps.StepsForOneWormWheelRotation) * mCorrectionParameters.RotationSensorParameters.EncoderInfos.StepsPerWormwheelRotation;
        }
    }
}
