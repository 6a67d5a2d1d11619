/*
 * Code-behind of the filter panel. It makes names inside QuickFiltersItemsControl resolve in the
 * view's own name scope.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.FindParticles.ParticleFilter
{
    /// <summary>
    /// Interaction logic for ParticleFilterView.xaml
    /// </summary>
    public partial class ParticleFilterView : UserControl
    {
        public ParticleFilterView()
        {
            InitializeComponent();
            System.Windows.NameScope.SetNameScope(QuickFiltersItemsControl, System.Windows.NameScope.GetNameScope(this));
        }
    }
}
