using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ElvoTra.Base;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
    public abstract class ParameterVMBase<T> : ParameterVMBase
    {
        private ICommand updateValueCommand;

        private string errorTextGetValue;
        private T aValue;

        protected abstract T getValue();
        protected abstract Task setValue(T value);

        protected ParameterVMBase(IWITecControlParameterLocker aLocker, ICOMParameter aBaseParameter)
            : base(aLocker, aBaseParameter)
        { }

        public ICommand UpdateValueCommand
        {
            get
            {
                if (updateValueCommand == null)
                {
                    updateValueCommand = new ActionCommand(() => onUpdate());
                }

                return updateValueCommand;
            }
        }

        public string ErrorTextGetValue
        {
            get
            {
                return errorTextGetValue;
            }
            set
            {
                if (errorTextGetValue != value)
                {
                    errorTextGetValue = value;
                    PropChanged(nameof(ErrorTextGetValue));
                }
            }
        }

        public override void onUpdate()
        {
            try
            {
                aValue = getValue();
                ErrorTextSetValue = null;
            }
            catch (Exception e)
            {
                ErrorTextSetValue = e.Message;
            }

            // Raised even when the read fails; Value then keeps its previous content.
            Changed(nameof(Value));
        }

        public T Value
        {
            get
            {
                return aValue;
            }

            set
            {
                // Stored before the write finishes so the getter returns it at once; a successful
                // read in onUpdate later overwrites it with the value read back.
                aValue = value;
                propertySetValue(value);
            }
        }

        /// <summary>
        /// async void, started from the Value setter without awaiting. Every exception from
        /// setValue is caught here, and onUpdate always runs afterwards, success or failure.
        /// </summary>
        private async void propertySetValue(T aValue)
        {
            try
            {
                await setValue(aValue);
                ErrorTextGetValue = null;
            }
            catch (Exception e)
            {
                ErrorTextGetValue = e.Message;
            }

            onUpdate();
        }
    }
}
