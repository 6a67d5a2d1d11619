/*
 * Writes a configuration object as an XML document. Each public save method wraps its file name or
 * stream and funnels into saveConfigToXMLFileOrStream. That method turns the object into a
 * SaveClassDescription tree, creates the target folder for files, and passes the tree to
 * ConvertTreeToXmlDocument before writing. The conversion walks the tree recursively with one
 * SaverInfo per document, which numbers each fully written object from 1 and remembers it. A
 * description met again is written as a ClassLink to its ObjectID, so shared or cyclic references
 * stop there. Values go into attributes named by PersistenceXMLSchema.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace ElvoTra.Base.Persistence
{
    public static class PersistenceXMLSaver
    {
        /// <summary>
        /// Any failure, including a null config, is caught and shown in an error dialog with the
        /// file name instead of being thrown, so callers cannot tell from the call whether the save
        /// succeeded.
        /// </summary>
        public static void SaveConfigToXMLFileShowException(string aFileName, object aConfig)
        {
            try
            {
                saveConfigToXMLFileOrStream(new FileNameValue(aFileName), aConfig, TypeFactory.Instance);
            }
            catch (Exception exception)
            {
                DialogHelper.ShowError($"Error saving configuration: {exception.Message}\n\"{aFileName}\"", "ElvoTra Error", exception.ToString());
            }
        }

        /// <summary>
        /// Uses the shared TypeFactory.Instance; the overload below takes a caller-supplied factory
        /// instead.
        /// </summary>
        public static void SaveConfigToXMLFile(string aFileName, object aConfig)
        {
            saveConfigToXMLFileOrStream(new FileNameValue(aFileName), aConfig, TypeFactory.Instance);
        }

        public static void SaveConfigToXMLFile(string aFileName, object aConfig, TypeFactory aTypeFactory)
        {
            saveConfigToXMLFileOrStream(new FileNameValue(aFileName), aConfig, aTypeFactory);
        }

        /// <summary>
        /// No folder is created for a stream target, and the write is a direct Save without the
        /// wrapper used for files.
        /// </summary>
        public static void SaveConfigToXMLStream(Stream aStream, object aConfig)
        {
            saveConfigToXMLFileOrStream(new StreamValue(aStream), aConfig, TypeFactory.Instance);
        }

        private static void saveConfigToXMLFileOrStream(FileNameOrStream aFileNameOrStream, object aConfig, TypeFactory aTypeFactory)
        {
            // Both arguments are checked before anything is logged or converted, so a null
            // argument leaves no log entry and creates no folder.
            if (aConfig == null)
            {
                throw new ArgumentNullException(nameof(aConfig));
            }
            if (aTypeFactory == null)
            {
                throw new ArgumentNullException(nameof(aTypeFactory));
            }
            var fileNameValue = aFileNameOrStream as FileNameValue;
            if (fileNameValue != null)
            {
                Logger.Log($@"Save Configuration to file: {fileNameValue.FileName}", LogLevel.Info);
            }
            var persistenceTree = PersistenceObjectToTree.ObjectToTree(aConfig, aTypeFactory, null);
            if (fileNameValue != null)
            {
                // The folder is created only after the tree conversion succeeded, so a conversion
                // failure leaves no new directory behind.
                Directory.CreateDirectory(FileHelper.GetDirectoryNameOrThrow(fileNameValue.FileName));
            }
            saveTreeToXMLFileOrStream(aFileNameOrStream, persistenceTree);
        }

        private static void saveTreeToXMLFileOrStream(FileNameOrStream aFileNameOrStream, SaveClassDescription aPersistenceTree)
        {
            try
            {
                var doc = ConvertTreeToXmlDocument(aPersistenceTree);
                if (aFileNameOrStream is FileNameValue aFileNameValue)
                {
                    // Only file writes are wrapped in FileHelperSafeLoadSave.RetryOnIOException;
                    // the stream branch calls Save directly.
                    FileHelperSafeLoadSave.RetryOnIOException(aFileNameValue.FileName,  () => doc.Save(aFileNameValue.FileName));
                }
                else if (aFileNameOrStream is StreamValue aStreamValue)
                {
                    doc.Save(aStreamValue.Stream);
                }
                else
                {
                    // Reached only for a FileNameOrStream that is neither of the two handled
                    // wrappers.
                    throw new Exception("FileNameOrStream unknown type");
                }
            }
            catch (Exception ex)
            {
                // Logs at Info level and rethrows with a bare throw, so the original exception and
                // its stack trace reach the caller, or the dialog in
                // SaveConfigToXMLFileShowException.
                Logger.Log($@"Error saving configuration {aFileNameOrStream.StringForError}: {ex.Message}", LogLevel.Info);
                throw;
            }
        }

        /// <summary>
        /// Builds the root element with the schema and program version attributes and puts the
        /// converted tree under it as its only child. The UTF-8 declaration is then inserted before
        /// the root, so it is the document's first node. A null tree still produces a document,
        /// with a ClassNull element as the child.
        /// </summary>
        public static XmlDocument ConvertTreeToXmlDocument(SaveClassDescription aPersistenceTree)
        {
            var xmlDocument = new XmlDocument();
            var saverInfo = new SaverInfo(xmlDocument);
            var rootNode = createRootNode(saverInfo);
            var firstChildNode = recursiveSave(saverInfo, aPersistenceTree);
            rootNode.AppendChild(firstChildNode);
            xmlDocument.AppendChild(rootNode);
            XmlDeclaration xmldecl = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
            XmlElement root = xmlDocument.DocumentElement;
            xmlDocument.InsertBefore(xmldecl, root);
            return xmlDocument;
        }

        /// <summary>
        /// Per-document state, created anew for each ConvertTreeToXmlDocument call, so ObjectIDs
        /// restart at 1 in each file.
        /// </summary>
        private class SaverInfo
        {
            /// <summary>
            /// Maps each description already written in full to its ObjectID; lookups use
            /// SaveClassDescription's Equals and GetHashCode.
            /// </summary>
            public Dictionary<SaveClassDescription, int> SavedObjectDescriptionList { get; } = new Dictionary<SaveClassDescription, int>();
            /// <summary>
            /// Next ObjectID to hand out; the first Class element written gets 1.
            /// </summary>
            public int ObjectIndex { get; private set; } = 1;

            public SaverInfo(XmlDocument aXMLDocument)
            {
                XmlDocument = aXMLDocument;
            }

            public XmlDocument XmlDocument { get; }

            public void IncrementObjectIndex()
            {
                ++ObjectIndex;
            }
        }

        /// <summary>
        /// The root gets only attributes here; its single child is appended by
        /// ConvertTreeToXmlDocument.
        /// </summary>
        private static XmlNode createRootNode(SaverInfo saverInfo)
        {
            var rootNode = saverInfo.XmlDocument.CreateElement(PersistenceXMLSchema.RootNodeName);
            addProperty(saverInfo.XmlDocument, rootNode, PersistenceXMLSchema.SchemaVersionString, PersistenceXMLSchema.SchemaVersion);
            addProperty(saverInfo.XmlDocument, rootNode, PersistenceXMLSchema.ElvoTraVersionString, VersionHelper.GetRunningVersionString(VersionHelper.VersionStringKind.Major_Minor_Build_Revision));
            return rootNode;
        }

        /// <summary>
        /// Handles three cases. Null becomes ClassNull, and a description already in the dictionary
        /// becomes a ClassLink. Anything else is written in full, which registers it.
        /// </summary>
        private static XmlNode recursiveSave(SaverInfo saverInfo, SaveClassDescription objectDescription)
        {
            if (objectDescription == null)
            {
                return createNullElement(saverInfo.XmlDocument);
            }
            if (saverInfo.SavedObjectDescriptionList.TryGetValue(objectDescription, out var savedLinkIndex))
            {
                return createObjectLinkNode(saverInfo, savedLinkIndex);
            }
            return createFullDescriptionNode(saverInfo, objectDescription);
        }

        private static XmlElement createNullElement(XmlDocument xmlDocument)
        {
            return xmlDocument.CreateElement(PersistenceXMLSchema.ElvoTraSaveClassDescriptionNullString);
        }

        /// <summary>
        /// The link carries only the ObjectID of the earlier Class element, e.g. ObjectID="1" when
        /// the root object is referenced again deeper in the tree.
        /// </summary>
        private static XmlNode createObjectLinkNode(SaverInfo saverInfo, int savedLinkIndex)
        {
            var saveClassDescriptionNode = saverInfo.XmlDocument.CreateElement(PersistenceXMLSchema.ElvoTraSaveClassDescriptionLinkString);
            var linkObjectIDXmlAttribute = saverInfo.XmlDocument.CreateAttribute(PersistenceXMLSchema.ObjectIDString);
            linkObjectIDXmlAttribute.InnerText = savedLinkIndex.ToString();
            saveClassDescriptionNode.Attributes.Append(linkObjectIDXmlAttribute);
            return saveClassDescriptionNode;
        }

        /// <summary>
        /// Example: root A has a property pointing to B, and B points back to A. A gets ObjectID 1
        /// and is registered, and the counter moves to 2. B is then written as ObjectID 2, and B's
        /// property to A finds A in the dictionary and becomes a ClassLink with ObjectID 1, which
        /// ends the recursion.
        /// </summary>
        private static XmlNode createFullDescriptionNode(SaverInfo saverInfo, SaveClassDescription objectDescription)
        {
            var objectDescriptionNode = saverInfo.XmlDocument.CreateElement(PersistenceXMLSchema.ElvoTraSaveClassDescriptionString);
            saveDefaultProperties(saverInfo, objectDescription, objectDescriptionNode);
            saveBaseClasses(saverInfo, objectDescription, objectDescriptionNode);
            // Registration must happen here, before the properties are walked; otherwise a
            // property referring back to this object would recurse again instead of producing a
            // link. The ObjectID attribute written above and this dictionary value are both read
            // from ObjectIndex before the increment, so they match.
            saverInfo.SavedObjectDescriptionList.Add(objectDescription, saverInfo.ObjectIndex);
            saverInfo.IncrementObjectIndex();
            var propertiesNode = saverInfo.XmlDocument.CreateElement(PersistenceXMLSchema.PropertiesString);
            objectDescriptionNode.AppendChild(propertiesNode);
            foreach (var property in objectDescription.Properties)
            {
                // createPropertyNode has already appended the new node to propertiesNode. The
                // AppendChild below only moves that same node to the end, so each property appears
                // once, in the order of Properties.
                var mainPropertyNode = saveSingleProperty(saverInfo, propertiesNode, property);
                // DisplayName is added after the type-specific attributes, so it is the last
                // attribute on each property element.
                addProperty(saverInfo.XmlDocument, mainPropertyNode, PersistenceXMLSchema.DisplayNameString, property.DisplayNameForXML);
                propertiesNode.AppendChild(mainPropertyNode);
            }
            return objectDescriptionNode;
        }

        private static void saveDefaultProperties(SaverInfo saverInfo, SaveClassDescription objectDescription, XmlNode objectDescriptionNode)
        {
            addProperty(saverInfo.XmlDocument, objectDescriptionNode, PersistenceXMLSchema.TypeGuidString, objectDescription.SaveClassTypeGuid.ToString());
            addProperty(saverInfo.XmlDocument, objectDescriptionNode, PersistenceXMLSchema.VersionString, objectDescription.Version.ToString());
            addProperty(saverInfo.XmlDocument, objectDescriptionNode, PersistenceXMLSchema.DisplayNameString, objectDescription.DisplayNameForXML);
            addProperty(saverInfo.XmlDocument, objectDescriptionNode, PersistenceXMLSchema.ObjectIDString, saverInfo.ObjectIndex.ToString());
        }

        private static void saveBaseClasses(SaverInfo saverInfo, SaveClassDescription objectDescription, XmlNode objectDescriptionNode)
        {
            // A BaseTypes element is written only when base classes exist, with one TypeAndVersion
            // child per entry in list order.
            if (objectDescription.BaseClassesGuidAndVersionList.Any())
            {
                var baseTypesNode = saverInfo.XmlDocument.CreateElement(PersistenceXMLSchema.BaseTypesString);
                objectDescriptionNode.AppendChild(baseTypesNode);
                foreach (var baseClassGuidAndVersion in objectDescription.BaseClassesGuidAndVersionList)
                {
                    var guidAndVersionNode = saverInfo.XmlDocument.CreateElement(PersistenceXMLSchema.TypeAndVersionString);
                    addProperty(saverInfo.XmlDocument, guidAndVersionNode, PersistenceXMLSchema.TypeGuidString, baseClassGuidAndVersion.Guid.ToString());
                    addProperty(saverInfo.XmlDocument, guidAndVersionNode, PersistenceXMLSchema.VersionString, baseClassGuidAndVersion.Version.ToString());
                    baseTypesNode.AppendChild(guidAndVersionNode);
                }
            }
        }

        /// <summary>
        /// Dispatches on the runtime type of the description. The first matching pattern wins, and
        /// any other subtype throws PersistenceSaveException. The node argument is the Properties
        /// element that the new node is attached to.
        /// </summary>
        private static XmlNode saveSingleProperty(SaverInfo saverInfo, XmlNode mainPropertyNode, PropertyDescriptionBase property)
        {
            if (property is PropertyDescriptionElvoTraSaveClass aElvoTraSaveClassProperty)
            {
                return saveElvoTraSaveClass(saverInfo, mainPropertyNode, aElvoTraSaveClassProperty);
            }
            if (property is PropertyDescriptionElvoTraSaveClassList aListProperty)
            {
                return saveElvoTraSaveClassList(saverInfo, mainPropertyNode, aListProperty);
            }
            if (property is PropertyDescriptionSimpleTypeBase simpleProperty)
            {
                return saveSimpleTypeOrEnum(saverInfo, mainPropertyNode, simpleProperty);
            }
            throw new PersistenceSaveException("Unknown property Type: " + property.GetType());
        }

        private static XmlNode saveElvoTraSaveClass(SaverInfo saverInfo, XmlNode aParentNode, PropertyDescriptionElvoTraSaveClass aElvoTraSaveClassProperty)
        {
            var propertyNode = createPropertyNode(saverInfo.XmlDocument, aParentNode, PersistenceXMLSchema.PropertyDescriptionElvoTraSaveClassString, aElvoTraSaveClassProperty);
            // A null class reference also goes through recursiveSave and becomes a ClassNull child
            // of the PropClass element.
            var classNode = recursiveSave(saverInfo, aElvoTraSaveClassProperty.SaveClassDescriptionOrNull);
            propertyNode.AppendChild(classNode);
            return propertyNode;
        }

        private static XmlNode saveElvoTraSaveClassList(SaverInfo saverInfo, XmlNode aParentNode, PropertyDescriptionElvoTraSaveClassList aListProperty)
        {
            var propertyNode = createPropertyNode(saverInfo.XmlDocument, aParentNode, PersistenceXMLSchema.PropertyDescriptionElvoTraSaveClassListString, aListProperty);
            // A null list gets an empty NullValue attribute, while an empty list produces a
            // PropClassList with no children, so the two stay distinguishable. Each entry goes
            // through recursiveSave, so null entries and repeats become ClassNull and ClassLink.
            if (aListProperty.SaveClassDescriptionListOrNull != null)
            {
                foreach (var saveClassDescription in aListProperty.SaveClassDescriptionListOrNull)
                {
                    var classNode = recursiveSave(saverInfo, saveClassDescription);
                    propertyNode.AppendChild(classNode);
                }
            }
            else
            {
                addProperty(saverInfo.XmlDocument, propertyNode, PersistenceXMLSchema.NullValueString);
            }
            return propertyNode;
        }

        private static XmlNode saveSimpleTypeOrEnum(SaverInfo saverInfo, XmlNode mainPropertyNode, PropertyDescriptionSimpleTypeBase simpleProperty)
        {
            // The checks run in this order: list of simple types, single enum, enum list, then
            // plain simple type. The two enum cases match the wrapper types exactly.
            if (PersistenceHelper.IsListOfSimpleTypeSaveable(simpleProperty.SimpleType))
            {
                return saveListOfSimpleTypes(saverInfo, mainPropertyNode, simpleProperty);
            }
            if (simpleProperty.SimpleType == typeof(EnumWithElvoTraSaveInformation))
            {
                return saveElvoTraEnum(saverInfo, mainPropertyNode, simpleProperty);
            }
            if (simpleProperty.SimpleType == typeof(EnumListWithElvoTraSaveInformation))
            {
                return saveElvoTraEnumList(saverInfo, mainPropertyNode, simpleProperty);
            }
            if (PersistenceHelper.IsSimpleTypeSaveable(simpleProperty.SimpleType))
            {
                return saveSimpleType(saverInfo, mainPropertyNode, simpleProperty);
            }
            throw new PersistenceSaveException("Simple Type must be Value Type or List of Value Type (Type: " + simpleProperty.SimpleType);
        }

        private static XmlNode saveListOfSimpleTypes(SaverInfo saverInfo, XmlNode mainPropertyNode, PropertyDescriptionSimpleTypeBase simpleProperty)
        {
            var simpleListPropertyNode = createPropertyNode(saverInfo.XmlDocument, mainPropertyNode, PersistenceXMLSchema.PropertyDescriptionSimpleTypeListString, simpleProperty);
            // The Type attribute holds the declared type's full name. Each list entry becomes an
            // Item child with a Value attribute produced by PersistenceXMLConverter.
            addProperty(saverInfo.XmlDocument, simpleListPropertyNode, PersistenceXMLSchema.TypeString, simpleProperty.SimpleType.FullName);
            if (simpleProperty.Value == null)
            {
                addProperty(saverInfo.XmlDocument, simpleListPropertyNode, PersistenceXMLSchema.NullValueString);
            }
            else
            {
                // The value is cast to the non-generic IList. As in the property loop, the second
                // AppendChild only moves the Item that is already appended.
                foreach (object item in (System.Collections.IList)simpleProperty.Value)
                {
                    var xmlitem = saverInfo.XmlDocument.CreateElement(PersistenceXMLSchema.ListItemString);
                    simpleListPropertyNode.AppendChild(xmlitem);
                    addProperty(saverInfo.XmlDocument, xmlitem, PersistenceXMLSchema.ValueString, PersistenceXMLConverter.ObjectValueToXMLText(item));
                    simpleListPropertyNode.AppendChild(xmlitem);
                }
            }
            return simpleListPropertyNode;
        }

        private static XmlNode saveElvoTraEnum(SaverInfo saverInfo, XmlNode mainPropertyNode, PropertyDescriptionSimpleTypeBase simpleProperty)
        {
            var node = createPropertyNode(saverInfo.XmlDocument, mainPropertyNode, PersistenceXMLSchema.PropertyDescriptionSimpleTypeEnumString, simpleProperty);
            // Unlike plain simple values, a null enum value has no NullValue form and throws.
            if (simpleProperty.Value == null)
            {
                throw new Exception("simpleProperty.Value == null");
            }
            var enumvalue = (EnumWithElvoTraSaveInformation)simpleProperty.Value;
            // An enum is stored by GUIDs for its type and its value, with display name and version
            // written alongside.
            addProperty(saverInfo.XmlDocument, node, PersistenceXMLSchema.TypeString, enumvalue.EnumGuid.ToString());
            addProperty(saverInfo.XmlDocument, node, PersistenceXMLSchema.ValueString, enumvalue.EnumValueGuid.ToString());
            addProperty(saverInfo.XmlDocument, node, PersistenceXMLSchema.EnumDisplayNameString, enumvalue.DisplayName);
            addProperty(saverInfo.XmlDocument, node, PersistenceXMLSchema.EnumVersionString, enumvalue.Version.ToString());
            return node;
        }

        private static XmlNode saveElvoTraEnumList(SaverInfo saverInfo, XmlNode mainPropertyNode, PropertyDescriptionSimpleTypeBase simpleProperty)
        {
            var node = createPropertyNode(saverInfo.XmlDocument, mainPropertyNode, PersistenceXMLSchema.PropertyDescriptionSimpleTypeEnumListString, simpleProperty);
            if (simpleProperty.Value == null)
            {
                throw new Exception("simpleProperty.Value == null");
            }
            var enumlistvalue = (EnumListWithElvoTraSaveInformation)simpleProperty.Value;
            addProperty(saverInfo.XmlDocument, node, PersistenceXMLSchema.TypeString, enumlistvalue.EnumGuid.ToString());
            addProperty(saverInfo.XmlDocument, node, PersistenceXMLSchema.EnumDisplayNameString, enumlistvalue.DisplayName);
            addProperty(saverInfo.XmlDocument, node, PersistenceXMLSchema.EnumVersionString, enumlistvalue.Version.ToString());
            // Only the GUID list may be null here, marked by an empty NullValue attribute;
            // otherwise each GUID becomes an Item with a Value attribute.
            if (enumlistvalue.EnumValueGuidListOrNull == null)
            {
                addProperty(saverInfo.XmlDocument, node, PersistenceXMLSchema.NullValueString);
            }
            else
            {
                foreach (Guid item in enumlistvalue.EnumValueGuidListOrNull)
                {
                    var xmlitem = saverInfo.XmlDocument.CreateElement(PersistenceXMLSchema.ListItemString);
                    node.AppendChild(xmlitem);
                    addProperty(saverInfo.XmlDocument, xmlitem, PersistenceXMLSchema.ValueString, PersistenceXMLConverter.ObjectValueToXMLText(item));
                    node.AppendChild(xmlitem);
                }
            }
            return node;
        }

        private static XmlNode saveSimpleType(SaverInfo saverInfo, XmlNode mainPropertyNode, PropertyDescriptionSimpleTypeBase simpleProperty)
        {
            var node = createPropertyNode(saverInfo.XmlDocument, mainPropertyNode, PersistenceXMLSchema.PropertyDescriptionSimpleTypeString, simpleProperty);
            addProperty(saverInfo.XmlDocument, node, PersistenceXMLSchema.TypeString, simpleProperty.SimpleType.FullName);
            // A null value keeps the Type attribute and adds an empty NullValue in place of Value.
            if (simpleProperty.Value == null)
            {
                addProperty(saverInfo.XmlDocument, node, PersistenceXMLSchema.NullValueString);
            }
            else
            {
                addProperty(saverInfo.XmlDocument, node, PersistenceXMLSchema.ValueString, PersistenceXMLConverter.ObjectValueToXMLText(simpleProperty.Value));
            }
            return node;
        }

        /// <summary>
        /// Appends the new element to the parent right away and gives it PropertyGuid as its first
        /// attribute, so every property element carries its GUID first.
        /// </summary>
        private static XmlNode createPropertyNode(XmlDocument xmlDocument, XmlNode parentNode, string nodeName, PropertyDescriptionBase aProperty)
        {
            var node = xmlDocument.CreateElement(nodeName);
            parentNode.AppendChild(node);
            addProperty(xmlDocument, node, PersistenceXMLSchema.PropertyGuidString, aProperty.PropertyGuid.ToString());
            return node;
        }

        /// <summary>
        /// Without innerText the attribute is written with an empty value, which is how NullValue
        /// markers are produced. XmlAttributeCollection.Append replaces an existing attribute of
        /// the same name.
        /// </summary>
        private static void addProperty(XmlDocument xmlDocument, XmlNode node, string propertyName, string innerText = null)
        {
            var attribute = xmlDocument.CreateAttribute(propertyName);
            if (innerText != null)
                attribute.InnerText = innerText;
            node.Attributes.Append(attribute);
        }
    }
}
