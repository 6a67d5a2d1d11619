/*
 * WPF code-behind; the constructor only loads the view's XAML-declared content via
 * InitializeComponent.
 */
using System.Windows;

namespace ElvoTra.COM.Positioner
{
    public partial class ZStepperDummyView
    {
        public ZStepperDummyView()
        {
            InitializeComponent();
        }
    }
}
