/*
 * XML enums for group position and legend type; an unnamed XmlEnum serializes each member under
 * its own name.
 */
using System.Xml.Serialization;

namespace ElvoTra.ParticleScout.Report.XmlClasses
{
    public enum XmlNamedGroupPosition
    {
        [XmlEnum] Top,
        [XmlEnum] Bottom,
        [XmlEnum] Default,
    }

    public enum XmlLegendType
    {
        [XmlEnum] None,
        [XmlEnum] Name,
        [XmlEnum] NameAndValue,
    }
}
