/*
 * Holds the export commands and the display-column-order choice; the setter raises PropChanged and
 * OnSettingsChanged only on a real change, so assigning the current value notifies nobody.
 */
using System;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    public class DatabaseSearchExportVM : VMBase
    {
        private bool useDisplayColumnOrder;

        public ActionCommand CopyOriginalToClipboardCommand { get; set; }
        public ActionCommand CopyDemixesToClipboardCommand { get; set; }
        public ActionCommand SaveAllResultsToASCIITableFileCommand { get; set; }

        /// <summary>
        /// Listeners read UseDisplayColumnOrder back after it changes.
        /// </summary>
        public event Action OnSettingsChanged;


        public bool UseDisplayColumnOrder
        {
            get => useDisplayColumnOrder;
            set
            {
                if (useDisplayColumnOrder != value)
                {
                    useDisplayColumnOrder = value;
                    PropChanged();
                    OnSettingsChanged?.Invoke();
                }
            }
        }
    }
}
