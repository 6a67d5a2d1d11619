using System.Windows.Controls.Primitives;

namespace ElvoTra.Base
{
    /// <summary>
    /// I use this class as the default template of the first column in the treelistview.
    /// I make the ToggleButton unavailable for the Tab key.
    /// </summary>
    public class TreeListViewExpander : ToggleButton
    {
        public TreeListViewExpander()
        {
            // Mouse clicks still toggle it; only keyboard focus is removed.
            Focusable = false;
        }
    }
}
