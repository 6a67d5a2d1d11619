/*
 * WPF user control whose constructor loads its layout from the companion XAML markup.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.ParticleManager.SpectrumPropertyCalculator
{
    /// <summary>
    /// Interaction logic for CalculatorView.xaml
    /// </summary>
    public partial class CalculatorView : UserControl
    {
        public CalculatorView()
        {
            // Elements named in the XAML are unset until this call returns.
            InitializeComponent();
        }
    }
}
