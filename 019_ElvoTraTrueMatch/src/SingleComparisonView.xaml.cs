using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Interaction logic for SingleComparisonView.xaml
    /// </summary>
    public partial class SingleComparisonView : UserControl
    {
        public SingleComparisonView()
		{
			// Must run first, since it builds the markup-defined controls this view shows.
			InitializeComponent();
		}
	}
}
