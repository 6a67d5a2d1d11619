/*
 * Collects numbers from a count expression and reduces them to one value with a single aggregate.
 * The DynamicLinqType attribute makes the class callable from Dynamic LINQ expressions. Each of
 * the six aggregate methods records its number and always returns true. The first such call on an
 * instance fixes which aggregate that instance computes, and GetValue applies that aggregate to
 * every number recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core.CustomTypeProviders;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Report.CategoryCounter
{
    [DynamicLinqType]
    public class MathExpressions
    {
        /// <summary>
        /// Names of the aggregate methods, kept as text for use in error messages.
        /// </summary>
        public const string MethodsForException = "Min, Max, Sum, Average, Median, StandardDeviation";

        private enum Kind
        {
            Min,
            Max,
            Sum,
            Average,
            Median,
            StandardDeviation,
            NotSet
        }


        /// <summary>
        /// Stays NotSet until the first aggregate call; once it is set, only the same method may be
        /// called again.
        /// </summary>
        private Kind kind = Kind.NotSet;

        private readonly List<double> aNumbers = new List<double>();
        public bool Min(double aNumber)
        {
            setKindAndthrowIfWrongKind(Kind.Min);

            aNumbers.Add(aNumber);
            return true;
        }

        public bool Max(double aNumber)
        {
            setKindAndthrowIfWrongKind(Kind.Max);

            aNumbers.Add(aNumber);
            return true;
        }
        public bool Average(double aNumber)
        {
            setKindAndthrowIfWrongKind(Kind.Average);

            aNumbers.Add(aNumber);
            return true;
        }

        public bool Sum(double aNumber)
        {
            setKindAndthrowIfWrongKind(Kind.Sum);

            aNumbers.Add(aNumber);
            return true;
        }

        public bool Median(double aNumber)
        {
            setKindAndthrowIfWrongKind(Kind.Median);

            aNumbers.Add(aNumber);
            return true;
        }
        public bool StandardDeviation(double aNumber)
        {
            setKindAndthrowIfWrongKind(Kind.StandardDeviation);

            aNumbers.Add(aNumber);
            return true;
        }
        /// <summary>
        /// Whenever kind is set, at least one number has been added, so Min, Max and Average never
        /// see an empty list; for example, Max(3) then Max(7) gives 7.
        /// </summary>
        public double GetValue()
        {
            switch (kind)
            {
                case Kind.Min:
                    return aNumbers.Min();
                case Kind.Max:
                    return aNumbers.Max();
                case Kind.Sum:
                    return aNumbers.Sum();
                case Kind.Average:
                    return aNumbers.Average();
                case Kind.Median:
                    return MathStatistics.CalculateMedian(aNumbers.ToArray());
                case Kind.StandardDeviation:
                    return MathStatistics.StandardDeviation(aNumbers.ToArray());
                default:
                    // Reached when no aggregate method was called on this instance.
                    throw new Exception("Not implemented");
            }
        }

        private void setKindAndthrowIfWrongKind(Kind aKind)
        {
            // For example, Sum(2) then Max(5) throws here, while Sum(2) then Sum(5) is allowed and
            // later gives 7.
            if (kind != Kind.NotSet && kind != aKind)
                throw new ElvoTraParseException("Count expression uses multiple math methods");

            kind = aKind;
        }
    }
}
