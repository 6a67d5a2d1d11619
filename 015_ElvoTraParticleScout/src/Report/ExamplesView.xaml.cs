/*
 * Code-behind for a WPF user control; construction just builds the XAML-declared elements.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Report
{
    public partial class ExamplesView : UserControl
    {
        public ExamplesView()
        {
            InitializeComponent();
        }
    }
}
