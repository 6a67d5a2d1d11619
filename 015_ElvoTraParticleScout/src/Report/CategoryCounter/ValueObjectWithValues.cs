/*
 * Pairs an object with the values of a list of expression parser variables, so that Values[i] is
 * the result of the i-th variable for that object.
 */
using ElvoTra.Base.Basics.ExpressionParser;

namespace ElvoTra.ParticleScout.Report.CategoryCounter
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public class ValueObjectWithValues
    {
        public ValueObjectWithValues(object aValueObject, object[] aValues)
        {
            this.ValueObject = aValueObject;
            this.Values = aValues;
        }

        public object ValueObject { get; }

        public object[] Values { get; }

        /// <summary>
        /// The list is built eagerly. The token is checked before each object, so a cancellation
        /// throws OperationCanceledException between objects. The variables are enumerated once per
        /// object.
        /// </summary>
        public static List<ValueObjectWithValues> FromValueObjects(IEnumerable<ExpressionParserVariable> aGetValueVariables, IEnumerable<object> aValueObjects, CancellationToken ct)
        {
            return aValueObjects.Select(x =>
            {
                ct.ThrowIfCancellationRequested();
                var values = aGetValueVariables.Select(aVariable => aVariable.GetValue(x)).ToArray();
                return new ValueObjectWithValues(x, values);
            }).ToList();
        }

        public override string ToString()
        {
            return this.ValueObject.ToString();
        }
    }
}
