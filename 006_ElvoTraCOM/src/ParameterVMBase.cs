/*
 * Common view model for one COM parameter: name, description, read-only flag, error text, and
 * commands to update, lock and unlock it. The typed subclass keeps a cached value. Setting Value
 * stores it at once, writes it asynchronously through setValue, records any error, and then
 * re-reads the parameter through onUpdate. As a result, Value ends up showing what the parameter
 * holds. Locking goes through the shared locker and is tracked by one token per view model.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ElvoTra.Base;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
    public abstract class ParameterVMBase : VMBase
    {
        private readonly IWITecControlParameterLocker locker;
        private readonly ICOMParameter baseParameter;
        private string errorTextSetValue;

        protected ParameterVMBase(IWITecControlParameterLocker aLocker, ICOMParameter aBaseParameter)
        {
            locker = aLocker;
            baseParameter = aBaseParameter;
        }

        public string ErrorTextSetValue
        {
            get => errorTextSetValue;
            set
            {
                if (errorTextSetValue != value)
                {
                    errorTextSetValue = value;
                    PropChanged("ErrorTextSetValue");
                }
            }
        }

        public bool IsReadOnly { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Parameter => baseParameter.GetParameterName();

        private ICommand updateCommand;

        public ICommand UpdateCommand
        {
            get
            {
                if (updateCommand == null)
                {
                    updateCommand = new ActionCommand(() =>
                        {
                            // Runs the re-read on the thread pool, unlike UpdateValueCommand,
                            // which runs it on the calling thread.
                            Task.Run(() => { onUpdate(); });
                        }
                    );
                }

                return updateCommand;
            }
        }

        /// <summary>
        /// A no-op here, which folders keep; typed view models override it with a real read.
        /// </summary>
        public virtual void onUpdate()
        {
        }

        public bool IsLocked => lockToken != null;

        private ICommand lockCommand;

        private IDisposable lockToken;

        public ICommand LockCommand
        {
            get
            {
                if (lockCommand == null)
                {
                    // Lock is enabled only while no token is held, and Unlock only while one is.
                    // Through these commands, neither runs in the wrong state.
                    lockCommand = new ActionCommand(() =>
                        {
                            onLock();
                        }
                        , () => lockToken == null
                    );
                }

                return lockCommand;
            }
        }

        /// <summary>
        /// On failure the token stays null, so the view model remains unlocked and the exception
        /// message is shown.
        /// </summary>
        private void onLock()
        {
            try
            {
                lockToken = locker.LockParameter(baseParameter);
                Changed("IsLocked");
                ErrorTextSetValue = null;
            }
            catch (Exception e)
            {
                ErrorTextSetValue = e.Message;
            }
        }

        private ICommand unlockCommand;

        public ICommand UnlockCommand
        {
            get
            {
                if (unlockCommand == null)
                {
                    unlockCommand = new ActionCommand(() =>
                        {
                            onUnlock();
                        }
                        , () => lockToken != null
                    );
                }

                return unlockCommand;
            }
        }

        private void onUnlock()
        {
            lockToken.Dispose();
            lockToken = null;
            Changed("IsLocked");
        }
    }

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

        /// <summary>
        /// A failed read leaves the previous value in place and stores the message. Value is
        /// announced either way, so the view refreshes.
        /// </summary>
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
                // The field is set before the write, so the view shows the new value at once; the
                // re-read afterwards replaces it.
                aValue = value;
                propertySetValue(value);
            }
        }

        /// <summary>
        /// Declared async void, so the setter does not wait; exceptions from setValue are caught
        /// here.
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

            // Re-reading after every write, including a failed one, makes Value show what the
            // parameter holds. For example, if writing 5 fails while the parameter holds 3, Value
            // goes back to 3.
            onUpdate();
        }
    }
}
