/*
 * WPF user control; its visual content comes from the paired XAML.
 */
using System.Windows.Controls;

namespace ElvoTra.TrueMatch
{
    public partial class DatabaseSearchOptionsView : UserControl
    {
        public DatabaseSearchOptionsView()
        {
            // Applies the XAML markup, which builds the control's elements.
            InitializeComponent();
        }
    }
}
