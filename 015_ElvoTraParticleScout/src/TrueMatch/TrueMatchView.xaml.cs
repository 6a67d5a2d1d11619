using System.Windows.Controls;

namespace ElvoTra.ParticleScout.TrueMatch
{
    /// <summary>
    /// Interaction logic for TrueMatchView.xaml.cs
    /// </summary>
    public partial class TrueMatchView : UserControl
    {
        /// <summary>
        /// Layout comes from the paired XAML; this partial class adds no behaviour.
        /// </summary>
        public TrueMatchView()
        {
            // Must run first so named XAML elements exist before any use.
            InitializeComponent();
        }
    }
}
