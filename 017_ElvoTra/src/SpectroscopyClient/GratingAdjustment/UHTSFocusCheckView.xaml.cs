/*
 * WPF user control code-behind; its constructor just builds the view from its XAML markup.
 */
using System.Windows.Controls;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
    /// <summary>
    /// Interaction logic for UHTSFocusCheckView.xaml
    /// </summary>
    public partial class UHTSFocusCheckView : UserControl
    {
        public UHTSFocusCheckView()
        {
            // This call creates the elements declared in the XAML, so it must run before they are
            // used.
            this.InitializeComponent();
        }
    }
}
