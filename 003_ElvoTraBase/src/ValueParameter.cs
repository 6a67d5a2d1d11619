/*
 * A generic parameter value with change notification. Setting Value ignores equal values, raises
 * PropertyChanged, then runs the Parameter change hooks. ValueSilent assigns through Value while a
 * counter marks the assignment as silent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ElvoTra.Base
{
    /// <summary>
    /// Setting with a single value of any type; the value change works like StringParameter:
    /// equal values are ignored, silent assignments skip OnParameterChanged.
    /// </summary>
    [DataContract]
    public abstract class ValueParameter<T> : Parameter
    {
        private T parameterValue;
        private int isSilentCount;

        protected ValueParameter(string aName, T aDefaultValue) : base(aName)
        {
            parameterValue = aDefaultValue;
        }

        [DataMember]
        public T Value
        {
            get => parameterValue;
            set
            {
                // EqualityComparer<T>.Default uses IEquatable<T> when T provides it and treats two
                // nulls as equal, so such assignments raise nothing.
                if (EqualityComparer<T>.Default.Equals(parameterValue, value))
                {
                    return;
                }
                parameterValue = value;
                PropChanged(nameof(Value));
                // This hook runs for every real change and is told whether it is silent;
                // doOnParameterChanged below runs only for non-silent changes.
                doOnParameterChangedAlsoIfSilent(isSilentCount > 0);
                if (isSilentCount <= 0)
                {
                    doOnParameterChanged();
                }
            }
        }

        public T ValueSilent
        {
            set
            {
                try
                {
                    // A counter rather than a flag, so nested silent assignments stay silent until
                    // the outermost one returns. The finally block restores the count even when a
                    // handler throws.
                    isSilentCount++;
                    Value = value;
                }
                finally
                {
                    isSilentCount--;
                }
            }
        }

        public override string ToString()
        {
            return base.ToString() + " - " + Value;
        }
    }
}
