using System.Windows.Controls;

namespace ElvoTra.ExportManagerApp
{
    /// <summary>
    /// Interaction logic for HDF5ExportView.xaml
    /// </summary>
    public partial class HDF5ExportView : UserControl
    {
        public HDF5ExportView()
        {
            InitializeComponent();
        }
    }
}
