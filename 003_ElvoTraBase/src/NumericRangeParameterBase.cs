/*
 * Non-generic base for range parameters. Code can set format, change style and limit checks, and
 * reach both ends as plain Parameter objects, without knowing the numeric type.
 */
using System.Runtime.Serialization;
namespace ElvoTra.Base
{
    [DataContract]
    public abstract class NumericRangeParameterBase : Parameter
    {
        #region ctor
        public NumericRangeParameterBase(string aName)
            : base(aName)
        {
        }

        #endregion

        #region public

        [DataMember]
        public abstract string StringFormat { get; set; }

        [DataMember]
        public abstract NumericParameterValueChangeStyle ValueChangeStyle { get; set; }

        [DataMember]
        public abstract bool CheckMinimum { get; set; }

        [DataMember]
        public abstract bool CheckMaximum { get; set; }

        /// <summary>
        /// These expose the minimum and maximum ends without their element type.
        /// NumericRangeParameter&lt;T&gt; returns ValueMin and ValueMax here.
        /// </summary>
        public abstract Parameter ValueMinParameter { get; }
        public abstract Parameter ValueMaxParameter { get; }

        #endregion
    }
}
