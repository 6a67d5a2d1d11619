/*
 * Code-behind for a WPF user control; the constructor loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace ElvoTra.SpectroscopyClient
{
    public partial class CCDSpectrumView : UserControl
    {
        public CCDSpectrumView()
        {
            InitializeComponent();
        }
    }
}
