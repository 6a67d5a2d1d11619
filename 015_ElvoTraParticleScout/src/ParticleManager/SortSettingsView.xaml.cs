using System.Windows.Controls;

namespace ElvoTra.ParticleScout.ParticleManager
{
    /// <summary>
    /// Interaction logic for SortSettingsView.xaml
    /// </summary>
    public partial class SortSettingsView : UserControl
    {
        /// <summary>
        /// Loads the layout declared in SortSettingsView.xaml; named elements stay null until
        /// InitializeComponent has run.
        /// </summary>
        public SortSettingsView()
        {
            InitializeComponent();
        }
    }
}
