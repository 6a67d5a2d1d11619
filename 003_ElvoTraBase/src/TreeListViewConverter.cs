using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ElvoTra.Base
{
    public class TreeListViewConverter : IValueConverter
    {
        public const double Indentation = 10;

        /// <summary>
        /// Converts the depth of a node in the tree to a plausible indent.
        /// Try to find the actual depth by looking at the visual tree. Each level in the
        /// hierarchy is represented by another TreeViewItem.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            if (targetType == typeof(double) && typeof(DependencyObject).IsAssignableFrom(value.GetType()))
            {
                // The walk counts value itself if it is a TreeViewItem, so a top-level item gets
                // depth 0 and no indent. An item two levels below a root has three TreeViewItems
                // on its chain, giving depth 2 and an indent of 20.
                var depth = -1;
                for (var source = (DependencyObject) value; source != null; source = VisualTreeHelper.GetParent(source))
                {
                    if (typeof(TreeViewItem).IsAssignableFrom(source.GetType()))
                    {
                        depth++;
                    }
                }

                return Indentation * depth;
            }
            // A target type other than double, or a value that is not a DependencyObject, throws.
            // The binding must feed a double property.
            throw new NotSupportedException(string.Format("Cannot convert from <{0}> to <{1}> using <TreeListViewConverter>.", value.GetType() , targetType ));
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("This method is not supported.");
        }
    }
}
