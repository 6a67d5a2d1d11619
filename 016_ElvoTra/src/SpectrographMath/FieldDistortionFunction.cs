/*
 * Models field distortion as the cubic p + s·p² + c·p³ on top of FunctionObject and inverts it
 * numerically by bisection.
 */
using MathNet.Numerics;
using RootFinding = MathNet.Numerics.RootFinding;
using ElvoTra.Base;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrographMath
{
    public class FieldDistortionFunction : FunctionObject<FieldDistortionError>
    {
        public FieldDistortionFunction(FieldDistortionError fieldDistortion) : base(fieldDistortion)
        {
            // Example: with SquareFactor 0.01, CubicFactor 0 and position 10, the result is 10 +
            // 0.01 * 100 = 11.
            function = (position => position + Parameters.SquareFactor * position * position + Parameters.CubicFactor * position * position * position);//invFunction hat Nullstelle
            inverted_function = Find_Position_For_Given_DistortedPosition;
        }
        private readonly DoubleRange ValidPositionRange = new DoubleRange(-20, 20);
        private double Find_Position_For_Given_DistortedPosition(double aDistortedPosition)
        {
            // Solves function(p) = distorted value by bisection between -20 and 20, with accuracy
            // 1e-10 and at most 100 iterations. A result is only found when the target lies
            // between the function values at the two ends of that range.
            return RootFinding.Bisection.FindRoot(aPosition => function(aPosition) - aDistortedPosition,  ValidPositionRange.Min, ValidPositionRange.Max, 1e-10, 100); 
        }
    }

    public class FieldDistortionError : FunctionParameters
    {
        public readonly double SquareFactor;
        public readonly double CubicFactor;

        public FieldDistortionError(double squareFactor, double cubicFactor)
        {
            SquareFactor = squareFactor;
            CubicFactor = cubicFactor;
        }
    }
}
