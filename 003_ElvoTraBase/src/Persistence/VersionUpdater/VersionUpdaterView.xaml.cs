/*
 * WPF user control code-behind whose constructor only loads the XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ElvoTra.Base.Persistence.VersionUpdater
{
    public partial class VersionUpdaterView : UserControl
    {
        public VersionUpdaterView()
        {
            InitializeComponent();
        }
    }
}
