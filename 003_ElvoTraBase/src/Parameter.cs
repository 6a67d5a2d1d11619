/*
 * Abstract base for every named, serializable parameter. It holds a name, a description and
 * enabled, read-only and busy flags that raise property notifications through PropChanged. It also
 * offers two events. OnParameterChanged carries no arguments, while OnParameterChangedAlsoIfSilent
 * passes whether the change was silent. Subclasses raise them through the protected do methods.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;

namespace ElvoTra.Base
{
    /// <summary>
    /// The flag tells handlers whether the change that triggered the event was silent.
    /// </summary>
    public delegate void OnParameterValueChangedAlsoIfSilentFunction(bool isSilent);

    /// <summary>
    /// The known types let the data contract serializer resolve each concrete subclass from members
    /// typed as Parameter. IsReference = true keeps shared instances as single objects in the
    /// serialized graph.
    /// </summary>
    [KnownType(typeof(IntParameter))]
    [KnownType(typeof(UnsignedIntParameter))]
    [KnownType(typeof(UnsignedLongParameter))]
    [KnownType(typeof(FloatParameter))]
    [KnownType(typeof(DoubleParameter))]
    [KnownType(typeof(BoolParameter))]
    [KnownType(typeof(ActionParameter))]
    [KnownType(typeof(ActionVoidParameter))]
    [KnownType(typeof(StringParameter))]
    [KnownType(typeof(ListParameter<string>))]
    [KnownType(typeof(DoubleRangeParameter))]
    [KnownType(typeof(FloatRangeParameter))]
    [KnownType(typeof(IntRangeParameter))]
    [KnownType(typeof(LongRangeParameter))]
    [KnownType(typeof(DateTimeRangeParameter))]
    [KnownType(typeof(PointParameter))]
    [KnownType(typeof(DoubleArrayParameter))]
    [KnownType(typeof(DateTimeParameter))]
    [KnownType(typeof(NullableDoubleParameter))]
    [DataContract(IsReference = true)]
    public abstract class Parameter : VMBase
    {
        #region ctor

        /// <summary>
        /// A name is mandatory, and null or empty names are rejected with ArgumentException before
        /// any state is set.
        /// </summary>
        public Parameter(string aName)
        {
            if (aName == null || aName == "")
            {
                throw (new System.ArgumentException("Parameter name must be set !"));
            }
            Name = aName;
        }

        #endregion

        #region public

        [DataMember]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // Assigning an equal name does nothing, so no notification is raised.
                if (name != value)
                {
                    name = value;
                    PropChanged("Name");
                }
            }
        }

        [DataMember]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                if (description != value)
                {
                    description = value;
                    PropChanged("Description");
                }
            }
        }


        [DataMember]
        public virtual bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            // Unlike the other setters, this one raises a notification even when the value is
            // unchanged. NumericRangeParameter overrides it to apply to both ends.
            set
            {
                isEnabled = value;
                PropChanged("IsEnabled");
            }
        }

        [DataMember]
        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                if (isReadOnly != value)
                {
                    isReadOnly = value;
                    PropChanged("IsReadOnly");
                }
            }
        }

        [DataMember]
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    PropChanged("IsBusy");
                }
            }
        }

        public event Action OnParameterChanged;

        /// <summary>
        /// The null check avoids invoking the event when no handler is subscribed.
        /// </summary>
        protected void doOnParameterChanged()
        {
            if (OnParameterChanged != null)
            {
                OnParameterChanged();
            }
        }

        /// <summary>
        /// This event is raised for silent and non-silent changes alike. NumericRangeParameter uses
        /// it to repair its minimum and maximum.
        /// </summary>
        public event OnParameterValueChangedAlsoIfSilentFunction OnParameterChangedAlsoIfSilent;

        protected void doOnParameterChangedAlsoIfSilent(bool isSilent)
        {
            if (OnParameterChangedAlsoIfSilent != null)
            {
                OnParameterChangedAlsoIfSilent(isSilent);
            }
        }
        #endregion

        #region private

        string description;
        /// <summary>
        /// The name starts empty, but the constructor always replaces it with a non-empty value.
        /// </summary>
        string name = "";
        bool isReadOnly;
        /// <summary>
        /// Parameters start enabled, while read-only and busy default to false.
        /// </summary>
        bool isEnabled = true;
        bool isBusy;

        #endregion
    }
}
