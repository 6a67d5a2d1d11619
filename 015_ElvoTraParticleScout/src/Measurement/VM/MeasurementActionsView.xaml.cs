/*
 * WPF user control with no logic beyond loading its XAML, where its layout and behaviour are
 * defined.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Measurement.VM
{
    /// <summary>
    /// Interaction logic for MeasurementActionsView.xaml
    /// </summary>
    public partial class MeasurementActionsView : UserControl
    {
        public MeasurementActionsView()
        {
            // Code added later should come after this call, so the loaded elements exist.
            this.InitializeComponent();
        }
    }
}
