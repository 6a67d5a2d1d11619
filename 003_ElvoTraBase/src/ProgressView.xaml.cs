using System.Windows.Controls;

namespace ElvoTra.Base
{
    /// <summary>
    /// Shows a CombinedProgressVM: caption, step texts, percentage with remaining time, and
    /// Cancel when the task can be cancelled.
    /// </summary>
    public partial class ProgressView : UserControl
    {
        public ProgressView()
        {
            InitializeComponent();
        }
    }
}
