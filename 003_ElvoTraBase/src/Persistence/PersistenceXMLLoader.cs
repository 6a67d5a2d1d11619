/*
 * Loads a persisted configuration from an XML file or stream into a tree of SaveClassDescription
 * nodes, then hands that tree to PersistenceTreeToObject to build the typed result. The public
 * entry points differ in how they fail. One shows an error dialog and returns a new T. One returns
 * a new T only when the file or directory is missing. The rest let exceptions propagate. Parsing
 * checks the root element name and schema version first, then walks the nodes recursively,
 * recording each description under its object ID in one dictionary shared by the whole walk so
 * link nodes can point back to it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Xml;

namespace ElvoTra.Base.Persistence
{
    public class PersistenceXMLLoader
    {
        /// <summary>
        /// Catches every exception from loading, whether a missing file, malformed XML or a schema
        /// or type mismatch. It shows the message, the quoted file name and the full exception text
        /// in an error dialog, and then falls back to a default-constructed T instead of
        /// rethrowing.
        /// </summary>
        public static T LoadConfigFromXmlFileOrCreateShowException<T>(string aFileName) where T : class, new()
        {
            try
            {
                return LoadConfigFromXmlFileOrCreate<T>(aFileName);
            }
            catch (Exception e)
            {
                DialogHelper.ShowError("Error loading configuration: " + e.Message + "\n" + @"""" + aFileName + @"""" + "\n\n" + "Creating new configuration.", "ElvoTra Error", e.ToString());
            }
            // Reached only after the catch block ran, because a successful load returns from
            // inside the try.
            return new T();
        }

        public static T LoadConfigFromXmlFileOrCreate<T>(string aFileName) where T : class, new()
        {
            return LoadConfigFromXmlFileOrCreate<T>(aFileName, TypeFactory.Instance);
        }

        /// <summary>
        /// Only a FileNotFoundException or DirectoryNotFoundException reaching this point becomes a
        /// new default T with an info log entry. Malformed XML, load exceptions and any other
        /// failure propagate to the caller.
        /// </summary>
        public static T LoadConfigFromXmlFileOrCreate<T>(string aFileName, TypeFactory aTypeFactory) where T : class, new()
        {
            try
            {
                return LoadConfigFromXmlFile<T>(aFileName, aTypeFactory);
            }
            catch (Exception ex) when (ex is System.IO.FileNotFoundException || ex is System.IO.DirectoryNotFoundException)
            {
                Logger.Log("Configuration not found, creating new: " + @"""" + aFileName + @"""", LogLevel.Info);
            }

            return new T();
        }

        /// <summary>
        /// The stream is wrapped in StreamValue, so no file-name log line is written and no retry
        /// wrapper is used. The stream is not disposed here.
        /// </summary>
        public static T LoadConfigFromXmlFile<T>(System.IO.Stream aStream)
        {
            return loadConfigFromXmlFile<T>(new StreamValue(aStream), TypeFactory.Instance);
        }

        public static T LoadConfigFromXmlFile<T>(string aFileName)
        {
            return LoadConfigFromXmlFile<T>(aFileName, TypeFactory.Instance);
        }

        public static T LoadConfigFromXmlFile<T>(string aFileName, TypeFactory aTypeFactory)
        {
            // Wrapping the name in FileNameValue makes loadTreeFromXMLFile take the file-path
            // branch with retries.
            return loadConfigFromXmlFile<T>(new FileNameValue(aFileName), aTypeFactory);
        }

        /// <summary>
        /// Works in two stages: the XML is parsed into a description tree, then TreeToObject with
        /// the given factory builds the object, which must be a T. In the catch,
        /// PersistenceException instances are wrapped with the source description. Anything else is
        /// logged and rethrown unchanged, so exception types such as FileNotFoundException still
        /// reach the caller's filter.
        /// </summary>
        private static T loadConfigFromXmlFile<T>(FileNameOrStream aFileNameOrStream, TypeFactory aTypeFactory)
        {
            var fileNameValue = aFileNameOrStream as FileNameValue;
            if (fileNameValue != null)
                Logger.Log("Load Configuration from File: " + fileNameValue.FileName, LogLevel.Info);

            try
            {
                var resultObject = PersistenceTreeToObject.TreeToObject(loadTreeFromXMLFile(aFileNameOrStream), aTypeFactory);
                // The is-check accepts T itself or any type derived from or implementing T.
                if (resultObject is T)
                {
                    return (T)resultObject;
                }
                else
                {
                    throw new PersistenceLoadException("Unexpected type: " + typeof(T).ToString() + " (Loaded Type: " + resultObject.GetType().ToString() + ")");
                }
            }
            catch (Exception e)
            {
                // StringForError comes from the file-or-stream wrapper, so the message identifies
                // which source failed.
                var error = "Error loading Configuration " + aFileNameOrStream.StringForError;

                if (e is PersistenceException)
                {
                    throw new PersistenceLoadException(error, e);
                }
                else
                {
                    Logger.Log(error + "\n" + e.ToString(), LogLevel.Info);
                    // A bare throw keeps the original exception type and stack trace.
                    throw;
                }
            }
        }

        private static SaveClassDescription loadTreeFromXMLFile(FileNameOrStream aFileNameOrStream)
        {
            XmlDocument aXMLDoc = new XmlDocument();
            // With no resolver, XmlDocument does not fetch external resources such as referenced
            // DTDs or entities while loading.
            aXMLDoc.XmlResolver = null;
            var fileNameValue = aFileNameOrStream as FileNameValue;
            if (fileNameValue != null)
            {
                // The lambda captures aXMLDoc, so whichever attempt succeeds fills this same
                // document instance.
                FileHelperSafeLoadSave.RetryOnIOException(fileNameValue.FileName, () => aXMLDoc.Load(fileNameValue.FileName));
            }
            else
            {
                var streamValue = aFileNameOrStream as StreamValue;
                if (streamValue != null)
                    aXMLDoc.Load(streamValue.Stream);
                else
                    throw new Exception("FileNameOrStream unknown type");
            }
            // The tree conversion is public, so a caller holding an already parsed XmlDocument can
            // skip the file and stream handling.
            return ConvertXmlDocumentToTree(aXMLDoc);
        }

        public static SaveClassDescription ConvertXmlDocumentToTree(XmlDocument xmlDocument)
        {
            // The document's last child is taken as the root element, so a leading XML declaration
            // or comment is skipped.
            var xmlNode = xmlDocument.LastChild;
            if (xmlNode == null)
            {
                throw new Exception("XmlDocument \"" + xmlDocument.Name + "\" LastChild = null");
            }

            return loadTreeFromNode(xmlNode);
        }

        private static SaveClassDescription loadTreeFromNode(XmlNode aXmlNode)
        {
            // The root name is checked before the version attribute is read, so a foreign document
            // reports an unknown schema rather than failing on a missing attribute.
            throwIfUnknownXMLSchema(aXmlNode.Name);
            throwIfWrongSchemaVersion(aXmlNode);
            // Only the first child of the root is loaded as the top-level description; any further
            // siblings are not read.
            var firstChildNode = aXmlNode.FirstChild;
            if (firstChildNode == null)
            {
                throw new Exception("XmlNode \"" + aXmlNode.Name + "\" FirstChild = null");
            }

            // Maps object IDs to descriptions and is shared by the whole recursive walk of one
            // document.
            var loadedObjects = new Dictionary<int, SaveClassDescription>();
            var result = recursiveLoadOrNull(firstChildNode, loadedObjects);
            // A root whose first child is a Null node comes back as null and is rejected here as
            // an empty file.
            if (result == null)
            {
                throw new PersistenceLoadException("Empty XML file, recursiveLoad returned null");
            }
            else
            {
                return result;
            }
        }

        private static void throwIfUnknownXMLSchema(string aXmlNodeName)
        {
            if (aXmlNodeName != PersistenceXMLSchema.RootNodeName)
                throw new PersistenceLoadException("Unknown XML Schema: " + aXmlNodeName);
        }

        private static string getNodeAttribute(XmlNode aNode, string aName)
        {
            // Every caller treats the attribute as required: when it is absent the indexer yields
            // null and the InnerText access throws. Optional attributes are read elsewhere with a
            // null check instead.
            return aNode.Attributes[aName].InnerText;
        }

        private static void throwIfWrongSchemaVersion(XmlNode xmlNode)
        {
            string loadedSchemaVersion = getNodeAttribute(xmlNode, PersistenceXMLSchema.SchemaVersionString);
            // Exact string comparison, so any other version, older or newer, is rejected with no
            // migration attempt.
            if (loadedSchemaVersion != PersistenceXMLSchema.SchemaVersion)
            {
                throw new PersistenceLoadException("Unexpected schema Version: " + loadedSchemaVersion + " (Expected: " + PersistenceXMLSchema.SchemaVersion + ")");
            }
        }

        /// <summary>
        /// Dispatches on element name. A Null node gives a null reference, a Link node returns an
        /// already loaded description, and a description node builds a new one. Any other name
        /// throws.
        /// </summary>
        private static SaveClassDescription recursiveLoadOrNull(XmlNode aXmlNode, Dictionary<int, SaveClassDescription> aLoadedObjects)
        {
            if (aXmlNode.Name == PersistenceXMLSchema.ElvoTraSaveClassDescriptionNullString)
                return null;

            if (aXmlNode.Name == PersistenceXMLSchema.ElvoTraSaveClassDescriptionLinkString)
                return loadElvoTraSaveClassLinkFromNode(aXmlNode, aLoadedObjects);

            if (aXmlNode.Name == PersistenceXMLSchema.ElvoTraSaveClassDescriptionString)
                return loadElvoTraSaveClassFromNode(aXmlNode, aLoadedObjects);

            throw new PersistenceLoadException("ElvoTraSaveClassDescription expected, but Node is: " + aXmlNode.Name);
        }

        private static SaveClassDescription loadElvoTraSaveClassLinkFromNode(XmlNode aXmlNode, Dictionary<int, SaveClassDescription> aLoadedObjects)
        {
            // A non-numeric ID makes int.Parse throw a FormatException, which
            // loadConfigFromXmlFile logs and rethrows rather than wrapping.
            int loadedRefID = int.Parse(getNodeAttribute(aXmlNode, PersistenceXMLSchema.ObjectIDString));
            SaveClassDescription result;
            // TryGetValue leaves result null when the ID is unknown, which the check below turns
            // into a load exception.
            aLoadedObjects.TryGetValue(loadedRefID, out result);
            if (result == null)
            {
                throw new PersistenceLoadException("Linked ElvoTraSaveClassDescription not found: Link Index: " + loadedRefID.ToString());
            }
            return result;
        }

        /// <summary>
        /// This description is registered only after its properties are loaded, so a link resolves
        /// only to a description whose node finished earlier in document order. For example, if A
        /// (ID 1) holds a property containing B (ID 2), a link to 2 placed after B's node resolves,
        /// but a link to 1 inside B is not found.
        /// </summary>
        private static SaveClassDescription loadElvoTraSaveClassFromNode(XmlNode aXmlNode, Dictionary<int, SaveClassDescription> aLoadedObjects)
        {
            var thisDescriptionID = int.Parse(getNodeAttribute(aXmlNode, PersistenceXMLSchema.ObjectIDString));
            var typeID = new Guid(getNodeAttribute(aXmlNode, PersistenceXMLSchema.TypeGuidString));

            XmlNode propertiesNodeOrNull, baseTypesNodeOrNull;
            getPropertiesAndBaseTypesNodeOrNull(aXmlNode, out propertiesNodeOrNull, out baseTypesNodeOrNull);

            var loadedBaseTypeIDs = loadBaseTypes(baseTypesNodeOrNull);
            var loadedVersion = uint.Parse(getNodeAttribute(aXmlNode, PersistenceXMLSchema.VersionString));
            var loadedDisplayName = getNodeAttribute(aXmlNode, PersistenceXMLSchema.DisplayNameString);
            var loadedProperties = loadProperties(aLoadedObjects, propertiesNodeOrNull);

            var result = new SaveClassDescription(typeID, loadedVersion, loadedBaseTypeIDs, loadedProperties, loadedDisplayName);
            // Dictionary.Add throws an ArgumentException if two description nodes carry the same
            // ID.
            aLoadedObjects.Add(thisDescriptionID, result);
            return result;
        }

        /// <summary>
        /// Every child must be a Properties or BaseTypes element, and any other child node throws.
        /// If a name appears twice, the later node wins.
        /// </summary>
        private static void getPropertiesAndBaseTypesNodeOrNull(XmlNode aXmlNode, out XmlNode propertiesNode, out XmlNode baseTypesNode)
        {
            propertiesNode = null;
            baseTypesNode = null;
            foreach (XmlNode childNode in aXmlNode.ChildNodes)
            {
                if (childNode.Name == PersistenceXMLSchema.PropertiesString)
                {
                    propertiesNode = childNode;
                }
                else if (childNode.Name == PersistenceXMLSchema.BaseTypesString)
                {
                    baseTypesNode = childNode;
                }
                else
                {
                    throw new PersistenceLoadException("Unexpected childNode: " + childNode.Name);
                }
            }
        }

        private static IEnumerable<GuidAndVersion> loadBaseTypes(XmlNode baseTypesNodeOrNull)
        {
            var loadedBaseTypeIDs = new List<GuidAndVersion>();
            // A missing BaseTypes element gives an empty list, not null.
            if (baseTypesNodeOrNull == null)
                return loadedBaseTypeIDs;

            foreach (XmlNode currentBaseTypeIDNode in baseTypesNodeOrNull.ChildNodes)
            {
                // Each base-type entry needs both a type GUID and a version attribute.
                var baseTypeID = new Guid(getNodeAttribute(currentBaseTypeIDNode, PersistenceXMLSchema.TypeGuidString));
                var baseTypeVersion = uint.Parse(getNodeAttribute(currentBaseTypeIDNode, PersistenceXMLSchema.VersionString));
                loadedBaseTypeIDs.Add(new GuidAndVersion(baseTypeID, baseTypeVersion));
            }
            return loadedBaseTypeIDs;
        }

        private static IEnumerable<PropertyDescriptionBase> loadProperties(Dictionary<int, SaveClassDescription> aLoadedObjects, XmlNode propertiesNodeOrNull)
        {
            var loadedProperties = new List<PropertyDescriptionBase>();
            if (propertiesNodeOrNull == null)
                return loadedProperties;

            // Properties are kept in the order their child elements appear.
            foreach (XmlNode propertyNode in propertiesNodeOrNull.ChildNodes)
            {
                PropertyDescriptionBase loadedProperty = loadProperty(aLoadedObjects, propertyNode);
                loadedProperties.Add(loadedProperty);
            }
            return loadedProperties;
        }

        private static PropertyDescriptionBase loadProperty(Dictionary<int, SaveClassDescription> aLoadedObjects, XmlNode propertyNode)
        {
            // Six element names are recognised; anything else throws below.
            if (propertyNode.Name == PersistenceXMLSchema.PropertyDescriptionElvoTraSaveClassString)
                return loadElvoTraSaveClass(aLoadedObjects, propertyNode);

            if (propertyNode.Name == PersistenceXMLSchema.PropertyDescriptionElvoTraSaveClassListString)
                return loadElvoTraSaveClassList(aLoadedObjects, propertyNode);

            if (propertyNode.Name == PersistenceXMLSchema.PropertyDescriptionSimpleTypeEnumString)
                return loadElvoTraSaveEnum(propertyNode);

            if (propertyNode.Name == PersistenceXMLSchema.PropertyDescriptionSimpleTypeEnumListString)
                return loadElvoTraSaveEnumList(propertyNode);

            if (propertyNode.Name == PersistenceXMLSchema.PropertyDescriptionSimpleTypeString)
                return loadSimpleType(propertyNode);

            if (propertyNode.Name == PersistenceXMLSchema.PropertyDescriptionSimpleTypeListString)
                return loadSimpleTypeList(propertyNode);

            throw new PersistenceLoadException("Unknown Node Type: " + propertyNode.Name);
        }

        private static PropertyDescriptionBase loadElvoTraSaveClass(Dictionary<int, SaveClassDescription> aLoadedObjects, XmlNode propertyNode)
        {
            // XmlNodeList returns null for an out-of-range index, so a property element with no
            // children throws here. Only the first child is read, and a Null child yields a
            // property holding a null description.
            var savedClassDescriptionNode = propertyNode.ChildNodes[0];
            if (savedClassDescriptionNode == null)
            {
                throw new Exception("XmlNode \"" + propertyNode.Name + "\" ChildNode = null");
            }

            var recursiveSaveClassDescriptionOrNull = recursiveLoadOrNull(savedClassDescriptionNode, aLoadedObjects);
            return new PropertyDescriptionElvoTraSaveClass(getGUIDFromPropertyNode(propertyNode), recursiveSaveClassDescriptionOrNull, getDisplayNameFromPropertyNode(propertyNode));
        }

        private static PropertyDescriptionBase loadElvoTraSaveClassList(Dictionary<int, SaveClassDescription> aLoadedObjects, XmlNode propertyNode)
        {
            List<SaveClassDescription> loadedElvoTraSaveClasses = null;

            // The presence of the null-value attribute, whatever its text, makes the list null.
            // Without it, an element with no children yields an empty list, and Null children add
            // null entries.
            if (propertyNode.Attributes[PersistenceXMLSchema.NullValueString] == null)
            {
                loadedElvoTraSaveClasses = new List<SaveClassDescription>();
                foreach (XmlNode savedClassDescriptionNode in propertyNode.ChildNodes)
                {
                    var recursiveSaveClassDescriptionOrNull = recursiveLoadOrNull(savedClassDescriptionNode, aLoadedObjects);
                    loadedElvoTraSaveClasses.Add(recursiveSaveClassDescriptionOrNull);
                }
            }

            return new PropertyDescriptionElvoTraSaveClassList(getGUIDFromPropertyNode(propertyNode), loadedElvoTraSaveClasses, getDisplayNameFromPropertyNode(propertyNode));
        }

        private static PropertyDescriptionBase loadElvoTraSaveEnum(XmlNode propertyNode)
        {
            // Enums are stored as a type GUID plus a value GUID, not as names or numeric values.
            var enumTypeID = new Guid(getNodeAttribute(propertyNode, PersistenceXMLSchema.TypeString));
            var valueID = new Guid(getNodeAttribute(propertyNode, PersistenceXMLSchema.ValueString));
            var enumTypeVersion = uint.Parse(getNodeAttribute(propertyNode, PersistenceXMLSchema.EnumVersionString));
            // The enum display name is optional; the null-conditional gives null when the
            // attribute is missing.
            var enumDisplayName = propertyNode.Attributes[PersistenceXMLSchema.EnumDisplayNameString]?.InnerText;
            var enumInfo = new EnumWithElvoTraSaveInformation(enumTypeID, valueID, enumTypeVersion, enumDisplayName);

            var type = typeof(EnumWithElvoTraSaveInformation);
            return createGenericPropertyDescriptionSimpleType(propertyNode, type, enumInfo);
        }

        private static PropertyDescriptionBase loadElvoTraSaveEnumList(XmlNode propertyNode)
        {
            var enumTypeID = new Guid(getNodeAttribute(propertyNode, PersistenceXMLSchema.TypeString));
            var enumTypeVersion = uint.Parse(getNodeAttribute(propertyNode, PersistenceXMLSchema.EnumVersionString));
            var enumDisplayName = propertyNode.Attributes[PersistenceXMLSchema.EnumDisplayNameString]?.InnerText;

            List<Guid> selectedEnumValues = null;
            // Same convention as the description list: the null attribute means a null list,
            // otherwise each child contributes one value GUID.
            if (propertyNode.Attributes[PersistenceXMLSchema.NullValueString] == null)
            {
                selectedEnumValues = new List<Guid>();
                foreach (XmlNode propertyEnumNode in propertyNode.ChildNodes)
                {
                    var valueIDString = getNodeAttribute(propertyEnumNode, PersistenceXMLSchema.ValueString);
                    selectedEnumValues.Add(new Guid(valueIDString));
                }
            }

            var enumListInfo = new EnumListWithElvoTraSaveInformation(selectedEnumValues, enumTypeID, enumTypeVersion, enumDisplayName);

            var type = typeof(EnumListWithElvoTraSaveInformation);
            return createGenericPropertyDescriptionSimpleType(propertyNode, type, enumListInfo);
        }

        private static PropertyDescriptionBase loadSimpleType(XmlNode propertyNode)
        {
            var type = getTypeFromNodeOrThrow(propertyNode);
            var valueParameterOrNull = getValueFromSimpleTypeNodeOrNull(propertyNode, type);
            return createGenericPropertyDescriptionSimpleType(propertyNode, type, valueParameterOrNull);
        }

        /// <summary>
        /// A missing Value attribute yields a null value. Otherwise the text is converted using the
        /// type declared on the node.
        /// </summary>
        private static object getValueFromSimpleTypeNodeOrNull(XmlNode propertyNode, Type aType)
        {
            object valueParameterOrNull = null;
            var valueAttribute = propertyNode.Attributes[PersistenceXMLSchema.ValueString];
            if (valueAttribute != null)
            {
                valueParameterOrNull = PersistenceXMLConverter.XMLTextToObjectValue(valueAttribute.InnerText, aType);
            }
            return valueParameterOrNull;
        }

        private static PropertyDescriptionBase loadSimpleTypeList(XmlNode propertyNode)
        {
            // Here the Type attribute names the whole list type, not the element type.
            var type = getTypeFromNodeOrThrow(propertyNode);
            var valueListParameterOrNull = loadValueListOrNull(propertyNode, type);
            return createGenericPropertyDescriptionSimpleType(propertyNode, type, valueListParameterOrNull);
        }

        private static Type getTypeFromNodeOrThrow(XmlNode propertyNode)
        {
            return PersistenceXMLConverter.GetTypeFromStringOrThrow(getNodeAttribute(propertyNode, PersistenceXMLSchema.TypeString));
        }

        private static IList loadValueListOrNull(XmlNode propertyNode, Type aType)
        {
            IList valueListParameterOrNull = null;
            // The element type derived from the list type drives the conversion of each child's
            // value. The list-type check runs before the null-attribute check, so a non-list type
            // fails even when the value is null.
            var elementType = PersistenceHelper.GetGenericListTypeOrNull(aType);
            if (elementType == null)
            {
                throw new PersistenceLoadException("Type is not a list type: " + aType.ToString());
            }

            if (propertyNode.Attributes[PersistenceXMLSchema.NullValueString] == null)
            {
                // Activator.CreateInstance needs an accessible parameterless constructor. The cast
                // requires the type to implement the non-generic IList, or an InvalidCastException
                // is thrown.
                valueListParameterOrNull = (IList)Activator.CreateInstance(aType);
                if (valueListParameterOrNull == null)
                {
                    throw new Exception("CreateInstance() of type \"" + aType.ToString() + "\" returns null");
                }

                // Each child must carry a Value attribute; items are added in document order.
                foreach (XmlNode valueNode in propertyNode.ChildNodes)
                {
                    var value = PersistenceXMLConverter.XMLTextToObjectValue(getNodeAttribute(valueNode, PersistenceXMLSchema.ValueString), elementType);
                    valueListParameterOrNull.Add(value);
                }
            }

            return valueListParameterOrNull;
        }

        /// <summary>
        /// Shared by plain values, value lists, enums and enum lists: each needs a property GUID
        /// and a display name attribute, and the Create factory picks the concrete description for
        /// the given type.
        /// </summary>
        private static PropertyDescriptionBase createGenericPropertyDescriptionSimpleType(XmlNode propertyNode, Type aType, object aValueParameterOrNull)
        {
            var loadedPropertyGuid = new Guid(getNodeAttribute(propertyNode, PersistenceXMLSchema.PropertyGuidString));
            return PropertyDescriptionSimpleTypeBase.Create(aType, aValueParameterOrNull, loadedPropertyGuid, getDisplayNameFromPropertyNode(propertyNode));
        }

        private static Guid getGUIDFromPropertyNode(XmlNode propertyNode)
        {
            return new Guid(getNodeAttribute(propertyNode, PersistenceXMLSchema.PropertyGuidString));
        }

        private static string getDisplayNameFromPropertyNode(XmlNode propertyNode)
        {
            // Display names are required on property nodes, unlike the optional enum display name.
            return getNodeAttribute(propertyNode, PersistenceXMLSchema.DisplayNameString);
        }
    }
}
