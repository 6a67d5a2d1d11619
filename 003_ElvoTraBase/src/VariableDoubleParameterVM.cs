/*
 * View model for a double setting that is either a single value or a range, with a value kind and
 * display text. Each setter raises PropChanged only when the value actually changes, so assigning
 * an equal value sends no notification.
 */
using System.Windows;

namespace ElvoTra.Base
{
	public class VariableDoubleParameterVM : VMBase
	{
		private bool hasSingleValue;
		public bool HasSingleValue
		{
			get
			{
				return hasSingleValue;
			}
			set
			{
				if (hasSingleValue != value)
				{
					hasSingleValue = value;
					PropChanged("HasSingleValue");
				}
			}
		}

		private bool hasRange;
		public bool HasRange
		{
			get
			{
				return hasRange;
			}
			set
			{
				if (hasRange != value)
				{
					hasRange = value;
					PropChanged("HasRange");
				}
			}
		}

		public DoubleParameter SingleValue { get; private set; }

		public DoubleRangeParameter Range { get; private set; }

		public ListParameter<string> ValueKind { get; set; }

		private string displayString;
		public string DisplayString
		{
			get
			{
				return displayString;
			}
			set
			{
				if (displayString != value)
				{
					displayString = value;
					PropChanged("DisplayString");
				}
			}
		}

		public VariableDoubleParameterVM()
		{
			SingleValue = new DoubleParameter("Value");
			Range = new DoubleRangeParameter("Range");
			// ValueKind starts as a non-null list parameter, though its public setter can still
			// replace it.
			ValueKind = new ListParameter<string>("NotNullDummy");
		}
	}
}
