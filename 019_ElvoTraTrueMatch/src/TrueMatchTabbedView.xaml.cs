using System.Windows.Controls;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Interaction logic for TrueMatchTabbedView.xaml
    /// </summary>
    public partial class TrueMatchTabbedView : UserControl
    {
        /// <summary>
        /// Layout and tab pages come from the XAML markup; this constructor only loads it.
        /// </summary>
        public TrueMatchTabbedView()
        {
            InitializeComponent();
        }
    }
}
