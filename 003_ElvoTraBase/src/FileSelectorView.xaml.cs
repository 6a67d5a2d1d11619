using System.Windows.Controls;

namespace ElvoTra.Base
{
    /// <summary>
    /// Lists the file names of a FileSelectorVM for selection.
    /// </summary>
    public partial class FileSelectorView : UserControl
    {
        public FileSelectorView()
        {
            InitializeComponent();
        }
    }
}
