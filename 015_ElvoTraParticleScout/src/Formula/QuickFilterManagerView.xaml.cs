/*
 * Code-behind for a WPF user control whose only logic is the constructor loading its XAML-defined
 * layout.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Formula
{
    /// <summary>
    /// Interaction logic for QuickFilterManagerView.xaml
    /// </summary>
    public partial class QuickFilterManagerView : UserControl
    {
        public QuickFilterManagerView()
        {
            this.InitializeComponent();
        }
    }
}
