/*
 * Gives the ExportContextMenu resource the control's name scope, so element-name bindings inside
 * that detached menu find the view's named elements.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration.Report
{
    /// <summary>
    /// Interaction logic for GratingReportView.xaml
    /// </summary>
    public partial class GratingReportView : UserControl
    {
        public GratingReportView()
        {
            InitializeComponent();
            NameScope.SetNameScope((ContextMenu)Resources["ExportContextMenu"], NameScope.GetNameScope(this));
        }
    }
}
