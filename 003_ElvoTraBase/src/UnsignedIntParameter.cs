/*
 * Specialises NumericParameter for uint values, with steps of 1 and 10. The type cannot hold
 * negative values.
 */
using System.Runtime.Serialization;

namespace ElvoTra.Base
{
    [DataContract]
    public class UnsignedIntParameter : NumericParameter<uint>
    {
        #region ctor

        public UnsignedIntParameter(string aName)
            : base(aName)
        {
            SmallIncrement = 1;
            LargeIncrement = 10;
        }

        public UnsignedIntParameter(string aName, uint aMinimum, uint aMaximum,
            uint aInitialValue)
            : base(aName)
        {
            SmallIncrement = 1;
            LargeIncrement = 10;
            // The limits are set before the initial value, so Value is assigned within the final
            // range.
            SetMinMax(aMinimum, aMaximum);
            Value = aInitialValue;
        }

        #endregion

        #region public

        #endregion
    }
}
