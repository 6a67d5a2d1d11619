/*
 * Holds the formula editor's two parameter lists: all parameters and the ones in use. The setters
 * compare references, but FormulaUIEditor assigns the inner Parameters arrays instead of replacing
 * these objects, so the notifications for those changes come from FormulaUIParametersVM.
 */
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Formula.UIEditor
{
    public class FormulaUIEditorVM : VMBase
    {
        private FormulaUIParametersVM allParametersVM = new FormulaUIParametersVM();
        public FormulaUIParametersVM AllParametersVM
        {
            set
            {
                if (this.allParametersVM != value)
                {
                    this.allParametersVM = value;
                    this.PropChanged(nameof(AllParametersVM));
                }
            }
            get => this.allParametersVM;
        }

        private FormulaUIParametersVM usedParametersVM = new FormulaUIParametersVM();
        public FormulaUIParametersVM UsedParametersVM
        {
            set
            {
                if (this.usedParametersVM != value)
                {
                    this.usedParametersVM = value;
                    this.PropChanged(nameof(UsedParametersVM));
                }
            }
            get => this.usedParametersVM;
        }
    }
}
