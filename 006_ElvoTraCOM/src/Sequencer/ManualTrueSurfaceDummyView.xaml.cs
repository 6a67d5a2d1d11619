/*
 * Code-behind for a WPF user control whose constructor loads the layout declared in its XAML.
 */
using System.Windows.Controls;

namespace ElvoTra.COM.Sequencer
{
    public partial class ManualTrueSurfaceDummyView : UserControl
    {
        public ManualTrueSurfaceDummyView()
        {
            InitializeComponent();
        }
    }
}
