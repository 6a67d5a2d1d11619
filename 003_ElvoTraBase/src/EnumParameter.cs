using System;
using System.Linq;
using System.Runtime.Serialization;

namespace ElvoTra.Base
{
    [DataContract]
    public class EnumParameter<T> : ValueParameter<T> where T : struct, Enum
    {
        public EnumParameter(string aName, T aDefaultValue = default) : base(aName, aDefaultValue)
        {
        }

        public EnumParameter(string aName, T aDefaultValue, System.Collections.Generic.IEnumerable<T> aPossibleValues) : this(aName, aDefaultValue) => possibleValues = aPossibleValues.ToArray();

        private readonly T[] possibleValues;

        public T[] PossibleValues => possibleValues ?? Enum.GetValues(typeof(T)).Cast<T>().ToArray();
    }
}
