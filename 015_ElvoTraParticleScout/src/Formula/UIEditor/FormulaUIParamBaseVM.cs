/*
 * View models for one formula parameter each. The base class holds the parameter's name, its
 * display name and the UseParam switch, plus a command that turns the switch off. The derived
 * types add editable values for boolean, numeric-range and text parameters. Constructor arguments
 * only set initial values; FormulaUIEditor subscribes to each value's change event after
 * construction.
 */
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Formula.UIEditor
{
    public class FormulaUIParamBaseVM : VMBase
    {
        public readonly string ParamName;
        public string ParamDisplayName { get; }


        private bool useParam;
        public bool UseParam
            {
            set
            {
                if (this.useParam != value)
                {
                    this.useParam = value;
                    this.PropChanged(nameof(this.UseParam));
                }
            }
            get => this.useParam;
        }

        public ActionCommand RemoveFilterCommand { get; set; }

        public FormulaUIParamBaseVM(string aParamName, string aParamDisplayName, bool aUseParam = false)
        {
            this.ParamName = aParamName;
            this.ParamDisplayName = aParamDisplayName;
            this.UseParam = aUseParam;

            // Only clears UseParam. FormulaUIEditor watches that property and drops the parameter
            // from the used list and the formula.
            this.RemoveFilterCommand = new ActionCommand(() =>
            {
                this.UseParam = false;
            });
        }
    }

    public class BoolParamVM : FormulaUIParamBaseVM
    {
        public BoolParameter BoolParam { get; } = new BoolParameter("Yes");

        public BoolParamVM(string aParamName, string aParamDisplayName, bool aParamChecked = false, bool aValue = false) 
            : base(aParamName, aParamDisplayName, aParamChecked)
        {
            BoolParam.Value = aValue;
        }
    }

    public class DoubleParamVM : FormulaUIParamBaseVM
    {
        /// <summary>
        /// Two nullable bounds labelled ≥ and ≤. Both start null unless a value is passed to the
        /// constructor.
        /// </summary>
        public NullableDoubleParameter GreaterParam { get; } = new NullableDoubleParameter("≥");
        public NullableDoubleParameter SmallerParam { get; } = new NullableDoubleParameter("≤");

        public DoubleParamVM(string aParamName, string aParamDisplayName, bool aParamChecked = false, double? aGreater = null, double? aSmaller = null)
            : base(aParamName, aParamDisplayName, aParamChecked)
        {
            this.GreaterParam.Value = aGreater;
            this.SmallerParam.Value = aSmaller;
        }
    }

    public class StringParamVM : FormulaUIParamBaseVM
    {
        public StringParameter StringParam { get; set; } = new StringParameter("String", (string)null);
        /// <summary>
        /// Starts false unless aExactMatch is passed. FormulaUIEditor redraws the formula when it
        /// changes.
        /// </summary>
        public BoolParameter ExactMatch { get; } = new BoolParameter("Exact Match");

        public StringParamVM(string aParamName, string aParamDisplayName, bool aParamChecked = false, string aValue = null, bool aExactMatch = false)
            : base(aParamName, aParamDisplayName, aParamChecked)
        {
            this.StringParam.Value = aValue;
            this.ExactMatch.Value = aExactMatch;
        }
    }
}
