using System.Windows.Controls;
using System.Windows;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Interaction logic for SampleListView.xaml
    /// </summary>
    public partial class SampleListView : UserControl
    {

        public SampleListView()
        {
            // InitializeComponent loads the markup layout; named elements stay null until it runs.
            InitializeComponent();
        }
    }
}
