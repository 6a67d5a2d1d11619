/*
 * Exceptions the Z stepper raises for a target outside its limits, for a move that stalls before
 * the target, and for a move without a lock.
 */
namespace ElvoTra.COM.Positioner
{
    using System;

    public class ZStepperPositionOutOfLimitsException : Exception
    {
        /// <summary>
        /// Positions are formatted with two decimals in the current culture, e.g. "Requested z
        /// Position 150.00 is out of limits [-100.00,100.00]".
        /// </summary>
        public ZStepperPositionOutOfLimitsException(double requestedPosition, ZStepperLimits currentLimits)
            : base(string.Format("Requested z Position {0:F2} is out of limits [{1:F2},{2:F2}]", requestedPosition, currentLimits.Min, currentLimits.Max))
        {
        }
    }

    public class ZStepperPositionNotReachedException : Exception
    {
        public ZStepperPositionNotReachedException(double requestedPosition, double currentPosition)
            : base(string.Format("Requested z Position {0:F2} not reached. Current Position: {1:F2}", requestedPosition, currentPosition))
        {
        }
    }

    public class ZStepperNotLockedException : Exception
    {
    }

}
