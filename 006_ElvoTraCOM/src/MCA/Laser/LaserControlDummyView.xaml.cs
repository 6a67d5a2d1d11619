/*
 * WPF user control whose visuals and layout come entirely from its XAML.
 */
using System.Windows.Controls;

namespace ElvoTra.COM.MCA.Laser
{
    public partial class LaserControlDummyView : UserControl
    {
        public LaserControlDummyView()
        {
            this.InitializeComponent();
        }
    }
}
