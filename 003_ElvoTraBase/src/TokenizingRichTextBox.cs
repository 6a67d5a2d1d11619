/*
 * Turns typed text into token elements inside a rich text box and keeps them in step with the
 * two-way bindable Tokens list. Pressing Enter or losing keyboard focus wraps the text before the
 * caret in an InlineUIContainer tagged with a Token. Each later text change rereads the tagged
 * inlines of the first paragraph into Tokens. Setting Tokens, TokenTemplate or the DataContext
 * rebuilds the document from the list instead. The shared isChanging flag keeps each direction
 * from triggering the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml;

namespace ElvoTra.Base
{
    public class TokenizingRichTextBox : RichTextBox
    {
        public TokenizingRichTextBox()
        {
            PreviewKeyDown += tokenizingControl_PreviewKeyDown;
            PreviewLostKeyboardFocus += (s, e) => addToken();
            DataContextChanged += (s, e) => updateTokensFromSource();

            fixWPFBug_EnsureFlowDocumentWidthIsCorrect();

            // TextChanged is hooked only after Loaded, so the document built during construction
            // is not written back to Tokens.
            Loaded += (s, e) => { TextChanged += (s2, e2) => updateTokensFromGUI(); };
        }

        private void fixWPFBug_EnsureFlowDocumentWidthIsCorrect()
        {
            Document = new FlowDocument();
            var binding = new Binding("ActualWidth") {Source = this};
            // The page width follows the control's ActualWidth, so the document lays out at the
            // width of the box.
            Document.SetBinding(FlowDocument.PageWidthProperty, binding);
        }

        private void tokenizingControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                addToken();
                // Marking Enter as handled keeps it from starting a new paragraph, which matters
                // because getAllTokens reads only the first paragraph.
                e.Handled = true;
            }
        }

        public DataTemplate TokenTemplate
        {
            get => (DataTemplate) GetValue(TokenTemplateProperty);
            set => SetValue(TokenTemplateProperty, value);
        }

        public static readonly DependencyProperty TokenTemplateProperty =
            DependencyProperty.Register("TokenTemplate", typeof(DataTemplate), typeof(TokenizingRichTextBox),
                                        new PropertyMetadata(createDefaultTokenTemplate(), onTokenTemplateChanged));

        private static void onTokenTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TokenizingRichTextBox) d).updateTokensFromSource();
        }

        private static object createDefaultTokenTemplate()
        {
            // Default look: each token's string sits in a text block framed by a thin gray border.
            const string tokenTemplateXaml = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""> 
                    <Border BorderBrush=""Gray"" BorderThickness=""1"" Margin=""2, 0"" Padding=""1""
                            SnapsToDevicePixels=""True"">
                         <TextBlock Text=""{Binding}""/>
                    </Border>
                 </DataTemplate>";
            return XamlReader.Load(XmlReader.Create(new System.IO.StringReader(tokenTemplateXaml))) as DataTemplate;
        }

        public IEnumerable<string> Tokens
        {
            get => (IEnumerable<string>) GetValue(TokensProperty);
            set => SetValue(TokensProperty, value);
        }

        public static readonly DependencyProperty TokensProperty =
            DependencyProperty.Register("Tokens", typeof(IEnumerable<string>),
                                        typeof(TokenizingRichTextBox), new FrameworkPropertyMetadata(new List<string>(),
                                        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, tokensChanged));

        private static void tokensChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TokenizingRichTextBox) d).updateTokensFromSource();
        }

        private void addToken()
        {            
            // Takes the text from the start of the caret's run up to the caret. Null or
            // whitespace-only text makes no token.
            var inputText = CaretPosition.GetTextInRun(LogicalDirection.Backward);
            var trimmedText = inputText != null ? inputText.Trim() : null;
            if (string.IsNullOrEmpty(trimmedText))
            {
                return;
            }

            var p = CaretPosition.Paragraph;
            // Finds the Run whose text ends with that input so it can be replaced. If none
            // matches, nothing changes.
            var run = p.Inlines.FirstOrNull(inline => inline is Run && ((Run) inline).Text.EndsWith(inputText)) as Run;

            if (run == null)
            {                
                return;
            }

            var token = createTokenContainer(trimmedText);            
            p.Inlines.InsertBefore(run, token);
            // The token takes the place of the whole run, so a run holding "foo " becomes one
            // token "foo" and the plain text is gone.
            p.Inlines.Remove(run);
        }

        private InlineUIContainer createTokenContainer(string inputText)
        {
            inputText = inputText.Trim();
            var container = new InlineUIContainer(new ContentPresenter
                {Content = inputText, ContentTemplate = TokenTemplate});
            container.BaselineAlignment = BaselineAlignment.TextBottom;
            // The Token tag is what getAllTokens uses to tell token containers apart from plain
            // text.
            container.Tag = new Token(inputText);
            return container;
        }

        private bool isChanging;

        private void updateTokensFromGUI()
        {
            if (isChanging)
            {
                return;
            }

            try
            {
                isChanging = true;
                // Writing Tokens fires tokensChanged, which returns at once because isChanging is
                // set.
                SetValue(TokensProperty, getAllTokens());
            }
            finally
            {
                isChanging = false;
            }
        }


        private void updateTokensFromSource()
        {
            if (isChanging)
            {
                return;
            }

            try
            {
                isChanging = true;
                // Rebuilds the whole document from Tokens: one paragraph that starts with an empty
                // Run, then one container per string in list order. Clearing and adding blocks
                // raises TextChanged, and the isChanging flag turns that event away.
                Document.Blocks.Clear();
                var p = new Paragraph();
                p.Inlines.Add(new Run());
                Document.Blocks.Add(p);
                if (Tokens != null)
                {
                    foreach (var token in Tokens)
                    {
                        var container = createTokenContainer(token);
                        p.Inlines.Add(container);
                    }
                }
            }
            finally
            {
                isChanging = false;
            }
        }

        private IEnumerable<string> getAllTokens()
        {
            var p = Document.Blocks.FirstBlock as Paragraph;
            if (p == null || p.Inlines.Count == 0)
            {
                return new List<string>();
            }

            // Only inlines tagged with a Token count, in document order. For example, token "a",
            // then text "xy", then token "b" gives ["a", "b"].
            return
                p.Inlines.Where(x => x.Tag is Token).Select(x => (Token) x.Tag).ToList().Select(x => x.TokenString).
                  ToList();
        }

        private class Token
        {
            public Token(string aTokenString)
            {
                TokenString = aTokenString;
            }

            public string TokenString { get; }
        }
    }
}
