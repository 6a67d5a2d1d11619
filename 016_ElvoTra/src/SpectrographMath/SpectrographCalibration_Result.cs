/*
 * Holds the results of a spectrograph calibration. The abstract base has only a protected
 * constructor, so every result is one of its derived types. The Czerny-Turner result carries the
 * fitted gamma, delta, center pixel and focal length as readonly fields, which are set once in the
 * constructor.
 */
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectrographMath
{
    public abstract class SpectrographCalibration_Result
    {
        protected SpectrographCalibration_Result()
        {
        }
    }

    public class CzernyTurnerSpectrograph_CalibrationResult : SpectrographCalibration_Result
    {
        public readonly Angle Gamma;
        public readonly double CenterPixel;
        public readonly Angle Delta;
        public readonly double FocalLength;

        public CzernyTurnerSpectrograph_CalibrationResult(Angle gamma, double centerPixel, Angle delta, double focalLength)
        {
            Gamma = gamma;
            CenterPixel = centerPixel;
            Delta = delta;
            FocalLength = focalLength;
        }

        public override string ToString()
        {
            // Each value gets its own line as a tab-separated label and value. Only the focal
            // length carries a unit, [mm]; the angles use Angle's own formatting.
            IEnumerable<string> details = new[]
            {
                $"f:\t{FocalLength}[mm]",
                $"Gamma:\t{Gamma}",
                $"Center-Pixel:\t{CenterPixel}",
                $"Delta:\t{Delta}"
            };
            return String.Join(Environment.NewLine, details);
        }
    }
}
