/*
 * Wraps one floating-point parameter. The constructor binds either a status container or a float
 * modifier, together with interfaces for the range and for whether limits exist. SetValue checks
 * write access, then checks the value against the effective range, and finally narrows the value
 * to float before writing it. GetValue reads through whichever interface is bound.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ElvoTra.Base;
using BasicUniversalCOMServerLib;

namespace ElvoTra.COM.Client
{
    [ExcludeFromCodeCoverage]
    class COMFloatParameter : COMParameterBase, ICOMFloatParameter
    {
        private readonly IBUCSFloat modifier;
        private readonly IBUCSFloatMinMaxValues range;
        private readonly IBUCSStatusContainer statusContainer;
        private readonly IBUCSSingleValueHasLimits hasLimits;

        public COMFloatParameter(string aParameterName, IWITecControlCOMClient aCOMClient, ICOMParameterPoller aParameterPoller = null) : base(aCOMClient, aParameterName, aParameterPoller)
        {
            if (IsStatusParameter)
            {
                statusContainer = getStatusContainer();
            }
            else
            {
                modifier = getSubSystemDefaultInterface<IBUCSFloat>();
                range = getSubSystemDefaultInterface<IBUCSFloatMinMaxValues>();
                hasLimits = getSubSystemDefaultInterface<IBUCSSingleValueHasLimits>();
            }
        }

        public double GetValue()
        {
            if (statusContainer != null)
            {
                statusContainer.Update();
                statusContainer.GetSingleValueAsDouble(out var val);
                return val;
            }

            return modifier.GetValue();
        }

        public void SetValue(double aValue)
        {
            throwIfNoWriteAccess();
            // The range check compares the double value, and only then is the value narrowed to
            // float. A value such as 0.1 is therefore sent as the nearest float.
            throwIfValueOutOfRange(aValue);
            modifier.SetValue((float)aValue);
        }

        private void throwIfValueOutOfRange(double aValue)
        {
            // The check applies only when a range interface was bound, which happens only for
            // non-status parameters.
            if (range != null)
            {
                float min = getRangeMinimum();
                float max = getRangeMaximum();

                if (aValue < min || aValue > max)
                {
                    // Bounds are formatted with six decimals and an invariant culture, for example
                    // "[0.000000 - 10.000000]".
                    string rangeString = "[" + min.ToStringInvariant("F6") + " - " + max.ToStringInvariant("F6") + "]";
                    throw new COMParameterOutOfRangeException(ParameterName + ", value: " + aValue.ToStringInvariant("F6") + " out of allowed range " + rangeString);
                }
            }
        }

        private float getRangeMinimum()
        {
            // When the server reports no minimum, the reported value is replaced by
            // float.MinValue, so any finite value passes the lower bound. For example, a reported
            // minimum of 0 with HasMinimum false becomes float.MinValue.
            float min = range.GetMinimum();
            if (!hasLimits.HasMinimum())
            {
                min = float.MinValue;
            }
            return min;
        }

        private float getRangeMaximum()
        {
            // In the same way, when there is no maximum, float.MaxValue makes the upper bound
            // accept any finite value.
            float max = range.GetMaximum();
            if (!hasLimits.HasMaximum())
            {
                max = float.MaxValue;
            }
            return max;
        }

        public (double, double) GetRange()
        {
            if (range != null)
            {
                float min = getRangeMinimum();
                float max = getRangeMaximum();
                return (min, max);
            }
            // Without a range interface, as for status parameters, the result is (0, 0).
            return (0, 0);
        }

        #region IDisposable
        public void Dispose()
        {
            if (modifier != null)
            {
                releaseSubSystem(modifier);
            }
            if (statusContainer != null)
            {
                releaseSubSystem(statusContainer);
            }
        }
        #endregion
    }
}
