/*
 * Code-behind of the category selection view; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace ElvoTra.TrueMatch.Search.DatabaseSelection
{
    public partial class DatabaseCategorySelectionListView : UserControl
    {
        public DatabaseCategorySelectionListView()
        {
            InitializeComponent();
        }
    }
}
