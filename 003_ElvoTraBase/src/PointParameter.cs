/*
 * A named WPF Point parameter; without a given default it starts at (0, 0).
 */
using System.Runtime.Serialization;
using System.Windows;

namespace ElvoTra.Base
{
    [DataContract]
    public class PointParameter : ValueParameter<Point>
    {
        public PointParameter(string aName, Point aDefaultValue = default) : base(aName, aDefaultValue)
        {
        }
    }
}
