/*
 * Specialises NumericParameter for float values, with a small step of 0.1f and a large step of 1
 * in both constructors.
 */
using System.Runtime.Serialization;

namespace ElvoTra.Base
{
    [DataContract]
    public class FloatParameter : NumericParameter<float>
    {
        #region ctor

        public FloatParameter(string aName)
            : base(aName)
        {
            SmallIncrement = 0.1f;
            LargeIncrement = 1;
        }

        public FloatParameter(string aName, float aMinimum, float aMaximum,
            float aInitialValue)
            : base(aName)
        {
            SmallIncrement = 0.1f;
            LargeIncrement = 1;
            // Limits go in before the initial value, so Value is assigned against the final range.
            SetMinMax(aMinimum, aMaximum);
            Value = aInitialValue;
        }

        #endregion
    }
}
