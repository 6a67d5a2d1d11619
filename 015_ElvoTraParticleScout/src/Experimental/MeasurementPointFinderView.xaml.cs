/*
 * WPF code-behind for a user control whose constructor only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Experimental
{
    /// <summary>
    /// Interaction logic for MeasurementPointFinderView.xaml
    /// </summary>
    public partial class MeasurementPointFinderView : UserControl
    {
        public MeasurementPointFinderView()
        {
            // Builds the XAML-declared elements, so they exist before the control is used.
            InitializeComponent();
        }
    }
}
