/*
 * Code-behind for a WPF user control whose constructor only calls InitializeComponent to load the
 * XAML-defined layout; it adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
    public partial class UHTSReproducabilityView : UserControl
    {
        public UHTSReproducabilityView()
        {
            InitializeComponent();
        }
    }
}
