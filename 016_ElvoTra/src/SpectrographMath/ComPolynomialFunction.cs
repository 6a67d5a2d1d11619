/*
 * Wraps a polynomial, given by its coefficients in ascending exponent order, as a function object
 * that can be evaluated and inverted. The inverse is found numerically with a bracketed
 * Newton-Raphson search on the given x range, and it uses the derivative coefficients that the
 * constructor precomputes.
 */
using MathNet.Numerics.RootFinding;
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.SpectrographMath
{
    public class PolynomialParameter : FunctionParameters
    {
        public readonly IReadOnlyList<double> PolynomialFactors; // for exponents 0 to order

        public PolynomialParameter(IEnumerable<double> factors)
        {
            PolynomialFactors = factors.ToList().AsReadOnly();
        }
    }

    public class PolynomialFunctionObject : FunctionObject<PolynomialParameter>
    {
        readonly IReadOnlyList<double> firstDerivativeParameters;
        readonly DoubleRange InvertibleXRange;

        public PolynomialFunctionObject(IEnumerable<double> factors, DoubleRange invertibleXRange) : this(new PolynomialParameter(factors), invertibleXRange)
        {
        }

        public PolynomialFunctionObject(PolynomialParameter parameters, DoubleRange invertibleXRange) : base(parameters)
        {
            InvertibleXRange = invertibleXRange;

            // Evaluates the sum of factor * x^exponent, so the factors [1, 2, 3] give 1 + 2x +
            // 3x².
            function = x => Parameters.PolynomialFactors.Select((factor, exponent) => factor * Math.Pow(x, exponent)).Sum();
            inverted_function = Find_x_for_given_y;

            // first derivative of polynamial-function is calculated by exponents -1
            firstDerivativeParameters = Parameters.PolynomialFactors.Skip(1).Select((factor, exponent) => (exponent + 1) * factor).ToList().AsReadOnly();
        }

        /// <summary>
        /// An empty coefficient list gives an order of -1.
        /// </summary>
        public int Order { get { return Parameters.PolynomialFactors.Count - 1; } }

        double Find_x_for_given_y(double aY)
        {
            // Solves f(x) - y = 0 only inside InvertibleXRange, with an accuracy of 1e-10, at most
            // 100 iterations and 20 subdivisions. A y value whose x lies outside that range cannot
            // be found.
            return RobustNewtonRaphson.FindRoot(y => function(y) - aY, FirstDerivative, InvertibleXRange.Min, InvertibleXRange.Max, 1e-10, 100, 20);
        }

        public double FirstDerivative(double aX)
        {
            return firstDerivativeParameters.Select((factor, exponent) => factor * Math.Pow(aX, exponent)).Sum();
        }
    }
}
