using System.Windows.Controls;

namespace ElvoTra.TrueMatch {
    /// <summary>
    /// Interaction logic for DatabaseSearchView.xaml
    /// </summary>
    public partial class DatabaseSearchView : UserControl {
        /// <summary>
        /// InitializeComponent must run first, loading the search controls from the markup.
        /// </summary>
        public DatabaseSearchView() {
            InitializeComponent();
        }
    }
} 
