/*
 * Picks one template for an item shown in a ComboBox's drop-down list and another for the selected
 * item in the closed box. It walks up the visual tree from the container, and finding a
 * ComboBoxItem means the item is in the list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ElvoTra.Base
{
    public class ComboBoxItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            while (container != null && !(container is ComboBoxItem))
            {
                container = VisualTreeHelper.GetParent(container);
            }

            if (container is ComboBoxItem)
            {
                return DropDownTemplate;
            }

            return SelectedTemplate;
        }

        public DataTemplate SelectedTemplate { get; set; }
        public DataTemplate DropDownTemplate { get; set; }
    }
}
