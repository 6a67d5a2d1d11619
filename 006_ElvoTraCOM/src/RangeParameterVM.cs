/*
 * Adds a minimum and a maximum, compared through IComparable, to a typed parameter view model.
 * Subclasses must read the range from their COM parameter.
 */
using System;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
    public abstract class RangeParameterVM<T> : ParameterVMBase<T> where T : IComparable

    {
        private T minValue;

        private T maxValue;

        public T MinValue
        {
            get => minValue;
            set
            {
                // CompareTo decides equality, so setting an equal bound raises no notification.
                if (minValue.CompareTo(value) != 0)
                {
                    minValue = value;
                    PropChanged("MinValue");
                }
            }
        }

        public T MaxValue
        {
            get => maxValue;
            set
            {
                if (maxValue.CompareTo(value) != 0)
                {
                    maxValue = value;
                    PropChanged("MaxValue");
                }
            }
        }

        protected RangeParameterVM(IWITecControlParameterLocker aLocker, ICOMParameter aBaseParameter) : base(aLocker,
            aBaseParameter)
        {
        }

        /// <summary>
        /// Subclasses return the range pair read from their COM parameter.
        /// </summary>
        protected abstract (T, T) getRange();
    }
}
