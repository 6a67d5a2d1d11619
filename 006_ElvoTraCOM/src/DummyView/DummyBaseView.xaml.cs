/*
 * WPF user control with no logic beyond its XAML markup.
 */
using System.Windows.Controls;

namespace ElvoTra.COM.DummyView
{
    public partial class DummyBaseView : UserControl
    {
        public DummyBaseView()
        {
            this.InitializeComponent();
        }
    }
}
