/*
 * Holds an array of parameter view models for binding. The setter notifies only when a different
 * array object is assigned, so editing elements in place raises nothing.
 * DummyFormulaUIParametersVM fills the array with fixed sample entries of the bool, double and
 * string kinds.
 */
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Formula.UIEditor
{
    public class FormulaUIParametersVM : VMBase
    {
        /// <summary>
        /// Starts as an empty array, not null, so FormulaUIEditor.GetConfig can call Any() on it
        /// before SetParams has run.
        /// </summary>
        private FormulaUIParamBaseVM[] parameters = new FormulaUIParamBaseVM[]{};
        public FormulaUIParamBaseVM[] Parameters
        {
            set
            {
                if (this.parameters != value)
                {
                    this.parameters = value;
                    this.PropChanged(nameof(this.Parameters));
                }
            }
            get => this.parameters;
        }
    }

    public class DummyFormulaUIParametersVM : FormulaUIParametersVM
    {
        public DummyFormulaUIParametersVM()
        {
            this.Parameters = CreateDummies();
        }

        public static FormulaUIParamBaseVM[] CreateDummies() => new FormulaUIParamBaseVM[]
        {
            new BoolParamVM("IsOversaturated", "Is Oversaturated", true, true),
            new DoubleParamVM("Area", "Area [µm]", false, 5.123),
            new StringParamVM("Material", "Material", true, "water", true),
            new DoubleParamVM("ConvexPerimeter", "Convex Perimeter [µm]", false, 0.909),
        };
    }
}
