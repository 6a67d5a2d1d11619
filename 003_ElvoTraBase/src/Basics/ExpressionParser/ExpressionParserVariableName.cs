/*
 * Turns text into a formula identifier by dropping every character that is not a letter or digit
 * and requiring a leading letter. For example, "Area (mm)" becomes "Areamm", while "2nd peak"
 * throws ArgumentException.
 */
using System;
using ElvoTra.Base;

namespace ElvoTra.Base.Basics.ExpressionParser
{
	public class ExpressionParserVariableName
	{
		public string String { get; }
		public ExpressionParserVariableName(string aString)
		{
			aString = getLettersAndDigits(aString);
			if (string.IsNullOrWhiteSpace(aString)) { throw new ArgumentException("'" + nameof(aString) + "' cannot be null or whitespace after filtering letters and digits", nameof(aString)); }
			if (!char.IsLetter(aString[0])) { throw new ArgumentException("string does not start with letter"); }
			String = aString;
		}

		/// <summary>
		/// Unicode letters and digits are kept, not only ASCII ones.
		/// </summary>
		private static string getLettersAndDigits(string aString)
		{
			string aReturnString="";
			EnumerableExtensions.ForEach(aString,c =>
			{
				if (char.IsLetterOrDigit(c)){aReturnString += c.ToString();}
			});
			return aReturnString;
		}

		public override string ToString()
		{
			return String;
		}
	}
}
