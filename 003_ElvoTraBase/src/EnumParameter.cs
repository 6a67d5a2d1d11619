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

        public EnumParameter(string aName, T aDefaultValue, System.Collections.Generic.IEnumerable<T> aPossibleValues) : this(aName, aDefaultValue) => SetPossibleValues(aPossibleValues);

        private T[] possibleValuesOrNull;

        /// <summary>
        /// All members of T unless SetPossibleValues narrowed them.
        /// </summary>
        public T[] PossibleValues => possibleValuesOrNull ?? Enum.GetValues(typeof(T)).Cast<T>().ToArray();

        public System.Collections.Generic.IEnumerable<T> PossibleValueObjects => PossibleValues;

        public void SetPossibleValues(System.Collections.Generic.IEnumerable<T> aValues)
        {
            possibleValuesOrNull = aValues.ToArray();
            PropChanged(nameof(PossibleValues));
        }
    }
}
