// Stand-in for AvalonEdit's TextEditor: a plain WPF TextBox holds the text; the document and the text
// area work on that box.
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : ContentControl
    {
        private readonly TextBox textBox = new TextBox { AcceptsReturn = true, AcceptsTab = true };

        public TextEditor()
        {
            Content = textBox;
            Document = new TextDocument(textBox);
            TextArea = new TextArea(textBox, Document);
        }

        public TextArea TextArea { get; }

        public TextDocument Document { get; }

        public string Text
        {
            get => textBox.Text;
            set => textBox.Text = value;
        }

        public int CaretOffset
        {
            get => textBox.CaretIndex;
            set => textBox.CaretIndex = value;
        }
    }
}
