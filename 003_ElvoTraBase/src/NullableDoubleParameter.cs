/*
 * Double parameter whose value may be null, sharing the double steps of 0.1 and 1 and the
 * NumericParameter behaviour for the nullable type.
 */
using System;
using System.Runtime.Serialization;

namespace ElvoTra.Base
{
    [DataContract]
    public class NullableDoubleParameter : NumericParameter<Nullable<double>>
    {
        #region ctor

        public NullableDoubleParameter(string aName)
            : base(aName)
        {
            // Explicit casts make the literals match the nullable element type of the increments.
            this.SmallIncrement = (double?)0.1;
            this.LargeIncrement = (double?)1;
        }

        public NullableDoubleParameter(string aName, double aMinimum, double aMaximum,
            Nullable<double> aInitialValue)
            : base(aName)
        {
            this.SmallIncrement = (double?)0.1;
            this.LargeIncrement = (double?)1;
            // The limits are plain doubles and widen implicitly to double?, while the initial
            // value itself may be null.
            this.SetMinMax(aMinimum, aMaximum);
            this.Value = aInitialValue;
        }

        #endregion
    }
}
