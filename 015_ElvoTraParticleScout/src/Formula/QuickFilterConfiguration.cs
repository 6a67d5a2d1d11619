using ElvoTra.Base.Persistence;

namespace ElvoTra.ParticleScout.Formula
{
    /// <summary>
    /// The configuration of the quick filters stored in user’s settings. Consisting of <see cref="Filters"/> and <see cref="LastFormula"/> custom configurator.
    /// </summary>
    [ElvoTraSave("CFF9955B-BD59-470F-86C0-5A6B50A50207", Version = 5)]
    public class QuickFilterConfiguration : ILoadCompatible
    {
        /// <summary>
        /// Upgrades settings older than version 5, which held the last filter as a bare string.
        /// </summary>
        public void LoadCompatible(LoadCompatibleContent aDescription)
        {
            if (aDescription.GetVersion<QuickFilterConfiguration>() < 5)
            {
                string formulaExpression = aDescription.GetPropertyObject<string>("854712DB-F44C-447F-83A3-C5A0A727B5BF", "LastFilterExpression");
                // A missing old value becomes an empty expression so LastFormula is not left null
                // after the upgrade.
                LastFormula = new FormulaCustomConfig(formulaExpression ?? "");
            }
        }

        /// <summary>
        /// Filters added as quick filters.
        /// </summary>
        [ElvoTraSave("D4F14875-6BEC-4635-8282-1297DD599DAB", FirstVersion = 3)]
        public System.Collections.Generic.List<QuickFilterConfigurationEntry> Filters = new System.Collections.Generic.List<QuickFilterConfigurationEntry>();

        /// <summary>
        /// The formula or UI filter last used.
        /// </summary>
        [ElvoTraSave("F5425D1B-3099-45A9-A06D-EC6575D99CB2", FirstVersion = 5)]
        public FormulaBaseConfig LastFormula;
    }
}
