/*
 * Specialises NumericParameter for int values, with a small step of 1 and a large step of 10,
 * because fractional steps are impossible.
 */
using System.Runtime.Serialization;

namespace ElvoTra.Base
{
    [DataContract]
    public class IntParameter : NumericParameter<int>
    {
        #region ctor

        public IntParameter(string aName)
            : base(aName)
        {
            SmallIncrement = 1;
            LargeIncrement = 10;
        }

        public IntParameter(string aName, int aMinimum, int aMaximum,
            int aInitialValue)
            : base(aName)
        {
            SmallIncrement = 1;
            LargeIncrement = 10;
            // The limits are applied first and the initial value after them, so Value is set
            // within the final range.
            SetMinMax(aMinimum, aMaximum);
            Value = aInitialValue;
        }

        #endregion

        #region public

        #endregion
    }
}
