/*
 * WPF user control whose layout is defined in its XAML markup.
 */
using System.Windows.Controls;

namespace ElvoTra.TrueMatch
{
    public partial class DatabaseAddOptionsView : UserControl
    {
        public DatabaseAddOptionsView()
        {
            // Without this call the XAML content is never loaded.
            InitializeComponent();
        }
    }
}
