// Stand-in for AvalonEdit's completion window: a small window listing the completion data; choosing an
// entry (double click or Enter) calls its Complete at the caret.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public interface ICompletionData
    {
        string Text { get; }
        object Content { get; }
        object Description { get; }
        double Priority { get; }
        System.Windows.Media.ImageSource Image { get; }
        void Complete(TextArea textArea, Document.ISegment completionSegment, EventArgs insertionRequestEventArgs);
    }

    public class CompletionList
    {
        public IList<ICompletionData> CompletionData { get; } = new List<ICompletionData>();
    }

    public class CompletionWindow : Window
    {
        private readonly TextArea textArea;

        public CompletionWindow(TextArea textArea)
        {
            this.textArea = textArea;
            WindowStyle = WindowStyle.ToolWindow;
            ShowInTaskbar = false;
        }

        public CompletionList CompletionList { get; } = new CompletionList();

        public new void Show()
        {
            var list = new ListBox { ItemsSource = CompletionList.CompletionData, DisplayMemberPath = nameof(ICompletionData.Text) };
            list.MouseDoubleClick += (s, e) => complete(list);
            list.KeyDown += (s, e) => { if (e.Key == Key.Enter) complete(list); };
            Content = list;
            base.Show();
        }

        private void complete(ListBox list)
        {
            if (list.SelectedItem is ICompletionData data)
            {
                int caret = textArea.TextBox.CaretIndex;
                // AvalonEdit passes the segment from the window's StartOffset to EndOffset,
                // covering text typed since opening; here it is always empty at the caret, so
                // Complete gets no typed text to replace.
                data.Complete(textArea, new Document.TextSegment { StartOffset = caret, Length = 0 }, EventArgs.Empty);
            }
            Close();
        }
    }
}
