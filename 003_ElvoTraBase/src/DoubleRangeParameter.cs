/*
 * Double-valued range parameter whose minimum and maximum ends are DoubleParameter objects created
 * by the base constructor. It uses steps of 0.1 and 1, and adds helpers to read the pair as a
 * DoubleRange or to write both ends silently.
 */
using System.Runtime.Serialization;

namespace ElvoTra.Base
{
    [DataContract]
    public class DoubleRangeParameter : NumericRangeParameter<double>
    {
        #region ctor

        public DoubleRangeParameter(string aName)
            : base(aName)
        {
            this.SmallIncrement = 0.1;
            this.LargeIncrement = 1;
        }

        public DoubleRangeParameter(string aName, double aMinimum, double aMaximum)
            : base(aName)
        {
            this.SmallIncrement = 0.1;
            this.LargeIncrement = 1;
            this.SetMinMax(aMinimum, aMaximum);
        }

        #endregion

        #region public

        public DoubleRange GetRange()
        {
            // Copies the current minimum and maximum values into a new DoubleRange, so later edits
            // to the parameter do not change the returned range.
            return new DoubleRange(this.ValueMin.Value, this.ValueMax.Value);
        }

        public void SetRangeSilent(double aMin, double aMax)
        {
            ValueMin.ValueSilent = aMin;
            ValueMax.ValueSilent = aMax;
        }

        #endregion
    }
}
