/*
 * Int-valued range parameter whose two ends are IntParameter objects created by the base
 * constructor, with steps of 1 and 10.
 */
using System.Runtime.Serialization;

namespace ElvoTra.Base
{
    [DataContract]
    public class IntRangeParameter : NumericRangeParameter<int>
    {
        #region ctor

        public IntRangeParameter(string aName)
            : base(aName)
        {
            this.SmallIncrement = 1;
            this.LargeIncrement = 10;
        }

        public IntRangeParameter(string aName, int aMinimum, int aMaximum)
            : base(aName)
        {
            // These assignments depend on the base constructor having already created both ends.
            this.SmallIncrement = 1;
            this.LargeIncrement = 10;
            this.SetMinMax(aMinimum, aMaximum);
        }

        #endregion
    }
}
