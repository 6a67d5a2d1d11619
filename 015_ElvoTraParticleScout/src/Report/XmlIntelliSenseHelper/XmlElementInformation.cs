using System.Collections.Generic;

namespace ElvoTra.ParticleScout.Report.XmlIntelliSenseHelper
{
    /// <summary>
    /// A path of open XML elements, outermost first, as found in the editor text before the caret.
    /// </summary>
    class XmlElementInformation
    {
        public class PathElement
        {
            public PathElement(string aName)
            {
                Name = aName;
            }

            public string Name { get; }
        }

        public List<PathElement> Elements { get; } = new List<PathElement>();

        public bool IsEmpty => Elements.Count == 0;
    }
}
