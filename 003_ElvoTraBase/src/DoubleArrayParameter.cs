using System.Runtime.Serialization;

namespace ElvoTra.Base
{
    [DataContract]
    public class DoubleArrayParameter : ValueParameter<double[]>
    {
        public DoubleArrayParameter(string aName, double[] aDefaultValue = null) : base(aName, aDefaultValue)
        {
        }
    }
}
