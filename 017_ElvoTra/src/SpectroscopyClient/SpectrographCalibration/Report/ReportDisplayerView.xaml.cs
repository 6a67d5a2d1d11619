/*
 * WPF user control code-behind whose constructor only loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration.Report
{
    public partial class ReportDisplayerView : UserControl
    {
        public ReportDisplayerView()
        {
            InitializeComponent();
        }
    }
}
