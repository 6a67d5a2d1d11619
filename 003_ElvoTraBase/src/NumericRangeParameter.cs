/*
 * Models a numeric range as two child NumericParameter<T> objects, ValueMin and ValueMax, which
 * the constructor creates according to the concrete subclass. Setting format, change style, limit
 * checks, limits and increments on the range copies each setting to both children, and getters
 * read it back from ValueMin. Change events from either child come back through handlers that keep
 * minimum no greater than maximum and then re-raise the event on the range. Subclass constructors
 * rely on the children already existing when the base constructor returns.
 */
using System;
using System.Runtime.Serialization;
namespace ElvoTra.Base
{
    /// <summary>
    /// Lets the data contract serializer resolve these concrete range types wherever this generic
    /// base is the declared type.
    /// </summary>
    [KnownType(typeof(IntRangeParameter))]
    [KnownType(typeof(FloatRangeParameter))]
    [KnownType(typeof(DoubleRangeParameter))]
    [DataContract]
    public abstract class NumericRangeParameter<T> : NumericRangeParameterBase where T : struct, IComparable
    {
        /// <summary>
        /// Backing fields for CheckMinimum and CheckMaximum. The range keeps its own copy and
        /// pushes the value into both children.
        /// </summary>
        bool checkMinimum;
        bool checkMaximum;

        #region ctor

        /// <summary>
        /// The base constructor runs before any subclass constructor body, yet `this` already has
        /// the concrete type. The type tests below therefore choose the matching child parameter
        /// class.
        /// </summary>
        public NumericRangeParameter(string aName)
            : base(aName)
        {
            IntRangeParameter intType = this as IntRangeParameter;

            if (intType != null)
            {
                intType.ValueMin = new IntParameter("Minimum");
                intType.ValueMax = new IntParameter("Maximum");
            }
            else
            {
                FloatRangeParameter floatType = this as FloatRangeParameter;

                if (floatType != null)
                {
                    floatType.ValueMin = new FloatParameter("Minimum");
                    floatType.ValueMax = new FloatParameter("Maximum");
                }
                else
                {
                    DoubleRangeParameter doubleType = this as DoubleRangeParameter;

                    if (doubleType != null)
                    {
                        doubleType.ValueMin = new DoubleParameter("Minimum");
                        doubleType.ValueMax = new DoubleParameter("Maximum");
                    }
                }
            }
            // Any subclass other than the three tested above gets no children, so construction
            // fails here instead of later on a null child.
            if (null == ValueMin || null == ValueMax)
            {
                throw new Exception("ValueMin or ValueMax not implemented");
            }

            // This goes through the overriding setter, which writes the style into both freshly
            // created children.
            this.ValueChangeStyle = NumericParameterValueChangeStyle.Linear;

            //Repair inconsistencies
            ValueMin.OnParameterChangedAlsoIfSilent += new OnParameterValueChangedAlsoIfSilentFunction((isSilent) => valueMin_OnParameterChangedAlsoIfSilent(isSilent));
            // Each child's silent-or-not change event first runs the min/max repair, which then
            // re-raises the event on the range with the same flag.
            ValueMax.OnParameterChangedAlsoIfSilent += new OnParameterValueChangedAlsoIfSilentFunction((isSilent) => valueMax_OnParameterChangedAlsoIfSilent(isSilent));

            // Forward OnParameterChange event
            ValueMin.OnParameterChanged += new Action(() => doOnParameterChanged());
            // A non-silent change of either end is forwarded as a change of the whole range.
            ValueMax.OnParameterChanged += new Action(() => doOnParameterChanged());
        }

        /// <summary>
        /// Example: with min 2 and max 5, setting min to 7 gives 7 &gt; 5, so max is set to 7.
        /// After the copy both ends are equal, so neither handler's comparison is true again.
        /// </summary>
        private void valueMin_OnParameterChangedAlsoIfSilent(bool isSilent)
        {
            if (ValueMin.Value.CompareTo(ValueMax.Value) > 0)
            {
                // The repair write keeps the silence of the change that caused it, using
                // ValueSilent or Value to match.
                if (isSilent)
                {
                    ValueMax.ValueSilent = ValueMin.Value;
                }
                else
                {
                    ValueMax.Value = ValueMin.Value;
                }
            }
            doOnParameterChangedAlsoIfSilent(isSilent);
        }

        /// <summary>
        /// This mirrors the minimum handler. With min 4 and max 9, setting max to 1 gives 1 &lt; 4,
        /// so min is lowered to 1.
        /// </summary>
        private void valueMax_OnParameterChangedAlsoIfSilent(bool isSilent)
        {
            if (ValueMax.Value.CompareTo(ValueMin.Value) < 0)
            {
                if (isSilent)
                {
                    ValueMin.ValueSilent = ValueMax.Value;
                }
                else
                {
                    ValueMin.Value = ValueMax.Value;
                }
            }
            doOnParameterChangedAlsoIfSilent(isSilent);
        }

