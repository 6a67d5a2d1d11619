/*
 * Formats numeric axis tick labels and cursor labels the same way: doubles and floats use the G5
 * format, and any other value uses its own ToString.
 */
using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace ElvoTra.Base.UI.GraphViewer
{
    public class GeneralFloatLabelProvider : NumericLabelProvider
    {
        /// <summary>
        /// G5 keeps at most five significant digits, so 1234.567 becomes 1234.6.
        /// </summary>
        private static string formatLabel(IComparable dataValue)
        {
            if (dataValue is double)
                return ((double)dataValue).ToStringInvariant("G5");

            if (dataValue is float)
                return ((float)dataValue).ToStringInvariant("G5");

            return dataValue.ToString();
        }

        public override string FormatLabel(IComparable dataValue)
        {
            return formatLabel(dataValue);
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return formatLabel(dataValue);
        }
    }
}
