using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Formula.UIEditor;

namespace ElvoTra.ParticleScout.Formula
{
    /// <summary>
    /// One filter configuration. Can be queried per filter name like "Elongated", "Non-Black", or "Organic".
    /// </summary>
    [ElvoTraSave("54DEC294-7638-491D-A25E-DA26F558564A", Version = 3)]
    public class QuickFilterConfigurationEntry : ILoadCompatible
    {
        /// <summary>
        /// The formula or UI filter name.
        /// </summary>
        [ElvoTraSave("71860CA9-5A2A-48C7-BB69-0A0A83899585")]
        public string FilterName;

        /// <summary>
        /// The formula or UI filter.
        /// </summary>
        [ElvoTraSave("004E822E-7297-4AFB-81A6-97A815A7BCB9", FirstVersion = 3)]
        public FormulaBaseConfig Formula;

        /// <summary>
        /// Parameterless constructor for the persistence loader, which fills the fields afterwards.
        /// </summary>
        private QuickFilterConfigurationEntry()
        {
            FilterName = null;
            Formula = null;
        }

        /// <summary>
        /// Creates a new <see cref="QuickFilterConfigurationEntry"/> with a <paramref name="aFilterName"/> and corresponding <paramref name="aFormulaConfig"/>.
        /// </summary>
        public QuickFilterConfigurationEntry(string aFilterName, FormulaBaseConfig aFormulaConfig)
        {
            FilterName = aFilterName;
            Formula = aFormulaConfig;
        }

        /// <summary>
        /// Load compatible
        /// </summary>
        public void LoadCompatible(LoadCompatibleContent aDescription)
        {
            // Entries saved before version 3 stored a plain expression string instead of a
            // Formula; it is wrapped as a custom formula.
            if (aDescription.GetVersion<QuickFilterConfigurationEntry>() < 3)
            {
                // A missing old value gives a custom formula with a null expression here, unlike
                // the configuration's upgrade which substitutes "".
                string formulaExpression = aDescription.GetPropertyObject<string>("090B49A6-3F84-4C9A-B4D4-97C9C8CF2A48", "FilterExpression");
                Formula = new FormulaCustomConfig(formulaExpression);
            }
        }
    }
}
