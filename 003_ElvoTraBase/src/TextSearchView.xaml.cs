/*
 * Handles keyboard and mouse selection for a filtered list: hovering an item selects it, Up and
 * Down in the filter box step the selection within bounds, and clicking an item runs the view
 * model's UseResultCommand when no button text is set, or on double-click.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ElvoTra.Base
{
    public partial class TextSearchView : UserControl
    {
        public TextSearchView()
        {
            InitializeComponent();

        }

        private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)sender;
            // Looks up the item's data object in the list; IndexOf gives -1 if it is absent, which
            // clears the selection.
            ItemsListBox.SelectedIndex = ItemsListBox.Items.IndexOf(item.DataContext);

        }

        private void FilterTextEdit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                if (e.Key == Key.Down && ItemsListBox.SelectedIndex < ItemsListBox.Items.Count - 1)
                {
                    ItemsListBox.SelectedIndex++;
                }

                if (e.Key == Key.Up && ItemsListBox.SelectedIndex > 0)
                {
                    ItemsListBox.SelectedIndex--;
                }

                // Handling both keys, even at the list's ends, keeps the text box from also acting
                // on them.
                e.Handled = true;
            }
        }

        private void ListBoxItemParentBorder_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var viewModel = (TextSearchVM)DataContext;
            var clickCount = e.ClickCount == 2;
            if (viewModel.ButtonText == null || clickCount) // Need a command to apply the selected option (without button)
            {
                viewModel.UseResultCommand?.Execute(null);
                e.Handled = true;
            }
        }
    }
}
