namespace ElvoTra.ParticleScout.Measurement.VM
{
    using System.Collections.Generic;
    using System.Linq;
    using ElvoTra.Base;

    /// <summary>
    /// ViewModel class for displaying and managing measurement warnings.
    /// </summary>
    public class MeasurementWarningDisplayerVM : VMBase
    {
        /// <summary>
        /// Private field to store previous warning messages.
        /// </summary>
        private List<MeasurementWarningMessageVM> previousWarningMessages = new List<MeasurementWarningMessageVM>();

        /// <summary>
        /// Gets or sets the previous warning messages.
        /// </summary>
        public List<MeasurementWarningMessageVM> PreviousWarningMessages
        {
            get => this.previousWarningMessages;
            set
            {
                if (this.previousWarningMessages != value)
                {
                    this.previousWarningMessages = value;
                    this.PropChanged(nameof(this.PreviousWarningMessages));
                }
            }
        }

        /// <summary>
        /// Private field to store the selected warning message.
        /// </summary>
        private MeasurementWarningMessageVM selectedWarningMessage;

        /// <summary>
        /// Gets or sets the selected warning message.
        /// </summary>
        public MeasurementWarningMessageVM SelectedWarningMessage
        {
            get => this.selectedWarningMessage;
            set
            {
                // Reference inequality is enough here because each warning is its own instance.
                if (this.selectedWarningMessage != value)
                {
                    this.selectedWarningMessage = value;
                    this.PropChanged(nameof(this.SelectedWarningMessage));

                    // Deselection to null updates the binding but does not raise
                    // OnSelectedWarningMessageChanged, so handlers always receive a message.
                    if (value != null)
                    {
                        this.OnSelectedWarningMessageChanged?.Invoke(value);
                    }
                }
            }
        }

        /// <summary>
        /// Event triggered when the selected warning message changes.
        /// </summary>
        public event System.Action<MeasurementWarningMessageVM>? OnSelectedWarningMessageChanged;

        /// <summary>
        /// Private field to store the number of warnings.
        /// </summary>
        private int numberOfWarnings;

        /// <summary>
        /// Gets or sets the number of warnings.
        /// </summary>
        public int NumberOfWarnings
        {
            get => this.numberOfWarnings;
            set
            {
                if (this.numberOfWarnings != value)
                {
                    this.numberOfWarnings = value;
                    this.PropChanged(nameof(this.NumberOfWarnings));
                }
            }
        }

        /// <summary>
        /// Private field to store whether warnings are available.
        /// </summary>
        private bool areWarningsAvailable;

        /// <summary>
        /// Gets or sets whether warnings are available.
        /// </summary>
        public bool AreWarningsAvailable
        {
            get => this.areWarningsAvailable;
            set
            {
                if (this.areWarningsAvailable != value)
                {
                    this.areWarningsAvailable = value;
                    this.PropChanged(nameof(this.AreWarningsAvailable));
                }
            }
        }

        /// <summary>
        /// Adds a new warning message to the list of previous warning messages.
        /// </summary>
        /// <param name="aAutofocusWarningMessageVM">The warning message to add.</param>
        internal void AddWarningMessage(MeasurementWarningMessageVM aAutofocusWarningMessageVM)
        {
            // A new list is built instead of inserting into the current one, so the setter's
            // reference check sees a different instance and raises the change notification that
            // rebinds the view.
            var list = previousWarningMessages.ToList();
            // The newest warning goes first, so the list reads from most recent to oldest.
            list.Insert(0, aAutofocusWarningMessageVM);
            this.PreviousWarningMessages = list;

            this.AreWarningsAvailable = true;
            // Read after the setter runs, so the count already includes the warning just added.
            this.NumberOfWarnings = this.previousWarningMessages.Count;
        }

        /// <summary>
        /// Clears the view model by resetting the previous warning messages and setting AreWarningsAvailable to false.
        /// </summary>
        internal void ClearVM()
        {
            // A fresh empty list is assigned rather than clearing the old one, so the setter sees
            // a new instance and notifies the view.
            this.PreviousWarningMessages = new List<MeasurementWarningMessageVM>();
            // NumberOfWarnings is not reset here, so it keeps the previous count until the next
            // warning is added.
            this.AreWarningsAvailable = false;
        }
    }
}
