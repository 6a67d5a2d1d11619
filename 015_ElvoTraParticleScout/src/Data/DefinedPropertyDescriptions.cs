/*
 * Defines property descriptors as a name with an optional unit, plus a fixed catalogue of the
 * particle measurements used across the program. NameAndUnit rejects blank names and, in its
 * two-argument form, blank units, so Unit is either null or real text. Equality and hashing use
 * only Name, which lets catalogue entries match descriptors built elsewhere from the same name
 * whatever their unit. DefinedPropertyDescriptions keeps one shared instance per measurement and
 * hands them out as a fresh array.
 */
namespace ElvoTra.ParticleScout.Data
{
    public class NameAndUnit
    {
        /// <summary>
        /// Unit stays null here, which DisplayName treats as unit-less.
        /// </summary>
        public NameAndUnit(string aName)
        {
            if (string.IsNullOrWhiteSpace(aName))
                throw new System.ArgumentNullException(nameof(aName));
            Name = aName;
        }

        /// <summary>
        /// Both arguments must hold non-whitespace text; a blank unit throws instead of producing a
        /// unit-less descriptor.
        /// </summary>
        public NameAndUnit(string aName, string aUnit)
        {
            if (string.IsNullOrWhiteSpace(aName))
                throw new System.ArgumentNullException(nameof(aName));
            if (string.IsNullOrWhiteSpace(aUnit))
                throw new System.ArgumentNullException(nameof(aUnit));

            Name = aName;
            Unit = aUnit;
        }

        public string Name { get; }

        public string Unit { get; }

        /// <summary>
        /// Appends the unit in brackets when there is one, e.g. "Area" with "µm²" gives "Area
        /// [µm²]", while "Circularity" stays "Circularity".
        /// </summary>
        public string DisplayName
        {
            get
            {
                var retVal = Name;
                if (Unit != null)
                    retVal += $" [{Unit}]";
                return retVal;
            }
        }

        /// <summary>
        /// Only Name is compared, so "Length" in µm equals "Length" in px, matching GetHashCode
        /// below.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;

            if (obj == null)
                return false;

            return obj is NameAndUnit desc && desc.Name == Name;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
    }


    public static class DefinedPropertyDescriptions
    {
        /// <summary>
        /// Builds a new array on every call, so a caller may reorder or change it without affecting
        /// others; it lists all 16 descriptors below in declaration order.
        /// </summary>
        public static NameAndUnit[] GetAllParticleDoubleProperties()
        {
            return new[] {Length, Width, NumberOfPixels, FeretMax, FeretMin, Area, ConvexArea, Perimeter, ConvexPerimeter, AspectRatio, CircularEquivalentDiameter, Circularity, Convexity, Solidity, SphericalEquivalentVolume, FocusZPosition };
        }


        public static readonly NameAndUnit Length = new NameAndUnit("Length", "µm");
        public static readonly NameAndUnit Width = new NameAndUnit("Width", "µm");
        /// <summary>
        /// Entries without a unit use the one-argument constructor and show only their name.
        /// </summary>
        public static readonly NameAndUnit NumberOfPixels = new NameAndUnit("Num Pixels");
        public static readonly NameAndUnit FeretMax = new NameAndUnit("Feret Max", "µm");
        public static readonly NameAndUnit FeretMin = new NameAndUnit("Feret Min", "µm");
        public static readonly NameAndUnit Area = new NameAndUnit("Area", "µm²");
        public static readonly NameAndUnit ConvexArea = new NameAndUnit("Convex Area", "µm²");
        public static readonly NameAndUnit Perimeter = new NameAndUnit("Perimeter", "µm");
        public static readonly NameAndUnit ConvexPerimeter = new NameAndUnit("Convex Perimeter", "µm");
        public static readonly NameAndUnit AspectRatio = new NameAndUnit("Aspect Ratio");
        public static readonly NameAndUnit CircularEquivalentDiameter = new NameAndUnit("CE Diameter", "µm");
        public static readonly NameAndUnit Circularity = new NameAndUnit("Circularity");
        public static readonly NameAndUnit Convexity = new NameAndUnit("Convexity");
        public static readonly NameAndUnit Solidity = new NameAndUnit("Solidity");
        public static readonly NameAndUnit SphericalEquivalentVolume = new NameAndUnit("SE Volume", "µm³");
        public static readonly NameAndUnit FocusZPosition = new NameAndUnit("Focus Z Position", "µm");
    }
}
