/*
 * WPF user control code-behind that adds no logic of its own beyond loading its XAML-defined
 * layout.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.FindParticles.CreateMask
{
    /// <summary>
    /// Interaction logic for CreateMaskView.xaml
    /// </summary>
    public partial class CreateMaskView : UserControl
    {
        public CreateMaskView()
        {
            this.InitializeComponent();
        }
    }
}
