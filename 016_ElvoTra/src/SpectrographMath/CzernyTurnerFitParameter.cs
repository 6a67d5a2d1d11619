/*
 * Holds the four fittable Czerny-Turner parameters keyed by name, and converts them between the
 * named form, typed properties and the flat vector the optimizer uses. The position order Gamma,
 * CenterPixel, Delta, FocalLength is shared by the vector constructor, ParameterArray,
 * ParameterFitAllowed and AllFitParameters, so all four must change together. Angles are kept as
 * raw radian values and wrapped in Angle on read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrographMath
{
    public class CzernyTurnerFitParameter : IFitParameterCollection
    {
        protected IReadOnlyDictionary<FitParameterName, double> Parameters;

        public static CzernyTurnerFitParameter FromCenterPixel_And_OpticalProperties(double aCameraCenterPixel, CzernyTurnerSpectrographOpticalProperties properties)
        {
            return new CzernyTurnerFitParameter(
                properties.Gamma,
                aCameraCenterPixel,
                (double)(PhysicalProperty)properties.Delta,
                properties.FocalLength);
        }

        /// <summary>
        /// Reads a solver vector by position; it needs at least four entries and treats entries 0
        /// and 2 as radians.
        /// </summary>
        public CzernyTurnerFitParameter(MathNet.Numerics.LinearAlgebra.Vector<double> fitParameter) :
            this(Angle.FromRad(fitParameter[0]),
                    fitParameter[1],
                    fitParameter[2],
                    fitParameter[3])
        {
        }

        /// <summary>
        /// Gamma arrives as an Angle but delta as a raw value, so callers convert Delta themselves,
        /// as FromCenterPixel_And_OpticalProperties does.
        /// </summary>
        public CzernyTurnerFitParameter(Angle gamma, double centerPixel, double delta, double FocalLength)
        {
            Parameters = new Dictionary<FitParameterName, double>
            {
                [FitParameterName.Gamma] = (double)(PhysicalProperty)gamma,
                [FitParameterName.CenterPixel] = centerPixel,
                [FitParameterName.Delta] = delta,
                [FitParameterName.FocalLength] = FocalLength
            };
        }

        public Angle Gamma => Angle.FromRad(Parameters[FitParameterName.Gamma]);
        public double CenterPixel => Parameters[FitParameterName.CenterPixel];
        public Angle Delta => Angle.FromRad(Parameters[FitParameterName.Delta]);
        public double FocalLength => Parameters[FitParameterName.FocalLength];
        double[] IFitParameterCollection.ParameterArray => new[]
        {
            (double)Parameters[FitParameterName.Gamma],
            Parameters[FitParameterName.CenterPixel],
            (double)Parameters[FitParameterName.Delta],
            Parameters[FitParameterName.FocalLength]
        };

        /// <summary>
        /// Returns one flag per position in the shared order. Names absent from the set give false,
        /// so an empty set marks nothing as fittable.
        /// </summary>
        public static bool[] ParameterFitAllowed(ISet<FitParameterName> parametersToFit)
            => new[]
            {
                parametersToFit.Contains(FitParameterName.Gamma),
                parametersToFit.Contains(FitParameterName.CenterPixel),
                parametersToFit.Contains(FitParameterName.Delta),
                parametersToFit.Contains(FitParameterName.FocalLength)
            };

        public static IEnumerable<FitParameterName> AllFitParameters => new[] { FitParameterName.Gamma, FitParameterName.CenterPixel, FitParameterName.Delta, FitParameterName.FocalLength };

        public override string ToString()
            => "Czerny Turner Fit Parameter: " +
               string.Join(", ", new[]
               {
                   $"f: {FocalLength}[mm]",
                   $"Gamma: {Gamma}",
                   $"Center-Pixel: {CenterPixel}",
                   $"Delta: {Delta}"
               });
    }
}
