/*
 * Compiles a boolean formula once and evaluates it per item, fetching each variable's value from
 * the item in the same order the parameters were declared.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base.Basics.ExpressionParser
{
    public class ExpressionParserFilter
    {
        private readonly Delegate filterMethod;
        private readonly IEnumerable<ExpressionParserVariable> filterVariables;
        public ExpressionParserFilter(string aFilterExpression, IEnumerable<ExpressionParserVariable> aFilterVariables)
        {
            filterVariables = aFilterVariables;
            // A parse failure throws ElvoTraParseException here, so any constructed filter holds a
            // compiled delegate.
            filterMethod = ExpressionParser.ParseExpression(aFilterExpression, aFilterVariables, typeof(bool));
        }

        public List<T> FilterAll<T>(IEnumerable<T> aItems) where T : class
        {
            return aItems.Where(aItem => FilterSingle(aItem)).ToList();
        }

        public bool FilterSingle<T>(T aItem) where T : class
        {
            // Each GetValue casts the item to its own item type, so an item of another type throws
            // InvalidCastException.
            var parameters = filterVariables.Select(x => x.GetValue(aItem)).ToArray();
            return ((bool)filterMethod.DynamicInvoke(parameters));
        }
    }
}
