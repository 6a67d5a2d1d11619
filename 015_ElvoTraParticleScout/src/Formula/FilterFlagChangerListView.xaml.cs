/*
 * Code-behind for the quick-filter list view. After loading the markup, it gives the two items
 * controls the user control's own name scope.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Formula
{
    /// <summary>
    /// Interaction logic for FilterFlagChangerListView.xaml
    /// </summary>
    public partial class FilterFlagChangerListView : UserControl
    {
        public FilterFlagChangerListView()
        {
            InitializeComponent();
            // Without a shared name scope, names referenced inside these items controls would
            // resolve in a separate scope.
            System.Windows.NameScope.SetNameScope(QuickFiltersItemsControl_Buttons, System.Windows.NameScope.GetNameScope(this));
            System.Windows.NameScope.SetNameScope(QuickFiltersItemsControl_Flags, System.Windows.NameScope.GetNameScope(this));
        }
    }
}
