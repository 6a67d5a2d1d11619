/*
 * Holds the state of the graph-analysis panel: a graph viewer that starts with a shared Y axis,
 * the list of analysis modes, and the chosen mode, which raises change notification only when its
 * value actually changes.
 */
using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration.Report
{
    class GraphAnalysisVM : VMBase
    {
        public GraphViewerVM GraphViewerVM { get; } = new GraphViewerVM()
        {
            InitialYAxisMode = YAxisMode.SameY
        };

        private string selectedAnalysisMode;
        public IEnumerable<string> AnalysisModes { get; set; }
        public string SelectedAnalysisMode
        {
            get => selectedAnalysisMode;
            set
            {
                if (selectedAnalysisMode != value)
                {
                    selectedAnalysisMode = value;
                    PropChanged(nameof(SelectedAnalysisMode));
                }
            }
        }
    }
}
