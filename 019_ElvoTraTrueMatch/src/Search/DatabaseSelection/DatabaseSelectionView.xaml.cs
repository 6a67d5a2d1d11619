/*
 * WPF user control code-behind whose constructor just loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.TrueMatch.Search.DatabaseSelection
{
    /// <summary>
    /// Interaction logic for DatabaseSelectionView.xaml
    /// </summary>
    public partial class DatabaseSelectionView : UserControl
    {
        public DatabaseSelectionView()
        {
            // Named XAML elements are created by this call and are unavailable before it.
            InitializeComponent();
        }
    }
}
