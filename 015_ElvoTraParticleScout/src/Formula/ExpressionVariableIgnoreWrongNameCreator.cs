/*
 * Turns each named property into an expression-parser variable that reads that property from a
 * particle through GetDoublePropertyValueOrZero. Names for which variable creation throws are
 * dropped, and the rest are sorted by variable name.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Basics.ExpressionParser;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Formula
{
    public static class ExpressionVariableIgnoreWrongNameCreator
    {
        public static ExpressionParserVariable[] Create(IEnumerable<NameAndUnit> aNames)
        {
            return aNames.Select(aName =>
                {
                    try
                    {
                        return ExpressionParserVariable.Create(new ExpressionParserVariableName(aName.Name), aName.DisplayName,
                            (Particle p) => p.GetDoublePropertyValueOrZero(aName.Name));
                    }
                    catch
                    {
                        // A name the variable constructor rejects becomes null here and is removed
                        // by the NotNull step, so one bad name does not abort the whole list.
                        return null;
                    }

                })
            .NotNull()
            .OrderBy(x => x.Name.String)
            .ToArray();
        }
    }
}
