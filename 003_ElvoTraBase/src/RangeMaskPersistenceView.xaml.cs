/*
 * Code-behind for a WPF user control whose constructor just builds its XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.Base
{
    /// <summary>
    /// Interaction logic for RangeMaskPersistenceView.xaml
    /// </summary>
    public partial class RangeMaskPersistenceView : UserControl
    {
        public RangeMaskPersistenceView()
        {
            // Builds the XAML element tree; named elements stay null until this call returns.
            InitializeComponent();
        }
    }
}
