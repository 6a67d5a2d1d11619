// Stand-in for AvalonEdit's TextArea: raises TextEntered after typed text has reached the text box.
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea
    {
        internal TextArea(TextBox textBox, TextDocument document)
        {
            TextBox = textBox;
            Document = document;
            textBox.AddHandler(UIElementTextInput, new TextCompositionEventHandler((s, e) => TextEntered?.Invoke(s, e)), true);
        }

        private static readonly System.Windows.RoutedEvent UIElementTextInput = System.Windows.UIElement.TextInputEvent;

        /// <summary>
        /// AvalonEdit's TextArea has no TextBox; this stub exposes it to its completion window.
        /// </summary>
        internal TextBox TextBox { get; }

        public TextDocument Document { get; }

        public event TextCompositionEventHandler TextEntered;
    }
}
