/*
 * Float-valued range parameter whose two ends are FloatParameter objects built by the base
 * constructor, using steps of 0.1f and 1f.
 */
using System.Runtime.Serialization;

namespace ElvoTra.Base
{
    [DataContract]
    public class FloatRangeParameter : NumericRangeParameter<float>
    {
        #region ctor

        public FloatRangeParameter(string aName)
            : base(aName)
        {
            // The base constructor has already created ValueMin and ValueMax, so these assignments
            // reach both ends.
            this.SmallIncrement = 0.1f;
            this.LargeIncrement = 1f;
        }

        public FloatRangeParameter(string aName, float aMinimum, float aMaximum)
            : base(aName)
        {
            this.SmallIncrement = 0.1f;
            this.LargeIncrement = 1f;
            this.SetMinMax(aMinimum, aMaximum);
        }

        #endregion
    }
}
