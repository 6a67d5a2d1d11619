/*
 * Top-or-bottom choice for report XML, written under its member name.
 */
using System.Xml.Serialization;

namespace ElvoTra.ParticleScout.Report.XmlClasses
{
    public enum XmlTopOrBottom
    {
        [XmlEnum]
        Top,
        [XmlEnum]
        Bottom
    }
}
