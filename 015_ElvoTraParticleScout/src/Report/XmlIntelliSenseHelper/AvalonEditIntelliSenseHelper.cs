/*
 * Adds XML editing help for report templates to an AvalonEdit editor. The constructor compiles the
 * embedded schema, flattens it with XsdParser into entries keyed by element path, and subscribes
 * to TextEntered. Typing '>' inserts the matching closing tag. Typing '/' just before an existing
 * '>' removes a closing tag that follows. '<' offers the child elements allowed under the current
 * parent. A space or line break offers the attributes of the element being edited. Any exception
 * in this handling is swallowed, so typing is never interrupted by it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit;
using System.Windows.Input;
using ElvoTra.ParticleScout.Report.XmlClasses;
using System.Windows;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Report.XmlIntelliSenseHelper
{
    class AvalonEditIntelliSenseHelper
    {
        private readonly List<XsdElementInformation> xsdInfo;
        private readonly TextEditor textEditor;

        public AvalonEditIntelliSenseHelper(TextEditor aTextEditor)
        {
            textEditor = aTextEditor;

            var schemas = new XmlSchemaSet();
            // The schema is added with an empty target namespace and compiled before analysis, so
            // an invalid schema throws from this constructor.
            schemas.Add("", XmlReader.Create(new System.IO.StringReader(DefaultScripts.XmlClassesSchema)));
            schemas.Compile();

            xsdInfo = XsdParser.AnalyseSchema(schemas);

            aTextEditor.TextArea.TextEntered += textArea_TextEntered;
        }

        void textArea_TextEntered(object sender, TextCompositionEventArgs e)
        {
            try
            {
                switch (e.Text)
                {
                    case ">":
                        {
                            // The caret already sits after the typed '>', so aIndex - 1 points at
                            // that '>'.
                            var aIndex = textEditor.CaretOffset;
                            var element = XmlParser.GetElementAtCursor(textEditor.Text, aIndex - 1);
                            // Comment openers are excluded, so typing "<!-->" gets no closing tag.
                            var ignoreList = new List<string>
                        {
                            "!--"
                        };
                            if (!string.IsNullOrWhiteSpace(element) && ignoreList.All(x => x != element))
                            {
                                // Is autocompleted in target element?
                                if (XmlParser.IsClosingElement(textEditor.Text, aIndex - 1, element))
                                {
                                    break;
                                }

                                // The lookahead covers the closing tag ("</" plus ">" adds 3) plus
                                // 50 characters of slack, capped at the remaining text. For
                                // example, "Data" at caret 100 in a 400-character text gives 7,
                                // then 57, then a 56-character window. At the very end of the text
                                // the length is clamped to 0.
                                var elementLength = element.Length + 3;
                                var remainingTextLength = textEditor.Text.Length - aIndex;
                                var lengthToSearch = Math.Min(elementLength + 50, remainingTextLength);
                                var substring = textEditor.Text.Substring(aIndex, Math.Max(0, lengthToSearch - 1)).TrimStart(); ;

                                var closingElement = $"</{element}>";
                                // A closing tag is inserted only if one does not already follow
                                // (leading whitespace ignored). Resetting the caret to aIndex
                                // keeps it between the two tags.
                                if (!substring.StartsWith(closingElement))
                                {
                                    textEditor.TextArea.Document.Insert(aIndex, closingElement);
                                    textEditor.CaretOffset = aIndex;
                                }
                            }

                            break;
                        }

                    case "/":
                        {
                            var aIndex = textEditor.CaretOffset;
                            // This fires only when '/' was typed directly in front of an existing
                            // '>', turning "<Data>" into "<Data/>", and at least two more
                            // characters follow the caret.
                            if (textEditor.Text.Length > aIndex + 2 && textEditor.Text[aIndex] == '>')
                            {
                                var element = XmlParser.GetElementAtCursor(textEditor.Text, aIndex - 1);
                                if (!string.IsNullOrWhiteSpace(element))
                                {
                                    var closingElement = $"</{element}>";
                                    var i = aIndex + 1;
                                    // Starts scanning after the '>' and skips whitespace. At the
                                    // first other character it removes the closing tag if one
                                    // starts there, then stops either way. The loop bound keeps
                                    // the Substring inside the text.
                                    for (; i < textEditor.Text.Length - closingElement.Length + 1; i++)
                                    {
                                        if (!char.IsWhiteSpace(textEditor.Text[i]))
                                        {
                                            if (textEditor.Text.Substring(i, closingElement.Length) == closingElement)
                                            {
                                                textEditor.Document.Remove(i, closingElement.Length);
                                            }

                                            break;
                                        }
                                    }
                                }
                            }

                            break;
                        }

                    case "<":
                        {
                            var currentPath = XmlParser.GetParentElementPath(textEditor.Text);
                            var availableElements = providePossibleElementsAutocomplete(currentPath);
                            showCompletionWindowIfNecessary(textEditor, availableElements, false);
                            break;
                        }

                    case "\r\n":
                    case "\n":
                    case " ":
                        {
                            // Attributes are looked up from the path of the start tag the caret is
                            // in.
                            var previousElements = XmlParser.GetActiveElementStartPath(textEditor.Text, textEditor.CaretOffset);
                            var availableAttributes = providePossibleAttributesAutocomplete(previousElements);
                            showCompletionWindowIfNecessary(textEditor, availableAttributes, true);
                            break;
                        }
                }
            }
            catch
            {
            }

            // Checks the first character of the entered text. A space, line break, or '<' or '>'
            // (math symbols, not punctuation) marks the event handled. Letters, digits and '/' do
            // not.
            if (e.Text.Length > 0)
            {
                var character = e.Text[0];
                var popupForbidden = !char.IsLetterOrDigit(character) && !char.IsPunctuation(character);
                if (popupForbidden)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// A new window is built on each call but shown only when the list is non-empty. Item1 is
        /// the name and Item2 the data type. ElvoTra, Data and Colors are flagged as popular
        /// elements.
        /// </summary>
        private static void showCompletionWindowIfNecessary(TextEditor aTextEditor, List<Tuple<string, string>> elementAutocompleteList, bool isAttribute)
        {
            var completionWindow = new CompletionWindow(aTextEditor.TextArea)
            {
                SizeToContent = SizeToContent.WidthAndHeight
            };

            var data = completionWindow.CompletionList.CompletionData;
            if (elementAutocompleteList.Any())
            {
                foreach (var element in elementAutocompleteList)
                {
                    XmlCompletionData additionalData = null;
                    if (isAttribute)
                    {
                        additionalData = new XmlCompletionDataAttribute(element.Item1, element.Item2);
                    }
                    else
                    {
                        var isElementPopular = element.Item1 == "ElvoTra" || element.Item1 == "Data" || element.Item1 == "Colors";
                        additionalData = new XmlCompletionDataElement(element.Item1, element.Item2, isElementPopular);
                    }
                    data.Add(additionalData);
                }

                completionWindow.Show();

                // When the window closes, only this local reference is cleared.
                completionWindow.Closed += (a, b) => completionWindow = null;
            }
        }

        /// <summary>
        /// With no enclosing element only the schema root is offered; otherwise the parent path is
        /// turned into a key like "//ElvoTra/Data" and matched case-insensitively against the
        /// parsed schema.
        /// </summary>
        private List<Tuple<string, string>> providePossibleElementsAutocomplete(XmlElementInformation path)
        {
            var elements = new List<Tuple<string, string>>();
            if (path.IsEmpty)
            {
                var first = xsdInfo.FirstOrNull(x => x.IsRoot);
                if (first != null)
                {
                    elements.Add(new Tuple<string, string>(first.Name, first.DataType));
                }
            }
            else
            {
                var xpath = new StringBuilder();
                xpath.Append("/");
                foreach (var name in path.Elements)
                {
                    xpath.Append("/" + name.Name);
                }

                var element = xsdInfo.FirstOrNull(x => x.XPathLikeKey.EqualsIgnoreCase(xpath.ToString()));
                if (element != null)
                {
                    // Children are offered in the order XsdParser listed them. When no key
                    // matches, the list stays empty and no window opens.
                    foreach (var tmp in element.Elements)
                    {
                        elements.Add(new Tuple<string, string>(tmp.Name, tmp.DataType));
                    }
                }
            }

            return elements;
        }

        /// <summary>
        /// Mirrors the element lookup but returns attributes. With no enclosing element it offers
        /// the root element's attributes.
        /// </summary>
        private List<Tuple<string, string>> providePossibleAttributesAutocomplete(XmlElementInformation path)
        {
            var elements = new List<Tuple<string, string>>();
            if (path.IsEmpty)
            {
                var first = xsdInfo.FirstOrNull(x => x.IsRoot);
                if (first != null)
                {
                    foreach (var attrib in first.Attributes)
                    {
                        elements.Add(new Tuple<string, string>(attrib.Name, attrib.DataType));
                    }
                }
            }
            else
            {
                // Builds the same case-insensitive path key as for elements, for example
                // "//ElvoTra/Data/Pie".
                var xpath = new StringBuilder();
                xpath.Append("/");
                foreach (var name in path.Elements)
                {
                    xpath.Append("/" + name.Name);
                }

                var element = xsdInfo.FirstOrNull(x => x.XPathLikeKey.EqualsIgnoreCase(xpath.ToString()));
                if (element != null)
                {
                    foreach (var tmp in element.Attributes)
                    {
                        elements.Add(new Tuple<string, string>(tmp.Name, tmp.DataType));
                    }
                }
            }

            return elements;
        }
    }
}
