/*
 * Code-behind for a WPF user control that adds no behaviour beyond loading its XAML.
 */
using System.Windows.Controls;

namespace ElvoTra.SpectroscopyClient.UHTSEepromSetup
{
    /// <summary>
    /// EditorView.xaml
    /// </summary>
    public partial class EditorView : UserControl
    {
        public EditorView()
        {
            InitializeComponent();
        }
    }
}
