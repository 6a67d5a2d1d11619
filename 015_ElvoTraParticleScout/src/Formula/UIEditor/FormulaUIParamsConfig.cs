/*
 * Persisted form of a formula built in the UI editor. It is a list of per-parameter configs, with
 * one subclass each for bool, numeric-range and text parameters, all identified by ParamName. Each
 * type also has a non-public parameterless constructor that leaves ParamName null.
 */
using System.Collections.Generic;
using ElvoTra.Base.Persistence;

namespace ElvoTra.ParticleScout.Formula.UIEditor
{
    [ElvoTraSaveAttribute("3B88CC0A-DA7F-4ABE-8C4E-535F57A476BC")]
    public abstract class FormulaParamBaseConfig
    {
        [ElvoTraSave("A30F621A-A659-4AFB-BABB-DED7EBC4543C")]
        public string ParamName;

        protected FormulaParamBaseConfig()
        {
            this.ParamName = null;
        }

        public FormulaParamBaseConfig(string aName)
        {
            this.ParamName = aName;
        }
    }

    [ElvoTraSaveAttribute("D0A34288-CAA0-455B-881E-4C62EBB1795E")]
    public class FormulaParamBoolConfig : FormulaParamBaseConfig
    {
        [ElvoTraSave("90C56983-4DEE-46B9-AC28-EDF2851D0A47")]
        public bool IsSet;

        FormulaParamBoolConfig() : base()
        {
        }

        public FormulaParamBoolConfig(string aName) : base(aName)
        {
        }
    }

    [ElvoTraSaveAttribute("1692AD7E-6D4B-4286-BCC7-174B205B9634")]
    public class FormulaParamDoubleConfig : FormulaParamBaseConfig
    {
        [ElvoTraSave("308C8FA1-F43C-415E-BD0A-43A5B1B9D4F6")]
        public double? GreaterValue;
        [ElvoTraSave("218AD958-5463-4981-A5F5-404CBC48B204")]
        public double? SmallerValue;

        FormulaParamDoubleConfig() : base()
        {
        }

        public FormulaParamDoubleConfig(string aName) : base(aName)
        {
        }
    }

    [ElvoTraSaveAttribute("432FF39B-672F-4DC8-9637-6EA13597C737")]
    public class FormulaParamStringConfig : FormulaParamBaseConfig
    {
        [ElvoTraSave("F260CCBA-45A9-4DC7-A807-F38B617AB8F0")]
        public string StringValue = "";
        [ElvoTraSave("F19A137E-01BA-41C9-910C-59AC9B9A88C7")]
        public bool ExactMatch = false;

        FormulaParamStringConfig() : base()
        {
        }

        public FormulaParamStringConfig(string aName) : base(aName)
        {
        }
    }

    /// <summary>
    /// A formula built in the UI editor: one config for each parameter in use, joined with AND.
    /// </summary>
    [ElvoTraSaveAttribute("6E0C2B4A-8F51-4D3B-9C7E-2A1D5F8B3E64")]
    public class FormulaUIParamsConfig : FormulaBaseConfig
    {
        [ElvoTraSave("C4B7E1D2-3A95-4F68-8B2C-7D9E0A1F6B53")]
        public List<FormulaParamBaseConfig> Params = new List<FormulaParamBaseConfig>();
    }
}
