/*
 * Pie label choices for report XML (none, name, value, or both), each written under its member
 * name.
 */
using System.Xml.Serialization;

namespace ElvoTra.ParticleScout.Report.XmlClasses
{
    public enum XmlPieLabelStyle
    {
        [XmlEnum]
        None = 0,
        [XmlEnum]
        Name = 1,
        [XmlEnum]
        Value = 2,
        [XmlEnum]
        NameAndValue = 3
    }
}
