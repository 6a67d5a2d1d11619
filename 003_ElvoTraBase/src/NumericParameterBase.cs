/*
 * Abstract base for numeric parameters, declaring stepping, minimum and maximum jumps, range
 * checks and a percentage view that subclasses implement. New instances default to a linear change
 * style. HasRange is true only when both the minimum and maximum checks are enabled.
 */
using System;

namespace ElvoTra.Base
{
    public abstract class NumericParameterBase : Parameter
    {
        public NumericParameterBase(string aName) : base(aName) { this.ValueChangeStyle = NumericParameterValueChangeStyle.Linear; }
        public abstract bool CheckMinimum { get; set; }
        public abstract bool CheckMaximum { get; set; }
        public string StringFormat { get; set; }
        public abstract void DoSmallIncrement();
        public abstract void DoSmallDecrement();
        public abstract void DoLargeIncrement();
        public abstract void DoLargeDecrement();
        public abstract void SetToMaxValue();
        public abstract void SetToMinValue();
        public NumericParameterValueChangeStyle ValueChangeStyle { get; set; }
        public bool HasRange => this.CheckMinimum && this.CheckMaximum;
        public bool NewValueIsDifferent { get; protected set; }
        public abstract double ValueForUserControlPercentage { get; set; }
        public abstract IComparable GenericValue { get; }
        public abstract IComparable GenericLastValue { get; }
    }
}
