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

        public T[] PossibleValues => Enum.GetValues(typeof(T)).Cast<T>().ToArray();
    }
}
