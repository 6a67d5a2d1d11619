/*
 * WPF user control whose constructor builds its content from XAML markup.
 */
using System.Windows.Controls;

namespace ElvoTra.TrueMatch
{
    public partial class ReportSettingsView : UserControl
    {
        public ReportSettingsView()
        {
            this.InitializeComponent();
        }
    }
}
