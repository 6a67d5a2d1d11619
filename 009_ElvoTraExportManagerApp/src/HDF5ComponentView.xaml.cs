/*
 * Creates a WPF user control whose layout is defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.ExportManagerApp
{
    /// <summary>
    /// Interaction logic for HDF5ComponentView.xaml
    /// </summary>
    public partial class HDF5ComponentView : UserControl
    {
        public HDF5ComponentView()
        {
            // Must run before any named element is accessed.
            InitializeComponent();
        }
    }
}
