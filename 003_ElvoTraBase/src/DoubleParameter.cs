/*
 * Specialises NumericParameter for double values, setting a small step of 0.1 and a large step of
 * 1 in both constructors.
 */
using System.Runtime.Serialization;

namespace ElvoTra.Base
{
    [DataContract]
    public class DoubleParameter : NumericParameter<double>
    {
        #region ctor

        public DoubleParameter(string aName)
            : base(aName)
        {
            SmallIncrement = 0.1;
            LargeIncrement = 1;
        }

        public DoubleParameter(string aName, double aMinimum, double aMaximum,
            double aInitialValue)
            : base(aName)
        {
            SmallIncrement = 0.1;
            LargeIncrement = 1;
            // Limits are set before the initial value, so Value is assigned once the range is
            // already in place.
            SetMinMax(aMinimum, aMaximum);
            Value = aInitialValue;
        }

        #endregion
    }
}
