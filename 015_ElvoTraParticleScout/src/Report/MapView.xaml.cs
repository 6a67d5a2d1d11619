namespace ElvoTra.ParticleScout.Report
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for MapView.xaml
    /// </summary>
    public partial class MapView : UserControl
    {
        /// <summary>
        /// Builds the Viewbox named ImageViewBox from MapView.xaml; content placed in it is scaled
        /// to fit.
        /// </summary>
        public MapView()
        {
            InitializeComponent();
        }
    }
}
