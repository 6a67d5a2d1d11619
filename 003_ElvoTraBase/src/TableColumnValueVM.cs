using System.Windows.Media;

namespace ElvoTra.Base
{
    /// <summary>
    /// One cell of a table column; a null background uses the table's cell background.
    /// </summary>
    public class TableColumnValueVM : VMBase
    {
        public TableColumnValueVM(string aValue)
        {
            Value = aValue;
        }

        public string Value { get; set; }
        public Color? BackgroundColor { get; set; }
    }
}
