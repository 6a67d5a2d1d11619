/*
 * WPF user control; its constructor only builds the content declared in XAML.
 */
using System.Windows.Controls;

namespace ElvoTra.COM.DummyView
{
    public partial class ElvoTraControlDummiesView : UserControl
    {
        public ElvoTraControlDummiesView()
        {
            this.InitializeComponent();
        }
    }
}
