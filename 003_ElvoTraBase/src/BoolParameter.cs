using System.Runtime.Serialization;

namespace ElvoTra.Base
{
    [DataContract]
    public class BoolParameter : ValueParameter<bool>
    {
        public BoolParameter(string aName, bool defaultValue = false) : base(aName, defaultValue)
        {
        }
    }
}
