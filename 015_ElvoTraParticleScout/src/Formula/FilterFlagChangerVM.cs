/*
 * Bindable state for a single quick-filter row: its name, its expression text and four commands.
 * The owner assigns these commands after construction, and views follow them through the change
 * notifications.
 */
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Formula
{
    public class FilterFlagChangerVM : VMBase
    {
        private string filterName;

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string filterExpression = "";

        public ActionCommand FlagOnlyCommand { get; set; }
        public ActionCommand AddToFlaggedCommand { get; set; }
        public ActionCommand RemoveFromFlaggedCommand { get; set; }
        public ActionCommand UseAsFormulaCommand { get; set; }

        /// <summary>
        /// Notifies only when the value actually changes, using string value equality.
        /// </summary>
        public string FilterName
        {
            get { return filterName; }
            set {
                if (filterName != value)
                {
                    filterName = value;
                    PropChanged(nameof(FilterName));
                }
            }
        }

        public string FilterExpression
        {
            get { return filterExpression; }
            set {
                if (filterExpression != value)
                {
                    filterExpression = value;
                    PropChanged(nameof(FilterExpression));
                }
            }
        }
    }
}
