/*
 * A ListBox that exposes its selection as SelectedItemsList, a dependency property that binds
 * two-way by default. Each selection change builds a fresh list and writes it to the property
 * while the changing flag is set, so the property callback ignores that write. A list assigned
 * from outside is pushed into the control's selection through SetSelectedItems.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Controls;
using System.Windows;
#pragma warning disable IDISP003 // Dispose previous before re-assigning.
#pragma warning disable IDISP001 // Dispose created.
namespace ElvoTra.Base
{
    public class MultiSelectBindingListBox : ListBox
    {
        public MultiSelectBindingListBox()
        {
            SelectionChanged += mySelectionChanged;
        }

        /// <summary>
        /// The new list has the same runtime type as ItemsSource, which must therefore be an IList
        /// with a public parameterless constructor, or CreateInstance or the cast throws. A new
        /// instance is created each time, so bindings always see a changed reference.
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

            // The finally block clears the flag even if SetValue throws, so later external
            // assignments are not silently ignored.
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
            DependencyProperty.Register("SelectedItemsList", typeof(IList), typeof(MultiSelectBindingListBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, selectedItemsChanged));
        bool changing = false;
        public IList SelectedItemsList
        {
            get { return (IList)GetValue(SelectedItemsListProperty); }
            set { SetValue(SelectedItemsListProperty, value); }
        }

        private static void selectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MultiSelectBindingListBox)d).selectedItemsChanged();
        }

        /// <summary>
        /// Writes made by mySelectionChanged are skipped here; only external values change the
        /// control's selection.
        /// </summary>
        void selectedItemsChanged()
        {
            if (changing)
                return;
            SetSelectedItems(SelectedItemsList);
        }
    }
}
