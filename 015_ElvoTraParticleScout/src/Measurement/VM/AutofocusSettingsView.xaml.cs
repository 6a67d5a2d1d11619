/*
 * WPF user control whose constructor only loads its paired XAML markup.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Measurement.VM
{
    /// <summary>
    /// Interaction logic for AutofocusSettingsView.xaml
    /// </summary>
    public partial class AutofocusSettingsView : UserControl
    {
        public AutofocusSettingsView()
        {
            // Named elements from the markup stay null until this call runs.
            InitializeComponent();
        }
    }
}
