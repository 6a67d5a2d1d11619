/*
 * WPF user control code-behind that only builds its XAML-defined content on construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration.Report
{
    /// <summary>
    /// Interaction logic for GraphAnalysisView.xaml
    /// </summary>
    public partial class GraphAnalysisView : UserControl
    {
        #region Construction

        public GraphAnalysisView()
        {
            // Loads the compiled markup; without it the control stays empty.
            InitializeComponent();
        }
        #endregion
    }
}
