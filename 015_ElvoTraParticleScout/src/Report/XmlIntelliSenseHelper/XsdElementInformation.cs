using System.Collections.Generic;

namespace ElvoTra.ParticleScout.Report.XmlIntelliSenseHelper
{
    /// <summary>
    /// One element of the schema at one place in the document: its path key like "//ElvoTra/Data", and the
    /// child elements and attributes allowed there.
    /// </summary>
    class XsdElementInformation
    {
        public class XsdItem
        {
            public XsdItem(string aName, string aDataType)
            {
                Name = aName;
                DataType = aDataType;
            }

            public string Name { get; }
            public string DataType { get; }
        }

        public XsdElementInformation(string aName, string aDataType, string aXPathLikeKey, bool aIsRoot)
        {
            Name = aName;
            DataType = aDataType;
            XPathLikeKey = aXPathLikeKey;
            IsRoot = aIsRoot;
        }

        public string Name { get; }
        public string DataType { get; }
        public string XPathLikeKey { get; }
        public bool IsRoot { get; }
        public List<XsdItem> Elements { get; } = new List<XsdItem>();
        public List<XsdItem> Attributes { get; } = new List<XsdItem>();
    }
}
