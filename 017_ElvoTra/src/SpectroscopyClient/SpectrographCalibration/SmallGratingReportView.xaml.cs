/*
 * WPF user control whose content comes entirely from its XAML markup, loaded at construction.
 */
using System.Windows.Controls;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
    /// <summary>
    /// Interaktionslogik für SmallGratingReportView.xaml
    /// </summary>
    public partial class SmallGratingReportView : UserControl
    {
        public SmallGratingReportView()
        {
            // Generated from the XAML; without it, the control stays empty.
            InitializeComponent();
        }
    }
}
