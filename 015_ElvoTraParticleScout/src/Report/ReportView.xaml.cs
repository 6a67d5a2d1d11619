using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Report
{
    /// <summary>
    /// Interaction logic for ReportView.xaml
    /// </summary>
    public partial class ReportView : UserControl
    {
        public ReportView()
        {
            // InitializeComponent creates ConfigureReportButton and ReportRootGrid; before this
            // call both fields are null.
            InitializeComponent();
        }
    }
}
