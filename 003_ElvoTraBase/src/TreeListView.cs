/*
 * A TreeView that also carries a column collection and a column-reorder flag for its style to use.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.Base
{
    public class TreeListView : TreeView
    {
        public static readonly DependencyProperty AllowsColumnReorderProperty = DependencyProperty.Register(
            "AllowsColumnReorder", typeof(bool), typeof(TreeListView),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(
            "Columns", typeof(GridViewColumnCollection), typeof(TreeListView),
                new UIPropertyMetadata(null));

        static TreeListView()
        {
            // Points the default style key at this type, so a theme style keyed by TreeListView
            // applies instead of the TreeView style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView), new FrameworkPropertyMetadata(typeof(TreeListView)));
        }

        public TreeListView()
        {
            // The registered default is null, so each instance gets its own empty collection here.
            Columns = new GridViewColumnCollection();
        }

        public GridViewColumnCollection Columns
        {
            get => (GridViewColumnCollection) GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        public bool AllowsColumnReorder
        {
            get => (bool) GetValue(AllowsColumnReorderProperty);
            set => SetValue(AllowsColumnReorderProperty, value);
        }
    }
}
