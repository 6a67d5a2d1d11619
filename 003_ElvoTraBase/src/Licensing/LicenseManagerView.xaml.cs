using System.Windows.Controls;

namespace ElvoTra.Base.Licensing
{
    /// <summary>
    /// The license manager window content; its DataContext is a LicenseManagerVM.
    /// </summary>
    public partial class LicenseManagerView : UserControl
    {
        public LicenseManagerView()
        {
            InitializeComponent();
        }
    }
}
