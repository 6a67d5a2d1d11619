/*
 * Code-behind for the web search control that the metadata display opens in a popup; it only loads
 * its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Interaction logic for MetaDataWebSearchView.xaml
    /// </summary>
    public partial class MetaDataWebSearchView : UserControl
    {
        public MetaDataWebSearchView()
        {
            InitializeComponent();
        }
    }
}
