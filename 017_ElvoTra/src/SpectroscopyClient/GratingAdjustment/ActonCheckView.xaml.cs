/*
 * WPF user control whose constructor only loads the markup-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
    public partial class ActonCheckView : UserControl
    {
        public ActonCheckView()
        {
            InitializeComponent();
        }
    }
}
