using System;
using System.Runtime.Serialization;

namespace ElvoTra.Base
{
    [DataContract]
    public class DateTimeParameter : ValueParameter<DateTime>
    {
        public DateTimeParameter(string aName, DateTime aDefaultValue = default) : base(aName, aDefaultValue)
        {
        }
    }
}
