using System.Windows.Controls;

namespace ElvoTra.TrueMatch;

/// <summary>
/// Interaction logic for SearchResultViewSettingsView.xaml
/// </summary>
public partial class SearchResultViewSettingsView : UserControl
{        
    public SearchResultViewSettingsView()
    {
        // Loads the XAML markup; must run before named elements are accessed.
        InitializeComponent();
    }
}
