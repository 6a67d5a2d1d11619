/*
 * Code-behind for a control whose layout lives entirely in its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Interaction logic for DatabaseCombinedView.xaml
    /// </summary>
    public partial class DatabaseCombinedView : UserControl
    {
        public DatabaseCombinedView()
        {
            // Builds the child elements declared in that markup.
            InitializeComponent();
        }
    }
}
