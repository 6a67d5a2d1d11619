/*
 * Turns a formula config into the expression text that the filter parser reads. Custom configs
 * already hold text and pass straight through. UI parameter configs are rendered one parameter at
 * a time; blank results are dropped and the rest are joined with " AND\n". Each parameter kind has
 * its own renderer, which returns null when there is nothing to filter on, so incomplete wizard
 * fields stay out of the expression.
 */
using System;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Formula.UIEditor;
using System.Collections.Generic;
using ElvoTra.Base.Basics.ExpressionParser;

namespace ElvoTra.ParticleScout.Formula.UIEditor
{
    /// <summary>
    /// Static class, used to create a filter string from a <see cref="FormulaBaseConfig"/> configuration.
    /// </summary>
    internal static class FormulaStringCreator
    {
        /// <summary>
        /// Converts <paramref name="aConfig"/> to a filter expression string.
        /// </summary>
        public static string ConfigToFormulaString(FormulaBaseConfig aConfig)
        {
            // A null config, or any other config type, matches neither check and reaches the
            // exception.
            if (aConfig is FormulaCustomConfig customConfig)
            {
                // Returned unchanged, without validation.
                return customConfig.FilterExpression;
            }
            if (aConfig is FormulaUIParamsConfig paramsConfig)
            {
                return CreateParamsFormulaString(paramsConfig);
            }
            throw new Exception("Not implemented");
        }

        /// <summary>
        /// Converts <paramref name="aConfig"/> to a filter expression string.
        /// </summary>
        public static string CreateParamsFormulaString(FormulaUIParamsConfig aConfig)
        {
            List<string> formulas = new List<string>();
            foreach (var paramConfig in aConfig.Params)
            {
                string newFormula = CreateParamFormulaString(paramConfig);
                // A null result means the parameter has no usable name or value. Skipping it keeps
                // a dangling " AND" out of the output.
                if (!string.IsNullOrWhiteSpace(newFormula))
                    formulas.Add(newFormula);
            }
            // An empty or all-blank parameter list gives "", not null.
            return string.Join(" AND\n", formulas);
        }

        /// <summary>
        /// Converts <paramref name="aParamConfig"/> to a filter expression string.
        /// </summary>
        public static string CreateParamFormulaString(FormulaParamBaseConfig aParamConfig)
        {
            if (aParamConfig is FormulaParamDoubleConfig forDouble)
            {
                return createDoubleFormula(forDouble);
            }
            if (aParamConfig is FormulaParamStringConfig forString)
            {
                return createStringFormula(forString);
            }
            if (aParamConfig is FormulaParamBoolConfig forBool)
            {
                return createBoolFormula(forBool);
            }
            // Any other parameter config type has no renderer and fails here.
            throw new Exception("Not Implemented");
        }

        private static string createDoubleFormula(FormulaParamDoubleConfig aConfig)
        {
            string firstCond = "";
            string secondCond = "";

            string paramName = aConfig.ParamName;
            double? greaterValue = aConfig.GreaterValue;
            double? smallerValue = aConfig.SmallerValue;

            // A nameless parameter cannot be referenced in the expression, so nothing is emitted.
            if (string.IsNullOrWhiteSpace(paramName))
            {
                return null;
            }

            // Neither bound set means there is no restriction to express.
            if (!greaterValue.HasValue && !smallerValue.HasValue)
                return null;

            // Bounds are inclusive: GreaterValue 20 gives "Area >= 20", and SmallerValue 50000
            // gives "Area <= 50000".
            if (greaterValue.HasValue)
                firstCond = paramName + " >= " + greaterValue.Value.ToStringInvariant(null);
            if (smallerValue.HasValue)
                secondCond = paramName + " <= " + smallerValue.Value.ToStringInvariant(null);

            // A condition stays "" when its bound is absent. Both conditions go to CombineStrings
            // with the same separator used between parameters.
            return StringHelper.CombineStrings(" AND\n", firstCond, secondCond);
        }

        private static string createStringFormula(FormulaParamStringConfig aConfig)
        {
            string aSearchString = aConfig.StringValue;
            // A blank search text means no text filter, so nothing is emitted.
            if (string.IsNullOrWhiteSpace(aConfig.ParamName) || string.IsNullOrWhiteSpace(aSearchString))
            {
                return null;
            }
            var paramName = aConfig.ParamName;
            if (aConfig.ExactMatch)
            {
                // The value is quoted with no spaces around "=". For example, Name with "1" gives
                // Name="1".
                return paramName + "=" + "\"" + aSearchString + "\"";
            }
            else
            {
                // Otherwise a substring test is emitted, such as Name.Contains("1").
                return paramName + ".Contains(\"" + aSearchString + "\")";
            }
        }

        private static string createBoolFormula(FormulaParamBoolConfig aConfig)
        {
            string aSearchString = aConfig.ParamName;
            bool isSet = aConfig.IsSet;
            if (string.IsNullOrWhiteSpace(aSearchString))
            {
                return null;
            }

            // IsSet true gives HasSpectrum, and IsSet false on HasMaterial gives !HasMaterial.
            return (isSet ? "" : "!") + aSearchString;
        }
    }
}
