using System.Windows.Controls;


namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Interaction logic for DatabaseMergerView.xaml
    /// </summary>
    public partial class DatabaseMergerView : UserControl
    {
        public DatabaseMergerView()
        {
            // Builds the visual tree from the paired XAML; controls named there are null before
            // this call.
            InitializeComponent();
        }
    }
}
