/*
 * Normalization modes for report XML; each member is written under its own name.
 */
using System.Xml.Serialization;

namespace ElvoTra.ParticleScout.Report.XmlClasses
{
    public enum XmlNormMode
    {
        [XmlEnum]
        None = 0,
        [XmlEnum]
        Relative100 = 1,
        [XmlEnum]
        Relative1 = 2
    }
}
