using System.Collections.Generic;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Report
{
    /// <summary>
    /// The examples popup of the report editor and the filter variables that can be put into the script.
    /// </summary>
    public class ExamplesVM : VMBase
    {
        private List<string> possibleFilterVariables = new List<string>();
        private List<ExampleScriptVM> examples = new List<ExampleScriptVM>();
        private ExampleScriptVM selectedExample;
        private bool examplesPopupOpen;

        /// <summary>
        /// The commands are assigned from outside and stay null until set. This one receives the
        /// chosen variable name as its parameter.
        /// </summary>
        public ActionCommand<string> UsePossibleFilterVariableCommand { get; set; }
        public ActionCommand ShowExamplesCommand { get; set; }
        public ActionCommand ExampleOverwriteCommand { get; set; }
        public ActionCommand ExampleAppendCommand { get; set; }

        /// <summary>
        /// PropChanged fires only when a list is replaced. Adding to or removing from a list in
        /// place does not refresh the view.
        /// </summary>
        public List<string> PossibleFilterVariables { get => possibleFilterVariables; set { possibleFilterVariables = value; PropChanged(); } }
        public List<ExampleScriptVM> Examples { get => examples; set { examples = value; PropChanged(); } }
        public ExampleScriptVM SelectedExample { get => selectedExample; set { selectedExample = value; PropChanged(); } }
        public bool ExamplesPopupOpen { get => examplesPopupOpen; set { examplesPopupOpen = value; PropChanged(); } }
    }
}
