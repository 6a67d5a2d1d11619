/*
 * WPF user control; the constructor builds its visual tree from the companion XAML.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.ParticleManager
{
    /// <summary>
    /// Interaction logic for StatisticsListView.xaml
    /// </summary>
    public partial class StatisticsListView : UserControl
    {
        public StatisticsListView()
        {
            InitializeComponent();
        }
    }
}
