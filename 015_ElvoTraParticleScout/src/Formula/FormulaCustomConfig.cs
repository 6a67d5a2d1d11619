/*
 * Formula configuration holding a raw filter expression string, which is persisted through the
 * ElvoTraSave attributes on the class and the field.
 */
using ElvoTra.Base.Persistence;

namespace ElvoTra.ParticleScout.Formula
{

    [ElvoTraSave("EBA8E6EC-9933-4C04-B0A5-DBBE60CF1BCA")]
    public class FormulaCustomConfig : FormulaBaseConfig
    {
        [ElvoTraSave("51062183-4CB7-4565-AAFD-E2FF6A7DDB2C")]
        public string FilterExpression;
        
        /// <summary>
        /// Leaves the expression null; only this class can call this constructor.
        /// </summary>
        private FormulaCustomConfig()
        {
            FilterExpression = null;
        }

        public FormulaCustomConfig(string aFilterExpression)
        {
            FilterExpression = aFilterExpression;
        }
    }
}
