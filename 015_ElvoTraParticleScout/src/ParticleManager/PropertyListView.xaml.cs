/*
 * WPF user control code-behind that adds no behavior beyond loading its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.ParticleManager
{
    /// <summary>
    /// Interaction logic for PropertyListView.xaml
    /// </summary>
    public partial class PropertyListView : UserControl
    {
        public PropertyListView()
        {
            // Builds the child elements declared in the XAML, so removing this call leaves the
            // control empty.
            InitializeComponent();
        }
    }
}
