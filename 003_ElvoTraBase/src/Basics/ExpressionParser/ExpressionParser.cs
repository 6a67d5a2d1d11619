/*
 * Compiles a text formula into a delegate using System.Linq.Dynamic.Core. Each
 * ExpressionParserVariable becomes a lambda parameter, in list order, and the formula must yield
 * the requested return type. Parse, invalid-cast and null-argument failures are rethrown as
 * ElvoTraParseException with the formula quoted in the message. Any other exception passes through
 * unchanged. CallerArgumentExpressionAttribute and NotNullWhenAttribute are declared here in their
 * System namespaces; the C# compiler recognizes these attributes by full name, so the local
 * definitions drive the same compiler features.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq.Expressions;
using System.Linq.Dynamic.Core.Exceptions;
using System.Linq.Dynamic.Core;
using System.Runtime.CompilerServices;

namespace ElvoTra.Base.Basics.ExpressionParser
{
	public class ExpressionParser
	{
		/// <summary>
		/// T only fixes the expected result type; the delegate comes back untyped, so callers cast
		/// it or call DynamicInvoke.
		/// </summary>
		public static Delegate ParseExpression<T>(string aExpression, IEnumerable<ExpressionParserVariable> aVariables)
		{
			return ExpressionParser.ParseExpression(aExpression, aVariables, typeof(T));
		}
		public static Delegate ParseExpression(string aExpression, IEnumerable<ExpressionParserVariable> aVariables, Type aReturnType)
		{
			try
			{
				// The formula is parsed and compiled anew on every call; when invoking the result,
				// arguments must follow the order of aVariables.
				return DynamicExpressionParser.ParseLambda(ExpressionParserVariable.CreateParameterExpressions(aVariables),aReturnType,aExpression).Compile();
			}
			catch (Exception ex) when (ex is ParseException || ex is InvalidCastException || ex is ArgumentNullException)
			{
				string message = "Could not parse Formula \"" + aExpression + "\": ";
				if (ex is ArgumentNullException)
				{
					message += "Please check your return type";
				}
				else if(ex is InvalidCastException)
				{
					if (aReturnType == typeof(bool))
					{
						message += "Please enter a boolean expression";
					}
					else
					{
						message += "Please enter an expression without return value";
					}
				}
				else
				{
					message += ex.Message;
				}
				// Only the message is carried over; the caught exception is not attached as an
				// inner exception.
				throw new ElvoTraParseException(message);
			}
		}
	}
}
namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
	internal sealed class CallerArgumentExpressionAttribute : Attribute
	{
		public CallerArgumentExpressionAttribute(string parameterName)
		{
			this.ParameterName = parameterName;
		}
		public string ParameterName { get; }
	}
}
namespace System.Diagnostics.CodeAnalysis
{
	/// <summary>Specifies that when a method returns <see cref="P:System.Diagnostics.CodeAnalysis.NotNullWhenAttribute.ReturnValue" />, the parameter will not be null even if the corresponding type allows it.</summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class NotNullWhenAttribute : Attribute
	{
		public NotNullWhenAttribute(bool returnValue)
		{
			ReturnValue = returnValue;
		}
		public bool ReturnValue { get; }
	}
}
