/*
 * Carries a wheel change amount to handlers, which can set IsAllowed, initially true, to false to
 * refuse it.
 */
using System;
using System.Windows.Controls;

namespace ElvoTra.Base
{
    public class WheelChangeEventArgs : EventArgs
    {
        public WheelChangeEventArgs(double aWheelDifference)
        {
            WheelDifference = aWheelDifference;
            IsAllowed = true;
        }

        public double WheelDifference { get; private set; }

        public bool IsAllowed { get; set; }
    }
}
