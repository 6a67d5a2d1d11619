/*
 * Edits one sample-property report entry and funnels changes of its three string parameters into a
 * single OnChanged event.
 */
using System;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    public class SamplePropertyReportEntryVM : VMBase
    {
        public StringParameter DisplayString { get; } = new StringParameter("Display String");
        public StringParameter KeyNames { get; } = new StringParameter("Key Names");

        public StringParameter EmptyString { get; } = new StringParameter("String if not found");

        public SamplePropertyReportEntryVM()
        {
            DisplayString.OnParameterChanged += () => changed();
            KeyNames.OnParameterChanged += () => changed();
            EmptyString.OnParameterChanged += () => changed();
        }

        /// <summary>
        /// Chains to the parameterless constructor for the event wiring. OnChanged has no
        /// subscribers on a fresh instance, so setting these values raises nothing outside the
        /// object.
        /// </summary>
        public SamplePropertyReportEntryVM(string aDisplayString = null, string aKeyNames = null, string aEmptyString = null) : this()
        {
            DisplayString.Value = aDisplayString;
            KeyNames.Value = aKeyNames;
            EmptyString.Value = aEmptyString;
        }

        public event Action OnChanged;
        private void changed() => OnChanged?.Invoke();
    }
}
