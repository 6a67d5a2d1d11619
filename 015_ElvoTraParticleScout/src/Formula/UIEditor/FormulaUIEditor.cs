/*
 * Builds a filter formula string from parameter view models that the user switches on and edits.
 * SetParams turns parameter descriptions into typed view models and wires every value edit and
 * every UseParam toggle to updateFormula. updateFormula rebuilds Formula from GetConfig, stores
 * that config as lastConfig and raises OnFormulaChanged. lastConfig is reapplied when the
 * parameters are replaced, and GetConfig returns it while no parameters are loaded.
 */
using System;
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Formula.UIEditor
{
    public class FormulaUIEditor
    {
        public readonly FormulaUIEditorVM VM = new FormulaUIEditorVM();

        public string Formula { get; private set; }  = "";

        /// <summary>
        /// Set while SetByConfig runs, so the change handlers it triggers still refresh Formula but
        /// do not overwrite lastConfig or raise OnFormulaChanged.
        /// </summary>
        private bool ignoreParameterChange = false;

        private FormulaUIParamsConfig lastConfig = null;

        public event Action OnFormulaChanged;

        public FormulaUIEditor(FormulaParameter[] aParams = null)
        {
            if (aParams != null)
            {
                SetParams(aParams);
            }
        }

        /// <summary>
        /// Replaces all view models. A previously applied config is then pushed into the new ones
        /// by parameter name.
        /// </summary>
        public void SetParams(FormulaParameter[] aParams)
        {
            VM.AllParametersVM.Parameters = createVMParameters(aParams);
            if (lastConfig != null)
            {
                SetByConfig(lastConfig);
            }
            updateUsedParameters();
        }

        private void updateUsedParameters()
        {
            VM.UsedParametersVM.Parameters =
                VM.AllParametersVM.Parameters
                    .Where(x => x.UseParam)
                    .ToArray();
        }

        /// <summary>
        /// Each view model looks up its entry in aConfig.Params by exact string equality on
        /// ParamName and passes the result to ConfigToVM. The finally block clears the suppression
        /// flag even if a conversion throws.
        /// </summary>
        public void SetByConfig(FormulaUIParamsConfig aConfig)
        {
            lastConfig = aConfig;

            this.ignoreParameterChange = true;
            try
            {
                this.VM.AllParametersVM.Parameters.ForEach(aParamVM =>
                {
                    FormulaParamBaseConfig config = aConfig.Params.SingleOrNull(a => a.ParamName == aParamVM.ParamName);
                    ConfigVMConverter.ConfigToVM(aParamVM, config);
                });
                updateUsedParameters();
                updateFormula();
            }
            finally
            {
                this.ignoreParameterChange = false;
            }
        }

        /// <summary>
        /// When no parameters are loaded yet, lastConfig is returned. For example, SetByConfig(cfg)
        /// called before SetParams makes GetConfig return cfg unchanged. Otherwise only parameters
        /// with UseParam set are included.
        /// </summary>
        public FormulaUIParamsConfig GetConfig()
        {
            if (!this.VM.AllParametersVM.Parameters.Any() && this.lastConfig != null)
            {
                return this.lastConfig;
            }

            return new FormulaUIParamsConfig()
            {
                Params = this.VM.AllParametersVM.Parameters
                    .Where(x => x.UseParam)
                    .Select(x => ConfigVMConverter.VMToConfig(x))
                    .ToList(),
            };
        }

        private FormulaUIParamBaseVM[] createVMParameters(FormulaParameter[] aParams)
        {
            FormulaUIParamBaseVM[] arrParams = aParams.Select(x => convertParameterToVM(x)).ToArray();
            // The callback registered for "UseParam" keeps the used list and the formula in step
            // with each toggle.
            arrParams.ForEach(x => x.CallOnChanged("UseParam", () =>
            {
                updateUsedParameters();
                this.updateFormula();
            }));
            return arrParams;
        }

        private void updateFormula()
        {
            // Recomputed even while changes are suppressed, so Formula always reflects the current
            // view models.
            Formula = FormulaStringCreator.CreateParamsFormulaString(this.GetConfig());
            if (!this.ignoreParameterChange)
            {
                lastConfig = this.GetConfig();
                this.OnFormulaChanged?.Invoke();
            }
        }

        /// <summary>
        /// Supports exactly three types: String, Bool and Double. Any other type throws. Bool
        /// parameters start unchecked with their value set to true.
        /// </summary>
        private FormulaUIParamBaseVM convertParameterToVM(FormulaParameter x)
        {
            if (x.Type == ParameterType.String)
            {
                StringParamVM vm = new StringParamVM(x.Name, x.DisplayName);
                vm.StringParam.OnParameterChanged += () => { this.updateFormula(); };
                vm.ExactMatch.OnParameterChanged += () => { this.updateFormula(); };
                return vm;
            }

            if (x.Type == ParameterType.Bool)
            {
                BoolParamVM vm = new BoolParamVM(x.Name, x.DisplayName, false, true);
                vm.BoolParam.OnParameterChanged += () => { this.updateFormula(); };
                return vm;
            }

            if (x.Type == ParameterType.Double)
            {
                DoubleParamVM vm = new DoubleParamVM(x.Name, x.DisplayName);
                vm.GreaterParam.OnParameterChanged += () => { this.updateFormula(); };
                vm.SmallerParam.OnParameterChanged += () => { this.updateFormula(); };
                return vm;
            }

            throw new Exception("Not Implemented");
        }

        /// <summary>
        /// Applies an empty config, so lastConfig becomes that empty config rather than null.
        /// </summary>
        internal void ClearLastConfig()
        {
            this.SetByConfig(new FormulaUIParamsConfig());
        }
    }
}
