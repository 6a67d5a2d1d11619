using System;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Formula.UIEditor;

namespace ElvoTra.ParticleScout.Formula
{
    /// <summary>
    /// MVVM for quick filters. A quick filter has one formula assigned and can be configured using <see cref="QuickFilterManager"/>.
    /// </summary>
    public class QuickFilterVM : VMBase
    {
        private string filterName = "";
        private string filterExpression = "";

        /// <summary>
        /// Create
        /// </summary>
        public QuickFilterVM(string aFilterName, FormulaBaseConfig aFormulaConfig)
        {
            // Raises OnFilterChanged during construction, but nobody can have subscribed yet.
            FilterName = aFilterName;
            FormulaConfig = aFormulaConfig;
            // Needed to derive FilterExpression; the assignment above alone would leave it empty.
            SetFormula(aFormulaConfig);
        }

        /// <summary>
        /// Filter name changed or formula changed (which does also change <see cref="FilterExpression"/>).
        /// </summary>
        public event Action OnFilterChanged;

        /// <summary>
        /// Sets the formula and also sets the filter expression.
        /// </summary>
        internal void SetFormula(FormulaBaseConfig aFormulaConfig)
        {
            // Throws for unknown config types via ConfigToFormulaString.
            FormulaConfig = aFormulaConfig;
            // OnFilterChanged fires only when the generated text differs, so a new config with
            // identical text raises no event.
            FilterExpression = FormulaStringCreator.ConfigToFormulaString(aFormulaConfig);
        }

        /// <summary>
        /// The formula configuration of this filter.
        /// </summary>
        public FormulaBaseConfig FormulaConfig { get; private set; }

        /// <summary>
        /// The filter name shown by the combobox.
        /// </summary>
        public string FilterName
        {
            get { return filterName; }
            set
            {
                if (filterName != value)
                {
                    filterName = value;
                    PropChanged(nameof(FilterName));
                    // Name edits fire OnFilterChanged, which makes the manager persist the list.
                    OnFilterChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// The custom filter expression.
        /// </summary>
        public string FilterExpression
        {
            get { return filterExpression; }
            set
            {
                if (filterExpression != value)
                {
                    filterExpression = value;
                    PropChanged(nameof(FilterExpression));
                    OnFilterChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// For developers
        /// </summary>
        public override string ToString()
        {
            return "QuickFilter \"" + FilterName + "\": " + FilterExpression;
        }
    }
}
