/*
 * WPF user control code-behind that adds no logic beyond building its markup-defined layout when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Report
{
    /// <summary>
    /// Interaction logic for ReportItemsView.xaml
    /// </summary>
    public partial class ReportItemsView : UserControl
    {
        public ReportItemsView()
        {
            // Elements named in the markup stay null until this call completes.
            InitializeComponent();
        }
    }
}
