/*
 * WPF user control whose visual content is defined in paired XAML markup.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Formula;

public partial class FilterFlagChangerView : UserControl
{
    public FilterFlagChangerView()
    {
        // Loads the XAML-defined elements; without this call the control shows nothing.
        this.InitializeComponent();
    }
}
