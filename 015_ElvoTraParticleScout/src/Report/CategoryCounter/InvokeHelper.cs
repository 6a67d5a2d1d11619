/*
 * Pairs compiled delegates with their source expression text and invokes them with an argument
 * array. Any failure becomes an ElvoTraParseException that quotes the expression.
 */
using System;
using System.Dynamic;
using System.Linq.Dynamic.Core;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Report.CategoryCounter
{
    public class DelegateWithExpression
    {
        public DelegateWithExpression(Delegate aDelegate, string aExpressionForErrorHandling)
        {
            Delegate = aDelegate ?? throw new ArgumentNullException(nameof(aDelegate));
            ExpressionForErrorHandling = aExpressionForErrorHandling ?? throw new ArgumentNullException(nameof(aExpressionForErrorHandling));
        }

        public Delegate Delegate { get; }
        public string ExpressionForErrorHandling { get; }
    }

    #region Helper Classes

    public class InvokeHelper
    {
        /// <summary>
        /// A missing condition counts as met, which is what lets settings without a condition
        /// accept every object.
        /// </summary>
        public static bool InvokeBoolOrTrue(object[] aParams, DelegateWithExpression aConditionMethodOrNull) =>
            aConditionMethodOrNull != null ? invokeBool(aParams, aConditionMethodOrNull) : true;

        private static bool invokeBool(object[] aParams, DelegateWithExpression aConditionMethod)
        {
            try
            {
                // DynamicInvoke spreads aParams as the arguments, so a wrong argument count, an
                // exception inside the delegate or a non-bool result all land in the catch below.
                return (bool)aConditionMethod.Delegate.DynamicInvoke(aParams);
            }
            catch (Exception ex)
            {
                throw new ElvoTraParseException("Expression must return a boolean value\n" + aConditionMethod.ExpressionForErrorHandling + "\nDetail: " + ex.Message);
            }
        }

        internal static string InvokeString(object[] aParams, DelegateWithExpression aStringMethod)
        {
            try
            {
                // A null result casts to null and is returned as is, and Grouper then maps it to
                // "Unknown"; a non-string result fails the cast and is reported.
                return (string)aStringMethod.Delegate.DynamicInvoke(aParams);
            }
            catch (Exception ex)
            {
                throw new ElvoTraParseException("Expression must return a string\n" + aStringMethod.ExpressionForErrorHandling + "\nDetail: " + ex.Message);
            }
        }
    }

    #endregion
}
