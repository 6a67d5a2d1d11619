/*
 * WPF user control code-behind whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Report
{
    public partial class BarsView : UserControl
    {
        public BarsView()
        {
            InitializeComponent();
        }
    }
}
