using System;

namespace ElvoTra.Base
{
    /// <summary>
    /// A view model shown as a tab page of a Navigation.
    /// </summary>
    public class VMPage : VMBase
    {
        private string title = "";

        /// <summary>
        /// Raised with this page when it wants to be closed without asking the user.
        /// </summary>
        public event Action<object> CloseRequestEvent;

        protected void RequestClose() => CloseRequestEvent?.Invoke(this);

        public string Title
        {
            get => title;
            set
            {
                if (title != value)
                {
                    title = value;
                    PropChanged();
                }
            }
        }

        /// <summary>
        /// True while the page holds changes that closing would lose.
        /// </summary>
        public virtual bool HasContentChanged => false;

        /// <summary>
        /// Asks the user when needed; false keeps the page open.
        /// </summary>
        public virtual bool TryCloseAskUser() => true;
    }
}
