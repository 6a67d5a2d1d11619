/*
 * Lets the user choose how a multi-component match result is shown: the mix or one single
 * component, plus a percentage display option and a minimum-weight threshold. Result bundles the
 * current choices into a fresh settings object on each read. IsMixSelected follows the selected
 * value so the view can switch between mix and component options.
 */
using System.Collections.Generic;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.TrueMatch
{
    internal class ChooseResultVM : VMBase
    {
        private bool isMixSelected;

        public BoolParameter ShowPercentagesInMix { get; } = new BoolParameter("Show Percentages");
        public DoubleParameter MinimumWeightPercentage { get; } = new DoubleParameter("Minimum Weight [%] of Selected Component", 0, 100, 3);

        public ChooseResultVM(int aNumComponents)
        {
            List<MultiComponentResultKind> possibleVals = new List<MultiComponentResultKind>()
            {
                MultiComponentResultKind.Mix,
                MultiComponentResultKind.Component1,
                MultiComponentResultKind.Component2
            };

            // Component3 is offered only for exactly three components. Any other count, such as 1
            // or 4, gets Mix, Component1 and Component2.
            if (aNumComponents == 3)
                possibleVals.Add(MultiComponentResultKind.Component3);

            SelectedResult = new EnumParameter<MultiComponentResultKind>("Selected Result", MultiComponentResultKind.Mix, possibleVals);
            // Keeps IsMixSelected in step with later selection changes.
            SelectedResult.OnParameterChanged += () =>
            {
                updateIsMixSelected();
            };

            // Needed at construction because the default selection is Mix while the field starts
            // as false. Without this call IsMixSelected would read false until the first change.
            updateIsMixSelected();
        }

        private void updateIsMixSelected()
        {
            IsMixSelected = SelectedResult.Value == MultiComponentResultKind.Mix;
        }

        public EnumParameter<MultiComponentResultKind> SelectedResult { get; private set; }

        public bool IsMixSelected
        {
            get { return isMixSelected; }
            set
            {
                if (isMixSelected != value)
                {
                    isMixSelected = value;
                    PropChanged(nameof(IsMixSelected));
                }
            }
        }

        public MultiComponentResultSettings Result
        {
            // Builds a new snapshot each time it is read. Later edits to the parameters do not
            // change a Result object that was already returned.
            get { return new MultiComponentResultSettings(SelectedResult.Value, MinimumWeightPercentage.Value, ShowPercentagesInMix.Value); }
        }
    }

    internal class DummyChooseResultVM : ChooseResultVM
    {
        /// <summary>
        /// Two-component instance with Component2 selected in advance.
        /// </summary>
        public DummyChooseResultVM() : base(2)
        {
            SelectedResult.Value = MultiComponentResultKind.Component2;
        }
    }
}
