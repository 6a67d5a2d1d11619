/*
 * Holds an immutable closed Z range. The constructor rejects a min greater than max, and IsInRange
 * includes both ends, so ZStepperLimits(-100, 100) accepts -100 and 100 themselves.
 */
using System;

namespace ElvoTra.COM.Positioner
{
    public class ZStepperLimits
    {
        public ZStepperLimits(double min, double max)
        {
            if (min > max)
            {
                throw new ArgumentException("min must be <= max");
            }

            Min = min;
            Max = max;
        }

        public double Min { get; }

        public double Max { get; }

        public bool IsInRange(double aValue)
        {
            return aValue >= Min && aValue <= Max;
        }
    }
}
