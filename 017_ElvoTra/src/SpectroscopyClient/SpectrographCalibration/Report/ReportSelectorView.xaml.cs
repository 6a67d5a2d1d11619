/*
 * Code-behind with no logic of its own; the constructor builds the control from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration.Report
{
    public partial class ReportSelectorView : UserControl
    {
        public ReportSelectorView()
        {
            InitializeComponent();
        }
    }
}
