/*
 * A WPF user control whose only behavior is loading its XAML layout when constructed.
 */
namespace ElvoTra.Base
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ElvoTraIconsDisplayerView.xaml
    /// </summary>
    public partial class ElvoTraIconsDisplayerView : UserControl
    {
        public ElvoTraIconsDisplayerView()
        {
            // Without this call the control renders empty and its named XAML elements remain null.
            this.InitializeComponent();
        }
    }
}
