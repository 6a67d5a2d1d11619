/*
 * Code-behind for a WPF user control with no logic of its own.
 */
using System.Windows.Controls;

namespace ElvoTra.SpectroscopyClient.UHTSEepromSetup
{
    /// <summary>
    /// Interaction logic for GratingSelectionView.xaml
    /// </summary>
    public partial class GratingSelectionView : UserControl
    {
        public GratingSelectionView()
        {
            // Loads the control's XAML markup; without this call the control shows none of its
            // declared content.
            InitializeComponent();
        }
    }
}
