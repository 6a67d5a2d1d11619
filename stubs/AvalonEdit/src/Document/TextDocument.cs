// Stand-in for AvalonEdit's TextDocument: edits the text of the editor's text box.
using System.Windows.Controls;

namespace ICSharpCode.AvalonEdit.Document
{
    public class TextDocument
    {
        private readonly TextBox textBox;

        /// <summary>
        /// AvalonEdit's TextDocument has a public constructor; this one is internal and only edits
        /// the given text box.
        /// </summary>
        internal TextDocument(TextBox textBox)
        {
            this.textBox = textBox;
        }

        public string Text => textBox.Text;

        public void Insert(int offset, string text)
        {
            int caret = textBox.CaretIndex;
            textBox.Text = textBox.Text.Insert(offset, text);
            textBox.CaretIndex = caret <= offset ? caret : caret + text.Length;
        }

        public void Replace(ISegment segment, string text)
        {
            Remove(segment.Offset, segment.Length);
            Insert(segment.Offset, text);
        }

        public void Remove(int offset, int length)
        {
            int caret = textBox.CaretIndex;
            textBox.Text = textBox.Text.Remove(offset, length);
            textBox.CaretIndex = caret <= offset ? caret : System.Math.Max(offset, caret - length);
        }
    }
}
