/*
 * Collects a title and paragraphs of key/value lines and renders them as one RTF string with
 * ToRtf. Paragraphs and their lines are buffered in lists. ToRtf walks them in insertion order,
 * escapes all text through convertToRtf, and switches color and size control words for the
 * document title, paragraph titles and lines. Both list properties return copies, so content can
 * only be added through the Add methods.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base.Persistence.WipFileWriter
{
	public class ElvoTraTextObject
	{
		public readonly string? Title;
		public List<Paragraph> Paragraphs => paragraphs.ToList();

		private readonly List<Paragraph> paragraphs = [];

		public ElvoTraTextObject(string? title = null)
		{
			Title = title;
		}

		/// <summary>
		/// Null paragraphs are dropped silently, so AddParagraphs also skips null entries in its
		/// sequence.
		/// </summary>
		public void AddParagraph(Paragraph aParagraph)
		{
			if (aParagraph == null)
			{
				return;
			}

			paragraphs.Add(aParagraph);
		}

		public void AddParagraphs(IEnumerable<Paragraph>? aParagraphList)
		{
			if (aParagraphList == null)
			{
				return;
			}

			foreach (var paragraph in aParagraphList)
			{
				AddParagraph(paragraph);
			}
		}

		private string convertToRtf(string text)
		{
			string result = "";
			for (int i = 0; i < text.Length; ++i)
			{
				if ('µ' == text[i])
				{
					result += "\\f1\\'b5";
				}
				else if ('\\' == text[i])
				{
					result += "\\\\";
				}
				else if ('{' == text[i])
				{
					result += "\\{";
				}
				else if ('}' == text[i])
				{
					result += "\\}";
				}
				else if ('ä' == text[i])
				{
					result += "\\'e4";
				}
				else if ('ö' == text[i])
				{
					result += "\\'f6";
				}
				else if ('ü' == text[i])
				{
					result += "\\'fc";
				}
				else if ('ß' == text[i])
				{
					result += "\\'df";
				}
				else if ('°' == text[i])
				{
					result += "\\'b0";
				}
				else if (text[i] > 127)
				{
					result += "\\u" + (short)text[i] + "?";
				}
				else
				{
					result += text[i];
				}
			}
			return result;
		}

		public string ToRtf()
		{
			// Create the RTF output
			string font = "Arial";
			string result = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1031{\\fonttbl{\\f0\\fnil ";
			result += font;
			result += ";}{\\f1\\fnil\\fcharset0 Arial;}}";

			// Color header
			result += "\\n{\\colortbl;\\red0\\green0\\blue255;\\red0\\green0\\blue0;\\red0\\green128\\blue0; }";

			// The tab stop at 2700 twips aligns values after their keys; fs counts half-points, so
			// fs32 is 16 point, fs20 is 10 and fs18 is 9.
			result += "\\n\\viewkind4\\uc1\\pard\\tx2700\\";
			result += "cf1\\b\\f0\\fs32 ";
			// Header of the description
			if (Title != null)
			{
				result += convertToRtf(Title) + "\n\\par ";
				result += "\\cf2\\b0\\fs18\\par ";
			}

			// Concatenate the description to the RTF string
			foreach (var paragraph in paragraphs)
			{
				if (paragraph.Title != null)
				{
					result += "\\cf3\\b\\fs20 " + convertToRtf(paragraph.Title) + "\n\\par";
				}
				bool first = true;
				foreach (var line in paragraph.Items)
				{
					if (first)
					{
						first = false;
						result += "\\cf2\\b0\\fs18 ";
					}

					// A null item from AddEmptyLine writes only the font reset and the \par below,
					// giving an empty line.
					if (line == null)
					{
						result += "\\cf2\\b0\\fs18 ";
					}
					else
					{
						if (line.Key != null)
						{
							result += convertToRtf(line.Key);
							if (paragraph.ItemSeparator != null)
							{
								result += paragraph.ItemSeparator + " ";
							}
							result += "\\tab ";
						}
						result += convertToRtf(line.Value) + "\n";
					}
					result += "\\par ";
				}
				result += "\\par ";
			}
			result += "\\par }";
			return result;
		}

		public record KeyValue(string? Key, string Value);

		public class Paragraph
		{
			public readonly string? Title;
			public List<KeyValue?> Items => items.ToList();

			public readonly char? ItemSeparator;

			private readonly List<KeyValue?> items = [];

			public Paragraph(string? aTitle = null, char? aSeparator = ':')
			{
				Title = aTitle;
				ItemSeparator = aSeparator;
			}

			public void AddItem(string name, string content)
			{
				items.Add(new KeyValue(name, content));
			}

			public void AddItem(string content)
			{
				items.Add(new KeyValue(null, content));
			}

			public void AddEmptyLine()
			{
				items.Add(null);
			}
		}
	}
}
