/*
 * Keeps an editable filter formula and variable list, and rebuilds the compiled filter whenever
 * either one changes. The outcome is stored in ParserAndError instead of being thrown. Each
 * rebuild yields either a filter with a null error, or no filter with an error text; an empty text
 * marks a blank formula. The property setters raise OnParserAndErrorChanged after rebuilding, but
 * the constructors never raise it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.Base.Basics.ExpressionParser
{
    public class ExpressionParserFilterWithErrorHandling
    {
        public event Action OnParserAndErrorChanged;
        public string Name { get; set; } = "";
        public ParserAndErrorStruct ParserAndError { get; private set; } = new ParserAndErrorStruct(null, "Not initialized");
        private IEnumerable<ExpressionParserVariable> filterVariables = new ExpressionParserVariable[0];
        public IEnumerable<ExpressionParserVariable> FilterVariables
        {
            get
            {
                return filterVariables;
            }
            set
            {
                // This is a reference comparison: changing items inside the same collection and
                // assigning it again neither rebuilds nor raises the event.
                if (filterVariables != value)
                {
                    filterVariables = value;
                    ParserAndError = createExpressionParserFilter();
                    OnParserAndErrorChanged?.Invoke();
                }
            }
        }
        private string filterExpression = "";
        public string FilterExpression
        {
            get
            {
                return filterExpression;
            }
            set
            {
                // Strings compare by value, so assigning identical text does nothing.
                if (filterExpression != value)
                {
                    filterExpression = value;
                    ParserAndError = createExpressionParserFilter();
                    OnParserAndErrorChanged?.Invoke();
                }
            }
        }

        public ExpressionParserFilterWithErrorHandling(string aFilterName, string aFilterExpression, IEnumerable<ExpressionParserVariable> aFilterVariables)
        {
            Name = aFilterName; filterExpression = aFilterExpression; filterVariables = aFilterVariables;
            ParserAndError = createExpressionParserFilter();
        }
        /// <summary>
        /// Leaves ParserAndError at "Not initialized", with an empty formula and no variables,
        /// until a setter runs.
        /// </summary>
        public ExpressionParserFilterWithErrorHandling()
        {

        }

        /// <summary>
        /// Example: formula "x &gt; 3" with no variables gives the error "No filter variables
        /// available". A whitespace-only formula gives the error "". A syntax error gives the
        /// ElvoTraParseException message.
        /// </summary>
        private ParserAndErrorStruct createExpressionParserFilter()
        {
            string errorString = getErrorFromExpressionOrVariables();
            if (String.IsNullOrWhiteSpace(filterExpression) && errorString == null)
            {
                errorString = "";
            }
            if (errorString != null)
            {
                return new ParserAndErrorStruct(null, errorString);
            }
            try
            {
                return new ParserAndErrorStruct(new ExpressionParserFilter(filterExpression, filterVariables), null);
            }
            catch (Exception ex1) when (ex1 is ElvoTraParseException)
            {
                errorString = ex1.Message; return new ParserAndErrorStruct(null, errorString);
            }
        }
        /// <summary>
        /// Returns null both for a blank formula and for usable input; createExpressionParserFilter
        /// tells these two cases apart.
        /// </summary>
        private string getErrorFromExpressionOrVariables()
        {
            bool notUsable = String.IsNullOrWhiteSpace(filterExpression) || filterVariables == null || !filterVariables.Any();
            if (notUsable)
            {
                if (String.IsNullOrWhiteSpace(filterExpression)) { return null; }
                if (filterVariables == null || !filterVariables.Any()) { return "No filter variables available"; }
            }
            return null;
        }
        public class ParserAndErrorStruct
        {
            public readonly ExpressionParserFilter ExpressionParserFilterOrNull;
            public readonly string ErrorString;
            public ParserAndErrorStruct(ExpressionParserFilter aExpressionParserFilterOrNull, string aErrorString)
            {
                ExpressionParserFilterOrNull = aExpressionParserFilterOrNull;
                ErrorString = aErrorString;
            }
        }
    }


}
