using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;

namespace ElvoTra.ParticleScout.Report.XmlIntelliSenseHelper
{
    /// <summary>
    /// Walks a compiled schema from its global elements down and lists, for every element path, the child
    /// elements and attributes the schema allows there.
    /// </summary>
    static class XsdParser
    {
        /// <summary>
        /// The set must be compiled, because ElementSchemaType and AttributeUses are filled only by
        /// compilation.
        /// </summary>
        public static List<XsdElementInformation> AnalyseSchema(XmlSchemaSet aSchemas)
        {
            var result = new List<XsdElementInformation>();
            foreach (XmlSchemaElement element in aSchemas.GlobalElements.Values)
            {
                analyseElement(element, "/", true, result);
            }
            return result;
        }

        private static void analyseElement(XmlSchemaElement aElement, string aParentKey, bool aIsRoot, List<XsdElementInformation> aResult)
        {
            // Keys use local names only, without namespace: parent "//ElvoTra" plus Data gives
            // "//ElvoTra/Data". A root key has two slashes, so the cap of 20 stops the walk below
            // 19 levels.
            string key = aParentKey + "/" + aElement.QualifiedName.Name;
            // Recursive types would loop for ever; a path is analysed once.
            if (aResult.Any(x => x.XPathLikeKey == key) || key.Count(c => c == '/') > 20)
                return;

            // The entry is added before its children are walked, so the result lists each parent
            // ahead of its descendants.
            var info = new XsdElementInformation(aElement.QualifiedName.Name, typeName(aElement.ElementSchemaType), key, aIsRoot);
            aResult.Add(info);
            // A simple type has no attributes or children, so its entry keeps empty lists.
            if (!(aElement.ElementSchemaType is XmlSchemaComplexType complexType))
                return;

            foreach (XmlSchemaAttribute attribute in complexType.AttributeUses.Values)
            {
                info.Attributes.Add(new XsdElementInformation.XsdItem(attribute.QualifiedName.Name, typeName(attribute.AttributeSchemaType)));
            }

            var children = new List<XmlSchemaElement>();
            collectElements(complexType.ContentTypeParticle, children);
            foreach (var child in children)
            {
                info.Elements.Add(new XsdElementInformation.XsdItem(child.QualifiedName.Name, typeName(child.ElementSchemaType)));
                analyseElement(child, key, false, aResult);
            }
        }

        /// <summary>
        /// This flattens sequences, choices and all-groups, and skips wildcards. A name seen twice
        /// is kept once, and its first occurrence wins.
        /// </summary>
        private static void collectElements(XmlSchemaParticle aParticle, List<XmlSchemaElement> aElements)
        {
            if (aParticle is XmlSchemaElement element)
            {
                if (aElements.All(x => x.QualifiedName != element.QualifiedName))
                    aElements.Add(element);
            }
            else if (aParticle is XmlSchemaGroupBase group)
            {
                foreach (XmlSchemaParticle item in group.Items)
                {
                    collectElements(item, aElements);
                }
            }
        }

        /// <summary>
        /// A named type gives its own name, and an anonymous type gives the name of its base type.
        /// A null type, or a base without a name, gives an empty string.
        /// </summary>
        private static string typeName(XmlSchemaType aType)
        {
            if (aType == null)
                return "";
            if (!aType.QualifiedName.IsEmpty)
                return aType.QualifiedName.Name;
            return aType.BaseXmlSchemaType?.QualifiedName.Name ?? "";
        }
    }
}
