/*
 * Describes one formula input: a sanitized parameter name, a display text, the value's static
 * type, and an untyped getter that extracts the value from an item. CreateParameterExpressions
 * supplies the lambda parameters for ExpressionParser, and ExpressionParserFilter calls GetValue
 * in that same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base.Basics.ExpressionParser
{
	public class ExpressionParserVariable
	{
		public readonly ExpressionParserVariableName Name;
		public readonly Type ValueType;
		public readonly Func<object, object> GetValue;
		public readonly string DisplayName;


		public static ExpressionParserVariable Create<ItemType, ValueType>(string aName, string aDisplayName, Func<ItemType, ValueType> aGetValueFunc)
		{
			return Create<ItemType, ValueType>(new ExpressionParserVariableName(aName), aDisplayName, aGetValueFunc);
		}
		public static ExpressionParserVariable Create<ItemType, ValueType>(ExpressionParserVariableName aName, string aDisplayName, Func<ItemType, ValueType> aGetValueFunc)
		{
			// Inside this method ValueType is the generic parameter, not System.ValueType. The
			// cast to ItemType throws InvalidCastException for an item of another type.
			return new ExpressionParserVariable(aName, aDisplayName, typeof(ValueType), p => aGetValueFunc((ItemType)p));
		}

		private ExpressionParserVariable(ExpressionParserVariableName aName, string aDisplayName, Type aValueType, Func<object, object> aGetValueFunc)
		{
			Name = aName;
			DisplayName = aDisplayName;
			ValueType = aValueType;
			GetValue = aGetValueFunc;
		}

		public static System.Linq.Expressions.ParameterExpression[] CreateParameterExpressions(IEnumerable<ExpressionParserVariable> aList)
		{
			// Parameter names come from the sanitized Name, and duplicate names are not checked
			// here.
			return aList.Select(x => System.Linq.Expressions.Expression.Parameter(x.ValueType, x.Name.String)).ToArray();
		}
		public override string ToString()
		{
			return Name.String;
		}
	}
}
