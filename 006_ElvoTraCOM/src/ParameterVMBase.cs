using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ElvoTra.Base;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
    /// <summary>
    /// Common part of every tree node: name, read-only flag, lock state and error text for failed
    /// writes.
    /// </summary>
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

        /// <summary>
        /// Refresh runs on a worker thread so reading a parameter does not block the UI.
        /// </summary>
        public ICommand UpdateCommand
        {
            get
            {
                if (updateCommand == null)
                {
                    updateCommand = new ActionCommand(() =>
                        {
                            Task.Run(() => { onUpdate(); });
                        }
                    );
                }

                return updateCommand;
            }
        }

        /// <summary>
        /// Empty by default; folders have nothing to read.
        /// </summary>
        public virtual void onUpdate()
        {
        }

        public bool IsLocked => lockToken != null;

        private ICommand lockCommand;

        private IDisposable lockToken;

        /// <summary>
        /// Enabled only while unlocked, so a node never holds two tokens.
        /// </summary>
        public ICommand LockCommand
        {
            get
            {
                if (lockCommand == null)
                {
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
        /// A failed lock shows the message on the node instead of throwing.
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

        /// <summary>
        /// Enabled only while locked, so lockToken is non-null when onUnlock runs.
        /// </summary>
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
}
