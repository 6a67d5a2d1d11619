/*
 * WPF user control whose constructor only calls InitializeComponent to load its XAML markup.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Report
{
    public partial class LegendView : UserControl
    {
        public LegendView()
        {
            InitializeComponent();
        }
    }
}
