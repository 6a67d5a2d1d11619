/*
 * WPF user control code-behind whose content is all defined in its paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.Base.UI.GraphViewer
{
    /// <summary>
    /// Interaction logic for SciChartLegendView.xaml
    /// </summary>
    public partial class SciChartLegendView : UserControl
    {
        public SciChartLegendView()
        {
            // Loads the XAML element tree, so named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
