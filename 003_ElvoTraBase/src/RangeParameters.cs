/*
 * Builds range parameters from two child value parameters named "Minimum" and "Maximum", which are
 * hooked up once in the base constructor; the two subclasses fix the element type to long or
 * DateTime and supply the child parameter objects.
 */
using System;
using System.Runtime.Serialization;

namespace ElvoTra.Base
{
    /// <summary>
    /// Range whose ends are plain value parameters; a change of either end is raised on the range.
    /// </summary>
    [DataContract]
    public abstract class ValueRangeParameter<T> : Parameter
    {
        protected ValueRangeParameter(string aName, ValueParameter<T> aValueMin, ValueParameter<T> aValueMax) : base(aName)
        {
            ValueMin = aValueMin;
            ValueMax = aValueMax;
            // Silent changes are hooked through their own event as well as normal ones; the
            // handlers are never removed, so both ends stay tied to this range.
            ValueMin.OnParameterChanged += doOnParameterChanged;
            ValueMax.OnParameterChanged += doOnParameterChanged;
            ValueMin.OnParameterChangedAlsoIfSilent += doOnParameterChangedAlsoIfSilent;
            ValueMax.OnParameterChangedAlsoIfSilent += doOnParameterChangedAlsoIfSilent;
        }

        [DataMember]
        public ValueParameter<T> ValueMin { get; private set; }

        [DataMember]
        public ValueParameter<T> ValueMax { get; private set; }
    }

    [DataContract]
    public class LongRangeParameter : ValueRangeParameter<long>
    {
        [DataContract]
        private class LongParameter : ValueParameter<long>
        {
            public LongParameter(string aName, long aValue) : base(aName, aValue) { }
        }

        /// <summary>
        /// Both ends default to 0, so a range made without bounds runs from 0 to 0.
        /// </summary>
        public LongRangeParameter(string aName, long aMinimum = 0, long aMaximum = 0)
            : base(aName, new LongParameter("Minimum", aMinimum), new LongParameter("Maximum", aMaximum))
        {
        }
    }

    [DataContract]
    public class DateTimeRangeParameter : ValueRangeParameter<DateTime>
    {
        /// <summary>
        /// Both ends default to DateTime.MinValue when no bounds are passed.
        /// </summary>
        public DateTimeRangeParameter(string aName, DateTime aMinimum = default, DateTime aMaximum = default)
            : base(aName, new DateTimeParameter("Minimum", aMinimum), new DateTimeParameter("Maximum", aMaximum))
        {
        }
    }
}
