/*
 * Code-behind for a dialog view control; its constructor only loads the markup.
 */
using System.Windows.Controls;

namespace ElvoTra.Base
{
    public partial class ElvoTraDialogView : UserControl
    {
        public ElvoTraDialogView()
        {
            InitializeComponent();
        }
    }
}
