/*
 * Defines view models for entries in the particle detail property list. Each carries a Name and
 * Unit from PropertyBaseVM plus its own value fields, and all are read-only except
 * StatisticsPropertyVM, whose figures are set after construction. PropertyVMCreator turns every
 * property of a DoublePropertyList into a DoublePropertyVM, while the other types wrap a position,
 * a material, spectrum properties or statistics.
 */
using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ParticleManager
{
    public static class PropertyVMCreator
    {
        public static List<PropertyBaseVM> CreatePropertyVMs(DoublePropertyList propertyList)
        {
            var properties = new List<PropertyBaseVM>();
            // Creates one view model per property, in the order GetAllProperties yields them; an
            // empty list gives an empty result.
            foreach (var property in propertyList.GetAllProperties())
            {
                properties.Add(new DoublePropertyVM(property));
            }
            return properties;
        }
    }

    public class PropertyBaseVM
    {
        public PropertyBaseVM(NameAndUnit aNameAndUnit)
        {
            Name = aNameAndUnit.Name;
            Unit = aNameAndUnit.Unit;
        }

        public string Name { get; }
        public string Unit { get; }
    }

    public class DoublePropertyVM : PropertyBaseVM
    {
        public double Value { get; }

        public DoublePropertyVM(DoubleProperty property) : base(property.PropertyDescription)
        {
            Value = property.Value;
        }
    }

    public class RealPositionPropertyVM : PropertyBaseVM
    {
        public RealPositionMicrons Value { get; }

        public RealPositionPropertyVM(RealPositionMicrons property, string name) : base(new NameAndUnit(name))
        {
            Value = property;
        }
    }

    public class MaterialPropertyTypeVM : PropertyBaseVM
    {
        public string Material { get; }
        public double? HQI { get; }

        public MaterialPropertyTypeVM(Material aMaterial) : base(new NameAndUnit("Material"))
        {
            Material = aMaterial.Name;
            // HQI stays null when the material has no database search result.
            HQI = aMaterial.DatabaseSearchResult?.HQI;
        }
    }

    public class SpectrumPropertiesPropertyTypeVM : PropertyBaseVM
    {
        public SpectrumPropertiesPropertyTypeVM(SpectrumProperties aProperties) : base(new NameAndUnit("Spectrum Properties"))
        {
            // Both signal strings are null when no signal is available; otherwise they use format
            // F2, two decimal places, so 12.3 becomes "12.30".
            TotalRamanSignal = aProperties.SpectrumSignalOrNull?.RamanSignal.ToStringInvariant("F2");
            TotalFluorescenceSignal = aProperties.SpectrumSignalOrNull?.FluorescenceSignal.ToStringInvariant("F2");
            // A text label when oversaturated and null otherwise, not a boolean.
            IsOversaturated = aProperties.IsOversaturated ? "Is Oversaturated" : null;
        }

        public string TotalRamanSignal { get; }
        public string TotalFluorescenceSignal { get; }

        public string IsOversaturated { get; }

    }

    public class StatisticsPropertyVM : PropertyBaseVM
    {
        /// <summary>
        /// Values starts empty, and the Min to Median strings stay null until a caller fills them.
        /// </summary>
        public List<object> Values { get; } = new List<object>();

        public StatisticsPropertyVM(NameAndUnit aNameAndUnit) : base(aNameAndUnit) { }

        public string Min { get; set; }
        public string Avg { get; set; }
        public string Max { get; set; }
        public string StdDev { get; set; }
        public string Median { get; set; }
    }

}