        #endregion

        #region public

        /// <summary>
        /// The range counts as enabled only when both ends are enabled. The setter applies one
        /// value to both ends and raises no notification on the range itself.
        /// </summary>
        public override bool IsEnabled //From base class
        {
            get
            {
                return (this.ValueMin.IsEnabled && this.ValueMax.IsEnabled);
            }

            set
            {
                this.ValueMin.IsEnabled = value;
                this.ValueMax.IsEnabled = value;
            }
        }

        /// <summary>
        /// These give non-generic callers of NumericRangeParameterBase access to the two ends.
        /// </summary>
        public override Parameter ValueMinParameter
        {
            get
            {
                return this.ValueMin;
            }
        }

        public override Parameter ValueMaxParameter
        {
            get
            {
                return this.ValueMax;
            }
        }

        /// <summary>
        /// The ends have a protected setter, so only this class hierarchy and the serializer can
        /// replace them.
        /// </summary>
        [DataMember]
        public NumericParameter<T> ValueMin { get; protected set; }

        [DataMember]
        public NumericParameter<T> ValueMax { get; protected set; }

        [DataMember]
        public override string StringFormat
        {
            get
            {
                // ValueMin's format is reported as the range's format; the setter keeps both ends
                // the same.
                return ValueMin.StringFormat;
            }

            set
            {
                ValueMin.StringFormat = value;
                ValueMax.StringFormat = value;
            }
        }

        [DataMember]
        public override NumericParameterValueChangeStyle ValueChangeStyle
        {
            get { return ValueMin.ValueChangeStyle; }
            set
            {
                ValueMin.ValueChangeStyle = value;
                ValueMax.ValueChangeStyle = value;
            }
        }

        [DataMember]
        public override bool CheckMinimum
        {
            get { return checkMinimum; }
            set
            {
                // The range field and both children change, and a notification is raised, only
                // when the value actually differs.
                if (checkMinimum != value)
                {
                    checkMinimum = value;
                    ValueMin.CheckMinimum = value;
                    ValueMax.CheckMinimum = value;
                    PropChanged("CheckMinimum");
                }
            }
        }

        [DataMember]
        public override bool CheckMaximum
        {
            get { return checkMaximum; }
            set
            {
                if (checkMaximum != value)
                {
                    checkMaximum = value;
                    ValueMin.CheckMaximum = value;
                    ValueMax.CheckMaximum = value;
                    PropChanged("CheckMaximum");
                }
            }
        }

        /// <summary>
        /// Both ends receive the same outer limits, so either end can take any value within them.
        /// </summary>
        public void SetMinMax(T aMinimum, T aMaximum)
        {
            ValueMin.SetMinMax(aMinimum, aMaximum);
            ValueMax.SetMinMax(aMinimum, aMaximum);
            // The backing fields are written directly, skipping the property setters, so the
            // children's CheckMinimum and CheckMaximum are not set here. Notifications are raised
            // through Changed instead.
            checkMinimum = true;
            checkMaximum = true;
            Changed("CheckMinimum");
            Changed("CheckMaximum");
        }

        /// <summary>
        /// Both ends share the same lower bound, and SetMaximum below does the same for the upper
        /// bound.
        /// </summary>
        public void SetMinimum(T aMinimum)
        {
            ValueMin.SetMinimum(aMinimum);
            ValueMax.SetMinimum(aMinimum);
        }

        public void SetMaximum(T aMaximum)
        {
            ValueMin.SetMaximum(aMaximum);
            ValueMax.SetMaximum(aMaximum);
        }

        /// <summary>
        /// The pair of limits is passed to each end's SetMinMaxOnly, leaving the range's own check
        /// flags untouched.
        /// </summary>
        public void SetMinMaxOnly(T aMinimum, T aMaximum)
        {
            ValueMin.SetMinMaxOnly(aMinimum, aMaximum);
            ValueMax.SetMinMaxOnly(aMinimum, aMaximum);
        }

        [DataMember]
        public T SmallIncrement
        {
            // The increment is read from ValueMin, since the setter always writes the same value
            // to both ends.
            get
            {
                return ValueMin.SmallIncrement;
            }

            set
            {
                ValueMin.SmallIncrement = value;
                ValueMax.SmallIncrement = value;
            }
        }

        [DataMember]
        public T LargeIncrement
        {
            get
            {
                return ValueMin.LargeIncrement;
            }

            set
            {
                ValueMin.LargeIncrement = value;
                ValueMax.LargeIncrement = value;
            }
        }

        /// <summary>
        /// These are assigned through the properties, so both ends receive both increments.
        /// </summary>
        public void SetIncrements(T aSmallIncrement, T aLargeIncrement)
        {
            SmallIncrement = aSmallIncrement;
            LargeIncrement = aLargeIncrement;
        }

        #endregion
    }
}
