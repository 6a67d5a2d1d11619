namespace ElvoTra.ParticleScout.Report
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PieView.xaml
    /// </summary>
    public partial class PieView : UserControl
    {
        /// <summary>
        /// Builds the SciChartPieSurface named sciChart from PieView.xaml; until then, that field
        /// stays null.
        /// </summary>
        public PieView()
        {
            InitializeComponent();
        }
    }
}
