/*
 * Keeps a list of search spectra, each with its own nested results ListBox, in step with
 * SearchSpectraVM. When the data context changes it moves its PropertyChanged subscription to the
 * new VM, so a newly selected spectrum is scrolled into view. In the results lists, Left and Right
 * move between spectra through PreviousNextVM commands and then focus the selected result in the
 * new spectrum's list. Delete hides the focused result through the VM, and Space toggles the
 * selected result's mark. Mouse presses toggle a mark flag or select the spectrum under the
 * pointer.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Interaction logic for SearchSpectraView.xaml
    /// </summary>
    public partial class SearchSpectraView
    {
        public SearchSpectraView()
        {
            this.InitializeComponent();
            this.DataContextChanged += dataContextChanged;
        }

        /// <summary>
        /// Detaches from the old VM before attaching to the new one. Without this, a replaced VM
        /// would keep scrolling this view, and one VM assigned twice would get the handler twice.
        /// </summary>
        private void dataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is SearchSpectraVM oldVM)
            {
                oldVM.PropertyChanged -= searchResultsVM_PropertyChanged;
            }
            if (e.NewValue is SearchSpectraVM newVM)
            {
                newVM.PropertyChanged += searchResultsVM_PropertyChanged;
            }
        }

        private void searchResultsVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SearchSpectraVM.SelectedSearchSpectrumVM))
            {
                // The cast holds because the handler is attached only while a SearchSpectraVM is
                // the DataContext.
                SearchSpectrumListBox.ScrollIntoView(((SearchSpectraVM)DataContext).SelectedSearchSpectrumVM);
            }
        }

        /// <summary>
        /// Returns one slot per outer item, in item order. A slot is null when its container has
        /// not been generated or holds no inner ListBox, so positions stay aligned with the sorted
        /// list that focusFirstListBoxItemOfSelectedEntry indexes into.
        /// </summary>
        private List<ListBox> getListBoxes()
        {
            var list = new List<ListBox>();
            for (int i = 0; i < SearchSpectrumListBox.ItemContainerGenerator.Items.Count; ++i)
            {
                var container = SearchSpectrumListBox.ItemContainerGenerator.ContainerFromIndex(i);
                ListBox listBox = null;
                if (container != null)
                {
                    listBox = WPFHelper.GetFirstVisualChildOfTypeRecursiveOrNull<ListBox>(container);
                }

                list.Add(listBox);
            }

            return list;
        }

        private void SearchResultsListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!(((FrameworkElement)sender).DataContext is SearchSpectrumVM searchSpectrumVM))
                return;

            // All three handlers run on every key, and each returns early unless its own key was
            // pressed.
            handleLeftRight(e, searchSpectrumVM);
            handleDelete(e, searchSpectrumVM);
            handleSpace(e, searchSpectrumVM.SearchSpectraVM);
        }

        private void handleLeftRight(KeyEventArgs e, SearchSpectrumVM aEntry)
        {
            if (e.Key != Key.Left && e.Key != Key.Right)
                return;

            // The VM selection must change before focusing, so that
            // SelectedCombinedSearchResultIndexSorted already points at the new entry.
            selectPreviousOrNextUserDataEntryInVM(e, aEntry.SearchSpectraVM);
            focusFirstListBoxItemOfSelectedEntry(aEntry.SearchSpectraVM);
            // Marked handled so the ListBox does not also apply its own arrow-key navigation.
            e.Handled = true;
        }

        private static void handleSpace(KeyEventArgs e, SearchSpectraVM aSearchSpectraVM)
        {
            if (e.Key != Key.Space)
                return;

            if (aSearchSpectraVM.SelectedSearchResult != null)
                aSearchSpectraVM.SelectedSearchResult.IsMarked = !aSearchSpectraVM.SelectedSearchResult.IsMarked;
            // Space is swallowed even when no result is selected, so the ListBox never acts on it.
            e.Handled = true;
        }

        private void handleDelete(KeyEventArgs e, SearchSpectrumVM aUserDataEntry)
        {
            if (e.Key != Key.Delete)
                return;

            // Acts only when the key came from a list item; that item's DataContext is the result
            // to hide.
            var listBoxItem = e.OriginalSource as ListBoxItem;
            if (listBoxItem == null)
                return;

            hideSearchResult((SearchResultVM)listBoxItem.DataContext, aUserDataEntry);
            e.Handled = true;
        }

        private static void selectPreviousOrNextUserDataEntryInVM(KeyEventArgs e, SearchSpectraVM aSearchSpectraVM)
        {
            if (e.Key == Key.Left)
            {
                // Ctrl+Left runs the material command; plain Left runs the sorted one.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    aSearchSpectraVM.PreviousNextVM.SelectPreviousMaterialCommand?.Execute(null);
                else
                    aSearchSpectraVM.PreviousNextVM.SelectPreviousSortedCommand?.Execute(null);
            }

            if (e.Key == Key.Right)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    aSearchSpectraVM.PreviousNextVM.SelectNextMaterialCommand?.Execute(null);
                    // Returning here keeps the plain next-sorted command from also running after
                    // Ctrl+Right.
                    return;
                }

                aSearchSpectraVM.PreviousNextVM.SelectNextSortedCommand?.Execute(null);
            }
        }

        private void focusFirstListBoxItemOfSelectedEntry(SearchSpectraVM aSearchSpectraVM)
        {
            // The index is -1 when nothing is selected or when the selected spectrum is missing
            // from the sorted list, and then there is nothing to focus. It also relies on
            // getListBoxes being aligned with the sorted list.
            var listBoxes = getListBoxes();
            var sortedIndex = aSearchSpectraVM.SelectedCombinedSearchResultIndexSorted;
            if (sortedIndex < 0 || sortedIndex >= listBoxes.Count)
                return;

            var listBox = listBoxes[sortedIndex];
            if (listBox == null)
                return;

            var index = aSearchSpectraVM.SelectedSearchResultIndex;
            if (index == -1)
                return;

            // The container can be null if it has not been generated; nothing gets focus then, but
            // the view still scrolls to the top.
            var id1 = (ListBoxItem)listBox.ItemContainerGenerator.ContainerFromIndex(index);
            id1?.Focus();
            scrollToTop();
        }
        
        private void scrollToTop()
        {
            // Takes the first ScrollViewer found below this view in the visual tree.
            var c = WPFHelper.GetFirstVisualChildOfTypeRecursiveOrNull<ScrollViewer>(this);
            c?.ScrollToVerticalOffset(0);
        }

        private static void hideSearchResult(SearchResultVM aSearchResult, SearchSpectrumVM aEntry)
        {
            aEntry.SearchSpectraVM.HideResult(aSearchResult, aEntry);
        }
        
        private void MarkFlagBorder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The sender's DataContext is cast to a SearchResultVM. Marking the press handled
            // stops the same click from also changing the row selection.
            var searchResult = (SearchResultVM)((FrameworkElement)sender).DataContext;
            searchResult.IsMarked = !searchResult.IsMarked;
            e.Handled = true;
        }

        private void SearchResultsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = (ListBox)sender;
            // Moves focus only when the list already has keyboard focus, so selection changes
            // coming from bindings or elsewhere do not steal focus.
            if (!listBox.IsKeyboardFocused)
                return;

            if (!listBox.HasItems)
                return;

            // Forces layout so the container for the new selected index exists before
            // ContainerFromIndex looks it up.
            listBox.UpdateLayout();
            if (listBox.SelectedIndex != -1 && listBox.SelectedIndex < listBox.Items.Count)
                (listBox.ItemContainerGenerator.ContainerFromIndex(listBox.SelectedIndex) as ListBoxItem)?.Focus();
        }
        
        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A preview handler runs before child elements handle the press, so a press anywhere
            // inside a spectrum's area selects that spectrum.
            selectSearchSpectrumBySender(sender);
        }

        private static void selectSearchSpectrumBySender(object sender)
        {
            if (!(((FrameworkElement)sender).DataContext is SearchSpectrumVM searchSpectrumVM))
                return;

            searchSpectrumVM.SearchSpectraVM.SelectedSearchSpectrumVM = searchSpectrumVM;
        }
    }
}
