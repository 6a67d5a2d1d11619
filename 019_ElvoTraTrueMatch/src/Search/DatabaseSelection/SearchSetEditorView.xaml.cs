/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.TrueMatch.Search.DatabaseSelection
{
    /// <summary>
    /// Interaction logic for SearchSetEditorView.xaml
    /// </summary>
    public partial class SearchSetEditorView : UserControl
    {
        public SearchSetEditorView()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }     
    }
}
