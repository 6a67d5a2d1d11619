/*
 * Serves as the base for scalar values with a unit. Each value is validated once in the
 * constructor through a subclass hook, compared by value within the same runtime type, and
 * formatted with an invariant culture.
 */
using System;
using ElvoTra.Base;

namespace ElvoTra.SpectrographMath
{
    [Serializable]
    public abstract class PhysicalProperty
    {
        protected abstract void ValidateValueRange_ThrowIfInvalid();
        protected string ToStringFormatSpecifier = "f4";

        protected PhysicalProperty(double aValue, string unit = "")
        {
            Value = aValue;
            Unit = unit;

            // This virtual call runs before the subclass constructor body, so the check can rely
            // only on Value, Unit and static members.
            ValidateValueRange_ThrowIfInvalid();
        }

        public double Value { get; }
        public string Unit { get; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Only objects of exactly the same runtime type are compared by value. Any other
            // object falls back to reference equality.
            if (obj.GetType().Equals(GetType()))
            {
                return ((PhysicalProperty)obj).Value == Value;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            // With the default "f4" format and the unit "rad", the value 1.5 prints as "1.5000
            // rad". An empty unit adds no trailing space.
            return Value.ToStringInvariant(ToStringFormatSpecifier) + (string.IsNullOrEmpty(Unit) ? "" : " " + Unit);
        }

        public static implicit operator float(PhysicalProperty property)
        {
            return (float)property.Value;
        }

        public static implicit operator double(PhysicalProperty property)
        {
            return property.Value;
        }

        public static implicit operator double?(PhysicalProperty property)
        {
            // A null property converts to null instead of throwing.
            return property?.Value;
        }
    }
}
