/*
 * WPF user control code-behind; all visual content and bindings come from the paired XAML file.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Measurement.VM
{
    /// <summary>
    /// Interaction logic for MeasurementWarningDisplayerView.xaml
    /// </summary>
    public partial class MeasurementWarningDisplayerView : UserControl
    {
        public MeasurementWarningDisplayerView()
        {
            // Without this call, none of the markup is loaded and the control shows nothing.
            InitializeComponent();
        }
    }
}
