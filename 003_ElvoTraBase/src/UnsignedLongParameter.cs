/*
 * Specialises NumericParameter for ulong values, with steps of 1 and 10, for non-negative values
 * larger than uint allows.
 */
using System.Runtime.Serialization;

namespace ElvoTra.Base
{
    [DataContract]
    public class UnsignedLongParameter : NumericParameter<ulong>
    {
        #region ctor

        public UnsignedLongParameter(string aName)
            : base(aName)
        {
            SmallIncrement = 1;
            LargeIncrement = 10;
        }

        public UnsignedLongParameter(string aName, ulong aMinimum, ulong aMaximum,
            ulong aInitialValue)
            : base(aName)
        {
            SmallIncrement = 1;
            LargeIncrement = 10;
            // The limits come first and the initial value follows, so Value is assigned against
            // them.
            SetMinMax(aMinimum, aMaximum);
            Value = aInitialValue;
        }

        #endregion

        #region public

        #endregion
    }
}
