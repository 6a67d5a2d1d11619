/*
 * Code-behind for the metadata display control. A right mouse button press on a web link text
 * block opens a borderless popup that hosts a web search view bound to that item's search view
 * model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Interaction logic for MetaDataDisplayView.xaml
    /// </summary>
    public partial class MetaDataDisplayView : UserControl
    {
        public MetaDataDisplayView()
        {
            InitializeComponent();
        }

        private void WebLinkTextBlock_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The sender's data context is cast directly, so a context that is not a
            // SamplePropertyDisplayVM throws an invalid cast exception.
            var viewModel = (SamplePropertyDisplayVM)((FrameworkElement)sender).DataContext;

            var searchView = new MetaDataWebSearchView();
            // The search view binds to the web search view model itself rather than inheriting the
            // sample's context.
            searchView.DataContext = viewModel.WebSearchVM;

            var popup = new PopupWindow()
            {
                ShowBorder = false,
                HostedContent = searchView,
                Padding = new Thickness(5),
            };
            popup.Show();
        }
    }
}
