/*
 * A ListView that mirrors its selection into SelectedItemsList, a dependency property that binds
 * two-way by default, by building a fresh list on each selection change. It also makes a plain
 * click, without Shift or Ctrl, on an item reduce the selection to that single item. This happens
 * on MouseUp and only when SelectedItemsList has a value. The changing flag marks the control's
 * own writes to the property, and the property callback returns early when that flag is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElvoTra.Base
{
    public class MultiSelectBindingListView : ListView
    {
        public MultiSelectBindingListView()
        {
            SelectionChanged += mySelectionChanged;
            registerForceClickedItemIsSelected();
        }

        private void registerForceClickedItemIsSelected()
        {
            MouseUp += extendedListView_MouseUp;
        }

        /// <summary>
        /// Clicks that land outside any ListViewItem are ignored, as are clicks made while Shift or
        /// Ctrl is held, so those modifier clicks keep their normal multi-select behavior.
        /// </summary>
        private void extendedListView_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.SelectedItemsList == null)
            {
                return;
            }

            var vClickedItem = WPFHelper.GetParentRecursive<ListViewItem>((DependencyObject)e.OriginalSource);
            if (vClickedItem == null)
            {
                return;
            }

            if (Keyboard.IsKeyDown(Key.LeftShift)
                || Keyboard.IsKeyDown(Key.RightShift)
                || Keyboard.IsKeyDown(Key.LeftCtrl)
                || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                return;
            }

            object vClickedItemData = vClickedItem.DataContext;

            // The == here compares object references. If the clicked item is already the only
            // selected one, there is nothing to reduce.
            if (this.SelectedItemsList.Count == 1 && this.SelectedItemsList[0] == vClickedItemData)
            {
                //clicked item is already selected, do nothing since some items could be selected
                return;
            }

            // Both the unselect and the reselect raise SelectionChanged, and mySelectionChanged
            // then rebuilds SelectedItemsList to hold just the clicked item.
            this.UnselectAll();
            vClickedItem.IsSelected = true;
        }

        /// <summary>
        /// The new list has the ItemsSource runtime type, so that type must be an IList with a
        /// public parameterless constructor, or CreateInstance or the cast throws. Without an
        /// ItemsSource, a List&lt;object&gt; is used.
        /// </summary>
        private void mySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IList aSelectedItemsList;
            if (ItemsSource != null)
            {
                aSelectedItemsList = (IList)Activator.CreateInstance(ItemsSource.GetType());
            }
            else
            {
                aSelectedItemsList = new List<object>();
            }

            if (SelectedItems != null)
            {
                foreach (var vItem in SelectedItems)
                {
                    aSelectedItemsList.Add(vItem);
                }
            }

            // The flag is set only for the duration of this write and is reset in finally, even if
            // SetValue throws.
            try
            {
                changing = true;
                SetValue(SelectedItemsListProperty, aSelectedItemsList);
            }
            finally
            {
                changing = false;
            }
        }

        public static readonly DependencyProperty SelectedItemsListProperty =
            DependencyProperty.Register("SelectedItemsList", typeof(IList), typeof(MultiSelectBindingListView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, selectedItemsChanged));

        bool changing = false;
        public IList SelectedItemsList
        {
            get { return (IList)GetValue(SelectedItemsListProperty); }
            set { SetValue(SelectedItemsListProperty, value); }
        }

        private static void selectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MultiSelectBindingListView)d).selectedItemsChanged();
        }

        void selectedItemsChanged()
        {
            if (changing)
                return;
        }
    }
}
