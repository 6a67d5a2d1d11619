using System;
using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.Base.Basics.ExpressionParser;
using ElvoTra.ParticleScout.Report.CategoryCounter;
using static ElvoTra.ParticleScout.Report.CategoryCounter.Grouper;
using static ElvoTra.ParticleScout.Report.CategoryCounter.Results;

namespace ElvoTra.ParticleScout.Report.XmlClasses
{
    /// <summary>
    /// Builds a group setting from XML: a named group with its optional Condition, colour and position,
    /// or a dynamic group whose name comes from the NameExpression of each particle.
    /// </summary>
    static class XmlToGroupConverter
    {
        /// <summary>
        /// Only named and dynamic groups are handled; any other XmlGroup type throws. Expressions
        /// are parsed here once, against aVariables.
        /// </summary>
        public static GroupSetting Convert(XmlGroup aGroup, IEnumerable<ExpressionParserVariable> aVariables)
        {
            if (aGroup is XmlNamedGroup named)
            {
                if (string.IsNullOrWhiteSpace(named.Name))
                {
                    throw new ElvoTraParseException("NamedGroup missing Name Attribute");
                }
                // The Condition is optional. A blank one gives a null delegate instead of a parse.
                return new NamedGroupSetting(named.Name, parseOrNull<bool>(named.ConditionOrNull, aVariables), convertPosition(named.Position), ColorHelper.FromStringOrNull(named.ColorOrNull));
            }

            if (aGroup is XmlDynamicGroup dynamic)
            {
                if (string.IsNullOrWhiteSpace(dynamic.NameExpression))
                {
                    throw new ElvoTraParseException("DynamicGroup missing NameExpression Attribute");
                }
                // NameExpression was checked to be non-blank above, so its delegate is never null
                // here. Only the condition may be null.
                return new DynamicGroupSetting(parseOrNull<string>(dynamic.NameExpression, aVariables), parseOrNull<bool>(dynamic.ConditionOrNull, aVariables));
            }

            throw new Exception("Not Implemented");
        }

        /// <summary>
        /// A null or blank expression gives null. Otherwise the parsed delegate is kept together
        /// with its source text.
        /// </summary>
        private static DelegateWithExpression parseOrNull<T>(string aExpressionOrNull, IEnumerable<ExpressionParserVariable> aVariables)
        {
            if (string.IsNullOrWhiteSpace(aExpressionOrNull))
            {
                return null;
            }
            return new DelegateWithExpression(ExpressionParser.ParseExpression<T>(aExpressionOrNull, aVariables), aExpressionOrNull);
        }

        /// <summary>
        /// Any value other than Top or Bottom maps to Default.
        /// </summary>
        private static GroupPosition convertPosition(XmlNamedGroupPosition aPosition)
        {
            switch (aPosition)
            {
                case XmlNamedGroupPosition.Top:
                    return GroupPosition.Top;
                case XmlNamedGroupPosition.Bottom:
                    return GroupPosition.Bottom;
                default:
                    return GroupPosition.Default;
            }
        }
    }
}
