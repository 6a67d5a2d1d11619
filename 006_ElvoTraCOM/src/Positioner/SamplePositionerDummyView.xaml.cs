/*
 * Code-behind whose constructor just builds this WPF view from its XAML through
 * InitializeComponent.
 */
using System.Windows;

namespace ElvoTra.COM.Positioner
{
    public partial class SamplePositionerDummyView
    {
        public SamplePositionerDummyView()
        {
            InitializeComponent();
        }
    }
}
