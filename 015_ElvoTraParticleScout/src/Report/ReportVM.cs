/*
 * Top-level report view model: it owns a ReportItemsVM, keeps the configuration editor view model
 * passed in, and exposes an error text and an Updating flag. Both properties raise change
 * notification only when their value actually changes.
 */
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Report
{
    public class ReportVM : VMBase
    {
        private string errorString;
        private bool updating;

        public ReportItemsVM ReportItemsVM { get; } = new ReportItemsVM();

        public ReportVM(ConfigurationEditorVM aConfigEditorVM)
        {
            ConfigurationEditorVM = aConfigEditorVM;
        }

        public ConfigurationEditorVM ConfigurationEditorVM { get; }
        public string ErrorString
        {
            get { return errorString; }
            set
            {
                if (errorString == value)
                    return;

                errorString = value;
                PropChanged(nameof(ErrorString));
            }
        }

        /// <summary>
        /// ReportIntegrator sets this during each recalculation, and the export command's
        /// can-execute check reads it.
        /// </summary>
        public bool Updating
        {
            get { return updating; }
            set
            {
                if (updating == value)
                    return;

                updating = value;
                PropChanged(nameof(Updating));
            }
        }
    }
}
