/*
 * Copies values, one parameter at a time, between the typed parameter VMs of the UI editor and
 * their persisted parameter configs. Both directions dispatch on the concrete VM type (double,
 * bool or string), and each type maps to its matching config class. ConfigToVM also resets a VM to
 * default values when no matching config is given, which is how unused parameters are shown.
 */
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Formula.UIEditor
{
    /// <summary>
    /// Converts configs to VM and other way around.
    /// </summary>
    public static class ConfigVMConverter
    {
        /// <summary>
        /// Converts a config to one single VM
        /// </summary>
        /// <remarks>ParamName is not be able to converted this way due to empty configs</remarks>
        public static void ConfigToVM(FormulaUIParamBaseVM aVM, FormulaParamBaseConfig aMatchParam)
        {
            // Any non-null config marks the parameter as used, even a config of a different type
            // that then falls into a reset branch below.
            aVM.UseParam = aMatchParam != null;

            if (aVM is DoubleParamVM doubleParamVM)
            {
                if (aMatchParam is FormulaParamDoubleConfig c)
                {
                    doubleParamVM.GreaterParam.Value = c.GreaterValue;
                    doubleParamVM.SmallerParam.Value = c.SmallerValue;
                }
                else
                {
                    // Without a double config both bounds are cleared, so a config produced from
                    // this VM later renders as no condition at all.
                    doubleParamVM.GreaterParam.Value = null;
                    doubleParamVM.SmallerParam.Value = null;
                }
            }
            else if (aVM is BoolParamVM boolParamVM)
            {
                if (aMatchParam is FormulaParamBoolConfig c)
                {
                    boolParamVM.BoolParam.Value = c.IsSet;
                }
                else
                {
                    // Without a config the flag defaults to true, so turning the parameter on
                    // filters for the flag being set.
                    boolParamVM.BoolParam.Value = true;
                }
            }
            else if (aVM is StringParamVM stringParamVM)
            {
                if (aMatchParam is FormulaParamStringConfig c)
                {
                    stringParamVM.StringParam.Value = c.StringValue;
                    stringParamVM.ExactMatch.Value = c.ExactMatch;
                }
                else
                {
                    stringParamVM.StringParam.Value = null;
                    // The reset state is no search text and Contains matching rather than exact
                    // matching.
                    stringParamVM.ExactMatch.Value = false;
                }
            }
        }

        /// <summary>
        /// Converts a given <see cref="FormulaUIParamBaseVM"/> parameter to one config.
        /// </summary>
        public static FormulaParamBaseConfig VMToConfig(FormulaUIParamBaseVM aParamVM)
        {
            // The name is taken from the VM itself, because ConfigToVM cannot copy a name from a
            // null config.
            if (aParamVM is DoubleParamVM doubleParamVM)
            {
                return new FormulaParamDoubleConfig(aParamVM.ParamName)
                {
                    GreaterValue = doubleParamVM.GreaterParam.Value,
                    SmallerValue = doubleParamVM.SmallerParam.Value,
                };
            }
            else if (aParamVM is BoolParamVM boolParamVM)
            {
                return new FormulaParamBoolConfig(aParamVM.ParamName)
                {
                    IsSet = boolParamVM.BoolParam.Value,
                };
            }
            else if (aParamVM is StringParamVM stringParamVM)
            {
                return new FormulaParamStringConfig(aParamVM.ParamName)
                {
                    StringValue = stringParamVM.StringParam.Value ?? "",
                    ExactMatch = stringParamVM.ExactMatch.Value
                };
            }
            // Any other VM type has no config mapping and fails here.
            throw new System.ArgumentException("Not Implemented");
        }
    }
}
