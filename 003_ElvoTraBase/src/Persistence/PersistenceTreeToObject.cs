/*
 * Rebuilds a live object graph from a tree of SaveClassDescription nodes. TreeToObject starts
 * recursiveLoad at the root. recursiveLoad resolves the class by GUID through the TypeFactory,
 * creates the instance and caches it per description. loadProperty then turns each property
 * description into a PersistenceTreeToObjectLoadProperty, recursing for nested objects and object
 * lists. The collected properties are checked for duplicate GUIDs, then assigned for the concrete
 * type and for each attributed base type. Last, ILoadCompatible.LoadCompatible runs when an
 * in-memory class version is newer than the saved one, with a LoadCompatibleContent built from the
 * description whose properties' CompatibleLoadValue was filled in along the way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base.Persistence
{
    public class PersistenceTreeToObject
    {
        /// <summary>
        /// Public entry point. Only the root's registration failure arrives through the out
        /// parameter and becomes an exception here; failures in nested objects come back inside the
        /// PersistenceTreeToObjectLoadProperty records as ClassNotRegisteredError instead.
        /// </summary>
        public static object TreeToObject(SaveClassDescription aTree, TypeFactory aTypeFactory)
        {
            string classNotRegisteredError;
            var objectInstanceOrNull = recursiveLoad(aTree, out classNotRegisteredError, aTypeFactory);
            if (classNotRegisteredError != null)
            {
                throw new PersistenceTreeException("Class of Root Object not registered: " + classNotRegisteredError + ".\n" +
                   "\nMake sure the ElvoTraConfigurationAssemblyAttribute is set in the configuration assembly !!" +
                   "\nMake sure that all configuration classes have a default constructor !!" +
                   "\n\n");
            }

            if (objectInstanceOrNull == null)
            {
                throw new PersistenceLoadException("Empty Tree, RecursiveLoad returns null");
            }
            return objectInstanceOrNull;
        }

        /// <summary>
        /// The dictionary is null only for the root call, which creates it; it is then passed down
        /// through loadProperty so every nested call shares it. SaveClassDescription does not
        /// override Equals, so keys compare by reference. The same description object reached twice
        /// therefore yields one shared instance, and a reference back to an ancestor returns that
        /// ancestor instead of recursing forever.
        /// </summary>
        private static object recursiveLoad(SaveClassDescription aDesc, out string aClassNotRegisteredError, TypeFactory aTypeFactory, Dictionary<SaveClassDescription, object> aExistingSaveClassDescriptions = null)
        {
            if (aDesc == null)
            {
                throw new ArgumentNullException("aDesc");
            }
            // The out parameter must be set on every path; clearing it first means a cached return
            // reports no error.
            aClassNotRegisteredError = null;
            // Registration is checked before the cache lookup. An unregistered class yields null
            // plus the description's ToString text (display name and type GUID) as the error.
            if (!aTypeFactory.IsTypeRegisteredByGuid(aDesc.SaveClassTypeGuid))
            {
                aClassNotRegisteredError = aDesc.ToString();
                return null;
            }

            uint versionOfSavedClass;
            uint currentVersionOfClassInMemory;
            IEnumerable<PersistenceTreeToObjectLoadProperty> propertyList;

            // On the root call the fresh dictionary cannot contain anything, so the lookup is
            // skipped.
            if (aExistingSaveClassDescriptions == null)
            {
                aExistingSaveClassDescriptions = new Dictionary<SaveClassDescription, object>();
            }
            else
            {
                if (aExistingSaveClassDescriptions.TryGetValue(aDesc, out object preexisting))
                {
                    return preexisting;
                }
            }

            var aInstance = aTypeFactory.CreateObjectByTypeGuidOrNull(aDesc.SaveClassTypeGuid);

            if (aInstance == null)
            {
                throw new Exception("aInstance = null");
            }

            // The instance is cached before its properties load; this ordering is what lets a
            // nested description that points back here resolve to this same, still partly filled,
            // instance.
            aExistingSaveClassDescriptions.Add(aDesc, aInstance);

            versionOfSavedClass = aDesc.Version;
            // This assumes the created type carries a ElvoTraSaveAttribute; without one the
            // Version access throws.
            currentVersionOfClassInMemory = ElvoTraSaveAttribute.GetFromTypeOrNull(aInstance.GetType()).Version;
            // ToList runs every loadProperty, and so all nested recursion, exactly once. Without
            // it, each of the three consumers below would re-run the Select. That would rebuild
            // lists and reset CompatibleLoadValue on each pass.
            propertyList = aDesc.Properties.Select(x => loadProperty(aTypeFactory, aExistingSaveClassDescriptions, aInstance, x)).ToList();

            // The duplicate check covers the whole property list of this description, properties
            // of base classes included.
            throwIfSamePropertyGUIDUsedByMultipleProperties(propertyList);

            // Properties of the concrete type are assigned with its own in-memory and saved
            // versions. Base classes follow next, each compared with its own version pair.
            ElvoTraSaveAttributeAnalyser.AssignLoadedPropertiesToInstance(aInstance, aInstance.GetType(), propertyList, currentVersionOfClassInMemory, versionOfSavedClass);
            assignBaseClassesPropertiesToInstance(aDesc, aInstance, propertyList);
            // LoadCompatible comes last so it sees an instance whose matching properties are
            // already assigned.
            callLoadCompatible(aDesc, aInstance, currentVersionOfClassInMemory, versionOfSavedClass);

            return aInstance;
        }

        /// <summary>
        /// Groups the records by GUID and keeps groups with more than one entry. For example, GUIDs
        /// A, B, A gives group A with count 2, so the message names A once.
        /// </summary>
        private static void throwIfSamePropertyGUIDUsedByMultipleProperties(IEnumerable<PersistenceTreeToObjectLoadProperty> aLoadPropertyList)
        {
            var guidsOccuringMultipleTimes =
                    aLoadPropertyList.GroupBy(x => x.PropertyGuid).Where(g => g.Count() > 1).Select(x => x.Key).ToList();

            if (guidsOccuringMultipleTimes.Any())
            {
                var guidsAsString = string.Join(", ", guidsOccuringMultipleTimes);
                throw new PersistenceTreeException("The same Property GUID is used for multiple properties: " + guidsAsString);
            }
        }
        /// <summary>
        /// Dispatches on the kind of property description. Both enum wrappers are simple types,
        /// told apart by SimpleType. Every other simple type passes its value through, and an
        /// unknown description subclass throws.
        /// </summary>
        private static PersistenceTreeToObjectLoadProperty loadProperty(TypeFactory aTypeFactory, Dictionary<SaveClassDescription, object> aObjectDescriptionListOrNull, object aInstance, PropertyDescriptionBase aPropertyDescription)
        {
            if (aPropertyDescription is PropertyDescriptionElvoTraSaveClass elvoTraSaveClass)
            {
                return loadElvoTraSaveClass(aTypeFactory, aObjectDescriptionListOrNull, elvoTraSaveClass);
            }
            else if (aPropertyDescription is PropertyDescriptionElvoTraSaveClassList elvoTraSaveClassList)
            {
                return loadElvoTraSaveClassList(aTypeFactory, aObjectDescriptionListOrNull, aInstance, elvoTraSaveClassList);
            }
            else if (aPropertyDescription is PropertyDescriptionSimpleTypeBase simpleType)
            {
                if (simpleType.SimpleType == typeof(EnumWithElvoTraSaveInformation))
                {
                    return loadElvoTraSaveEnum(aTypeFactory, simpleType);
                }
                else if (simpleType.SimpleType == typeof(EnumListWithElvoTraSaveInformation))
                {
                    return loadElvoTraSaveEnumList(aTypeFactory, aInstance, simpleType);
                }
                else
                {
                    return loadSimpleType(simpleType);
                }
            }
            else
            {
                throw new PersistenceTreeException("Propertry Description Type Not Implemented: " + aPropertyDescription.GetType().ToString());
            }
        }

        /// <summary>
        /// A null child description gives a null value with no error. A registration failure in the
        /// child is not thrown; it travels in the returned record. CompatibleLoadValue is set even
        /// when the value is null.
        /// </summary>
        private static PersistenceTreeToObjectLoadProperty loadElvoTraSaveClass(TypeFactory aTypeFactory, Dictionary<SaveClassDescription, object> aObjectDescriptionListOrNull, PropertyDescriptionElvoTraSaveClass aPropertyDescriptionElvoTraSaveClass)
        {
            string aClassNotRegisteredError = null;
            object instanceOrNull = null;
            var child = aPropertyDescriptionElvoTraSaveClass.SaveClassDescriptionOrNull;
            if (child != null)
            {
                instanceOrNull = recursiveLoad(child, out aClassNotRegisteredError, aTypeFactory, aObjectDescriptionListOrNull);
            }

            aPropertyDescriptionElvoTraSaveClass.CompatibleLoadValue = instanceOrNull;

            return new PersistenceTreeToObjectLoadProperty(aPropertyDescriptionElvoTraSaveClass.PropertyGuid, instanceOrNull, aClassNotRegisteredError);
        }

        private static PersistenceTreeToObjectLoadProperty loadElvoTraSaveClassList(TypeFactory aTypeFactory, Dictionary<SaveClassDescription, object> aObjectDescriptionListOrNull, object aInstance, PropertyDescriptionElvoTraSaveClassList aListDescription)
        {
            object instance = null;
            string classNotRegisteredError = null;

            if (aListDescription.SaveClassDescriptionListOrNull != null)
            {
                // The list type is taken from the field on the instance that matches the property
                // GUID, so the loaded list fits that field. If no such field is found, a
                // List<object> is used.
                Type typeOfList = ElvoTraSaveAttributeAnalyser.GetTypeOfFieldMemberOrNull(aInstance, aListDescription.PropertyGuid) ?? typeof(List<object>);

                IList list = createListInstanceOrThrow(typeOfList);

                // A null child adds a null item, keeping the list's positions.
                foreach (var child in aListDescription.SaveClassDescriptionListOrNull)
                {
                    object item = null;
                    if (child != null)   // null is possible for subtypes
                    {
                        item = recursiveLoad(child, out classNotRegisteredError, aTypeFactory, aObjectDescriptionListOrNull);
                    }

                    // Loading stops at the first unregistered class. Items loaded before it remain
                    // in the list.
                    if (classNotRegisteredError != null)
                    {
                        break;
                    }
                    list.Add(item);
                }

                // CompatibleLoadValue receives the list even when loading stopped early, while the
                // returned record carries null. Example: children X (registered), Y
                // (unregistered), Z. The list holds [x], CompatibleLoadValue is [x], the value is
                // null and the error is Y's text.
                aListDescription.CompatibleLoadValue = list;

                if (classNotRegisteredError != null)
                {
                    instance = null;
                }
                else
                {
                    instance = list;
                }
            }
            else
            {
                instance = null;
            }

            return new PersistenceTreeToObjectLoadProperty(aListDescription.PropertyGuid, instance, classNotRegisteredError);
        }

        private static IList createListInstanceOrThrow(Type aListType)
        {
            // Activator.CreateInstance needs a parameterless constructor. The cast throws
            // InvalidCastException if the type does not implement IList.
            var list = (IList)Activator.CreateInstance(aListType);
            if (list == null)
            {
                throw new Exception("Could not CreateInstance() of type \"" + aListType.ToString() + "\"");
            }
            return list;
        }
        /// <summary>
        /// Resolves a saved enum value through its enum type GUID and value GUID into the real enum
        /// value of the current type.
        /// </summary>
        private static PersistenceTreeToObjectLoadProperty loadElvoTraSaveEnum(TypeFactory aTypeFactory, PropertyDescriptionSimpleTypeBase aSimpleTypeDescription)
        {
            if (aSimpleTypeDescription.Value == null)
            {
                throw new Exception("aSimpleTypeDescription.Value == null");
            }
            var loadedEnum = ((EnumWithElvoTraSaveInformation)aSimpleTypeDescription.Value);
            Type enumType = aTypeFactory.GetEnumTypeFromElvoTraEnumGUIDOrNull(loadedEnum.EnumGuid); 
            if (enumType == null)    // we assume the actual enum does not exist any more. Simply store the EnumWithElvoTraSaveInformation object.
            {
                return new PersistenceTreeToObjectLoadProperty(aSimpleTypeDescription.PropertyGuid, loadedEnum, null);
            }

            uint versionOfLoadedEnum = loadedEnum.Version;
            uint currentVersionOfEnumInMemory = ElvoTraSaveAttribute.GetFromTypeOrNull(enumType).Version;
            // A saved version newer than the in-memory one aborts the load; equal or older
            // continues. For example, saved 3 with in-memory 2 throws, while saved 2 with
            // in-memory 3 proceeds.
            if (currentVersionOfEnumInMemory < versionOfLoadedEnum)
            {
                throw new PersistenceTreeException("Error loading Enum of type: " + enumType.ToString()
                + " Version of loaded Enum (" + versionOfLoadedEnum.ToString() + ") is newer than current Enum Version (" + currentVersionOfEnumInMemory.ToString() + ")");
            }

            // A value GUID that no longer exists in the current enum aborts the load rather than
            // yielding a default.
            var instanceOrNull = PersistenceHelper.GetEnumValueOrNull(enumType, loadedEnum.EnumValueGuid);
            if (instanceOrNull == null)
            {
                throw new PersistenceTreeException("Enum value not found: type: " + enumType.ToString() + ", Value Guid: " + loadedEnum.EnumValueGuid.ToString());
            }
            aSimpleTypeDescription.CompatibleLoadValue = instanceOrNull;

            return new PersistenceTreeToObjectLoadProperty(aSimpleTypeDescription.PropertyGuid, instanceOrNull, null);
        }
      
        /// <summary>
        /// Same resolution as loadElvoTraSaveEnum, applied to each value GUID of a saved enum list.
        /// </summary>
        private static PersistenceTreeToObjectLoadProperty loadElvoTraSaveEnumList(TypeFactory aTypeFactory, object aInstance, PropertyDescriptionSimpleTypeBase aSimpleTypeDescription)
        {
            if (aSimpleTypeDescription.Value == null)
            {
                throw new Exception("aSimpleTypeDescription.Value == null");
            }

            var loadedEnum = ((EnumListWithElvoTraSaveInformation)aSimpleTypeDescription.Value);
            Type enumType = aTypeFactory.GetEnumTypeFromElvoTraEnumGUIDOrNull(loadedEnum.EnumGuid);
            if (enumType == null)    // we assume the actual enum does not exist any more. Simply store the EnumListWithElvoTraSaveInformation object.
            {
                return new PersistenceTreeToObjectLoadProperty(aSimpleTypeDescription.PropertyGuid, loadedEnum, null);
            }

            uint versionOfLoadedEnum = loadedEnum.Version;
            uint currentVersionOfEnumInMemory = ElvoTraSaveAttribute.GetFromTypeOrNull(enumType).Version;
            if (currentVersionOfEnumInMemory < versionOfLoadedEnum)
            {
                throw new PersistenceTreeException("Error loading EnumList of type: " + enumType.ToString()
                    + " Version of loaded Enum (" + versionOfLoadedEnum.ToString() + ") is newer than current Enum Version (" + currentVersionOfEnumInMemory.ToString() + ")");
            }

            // As with object lists, the list type comes from the instance's matching field,
            // defaulting to List<object>.
            Type typeOfList = ElvoTraSaveAttributeAnalyser.GetTypeOfFieldMemberOrNull(aInstance, aSimpleTypeDescription.PropertyGuid) ?? typeof(List<object>);
           
            IList list = createListInstanceOrThrow(typeOfList);
            // A null GUID list yields a null value, while an empty GUID list yields an empty list.
            if (loadedEnum.EnumValueGuidListOrNull != null)
            {
                foreach (var enumValueGuid in loadedEnum.EnumValueGuidListOrNull)
                {
                    var instanceOrNull = PersistenceHelper.GetEnumValueOrNull(enumType, enumValueGuid);
                    if (instanceOrNull == null)
                    {
                        // One missing value GUID aborts the whole load, not just this list.
                        throw new PersistenceTreeException("Enum value not found: type: " + enumType.ToString() + ", Value Guid: " + enumValueGuid.ToString());
                    }
                    list.Add(instanceOrNull);
                }

                aSimpleTypeDescription.CompatibleLoadValue = list;

                return new PersistenceTreeToObjectLoadProperty(aSimpleTypeDescription.PropertyGuid, list, null);
            }
            else
            {
                aSimpleTypeDescription.CompatibleLoadValue = null;
                return new PersistenceTreeToObjectLoadProperty(aSimpleTypeDescription.PropertyGuid, null, null);
            }
        }

        /// <summary>
        /// Plain values pass through unchanged; a null value is allowed.
        /// </summary>
        private static PersistenceTreeToObjectLoadProperty loadSimpleType(PropertyDescriptionSimpleTypeBase aSimpleTypeDescription)
        {
            var instance = aSimpleTypeDescription.Value;
            aSimpleTypeDescription.CompatibleLoadValue = aSimpleTypeDescription.Value;
            return new PersistenceTreeToObjectLoadProperty(aSimpleTypeDescription.PropertyGuid, instance, null);
        }

        /// <summary>
        /// Walks the inheritance chain from the direct base type up to object. A base type is
        /// assigned only when it carries the attribute and its GUID appears in the saved base-class
        /// list. A base class with no saved entry is skipped, so its fields keep their constructor
        /// defaults.
        /// </summary>
        private static void assignBaseClassesPropertiesToInstance(SaveClassDescription aDesc, object aInstance, IEnumerable<PersistenceTreeToObjectLoadProperty> aLoadPropertyList)
        {
            for (Type baseType = aInstance.GetType().BaseType; baseType != null; baseType = baseType.BaseType)
            {
                var elvoTraSaveAttributesOfBaseClass = ElvoTraSaveAttribute.GetFromTypeOrNull(baseType);
                if (elvoTraSaveAttributesOfBaseClass != null)
                {
                    uint currentVersionOfBaseClassInMemory = elvoTraSaveAttributesOfBaseClass.Version;

                    var loadedGuidAndVersion = aDesc.BaseClassesGuidAndVersionList.Where(x => x.Guid == elvoTraSaveAttributesOfBaseClass.GUID).SingleOrNull();
                    if (loadedGuidAndVersion != null)
                    {
                        uint loadedVersionOfBaseClass = loadedGuidAndVersion.Version;

                        ElvoTraSaveAttributeAnalyser.AssignLoadedPropertiesToInstance(aInstance, baseType, aLoadPropertyList, currentVersionOfBaseClassInMemory, loadedVersionOfBaseClass);
                    }
                }
            }
        }

        private static void callLoadCompatible(SaveClassDescription aDesc, object aInstance, uint aCurrentVersion, uint aLoadedVersion)
        {
            // The list starts at the base type because the concrete class is compared separately
            // through aCurrentVersion and aLoadedVersion.
            var baseClassAndGuidList = PersistenceHelper.GetClassVersionAndGuidListFromTypeWithBaseClasses(aInstance.GetType().BaseType);

            if (!checkVersionUpgradeRequired(aDesc, baseClassAndGuidList, aCurrentVersion, aLoadedVersion))
            {
                return;
            }

            // Types not implementing ILoadCompatible are left as assigned. Any exception from
            // LoadCompatible is wrapped with the instance's type name, keeping the original as
            // inner exception.
            try
            {
                var iLoadCompatible = aInstance as ILoadCompatible;
                if (iLoadCompatible != null)
                {
                    var loadCompatibleContent = new LoadCompatibleContent(aDesc);
                    iLoadCompatible.LoadCompatible(loadCompatibleContent);
                }
            }
            catch (Exception e)
            {
                throw new PersistenceTreeException("PersistenceTree:TreeToObject() LoadCompatible Exception (Type: " + aInstance.GetType()?.ToString() + ")", e);
            }
        }

        /// <summary>
        /// Returns true when the concrete class is newer in memory than saved. Otherwise it returns
        /// true when any base class present in the saved list has an older saved version. Example:
        /// concrete 2 against 2, base B in memory 3 against saved 1, gives true. Base classes
        /// absent from the saved list and saved versions newer than memory never trigger an
        /// upgrade.
        /// </summary>
        private static bool checkVersionUpgradeRequired(SaveClassDescription aDesc, IEnumerable<GuidAndVersion> aBaseClassAndGuidList, uint aCurrentVersion, uint aLoadedVersion)
        {
            bool versionUpgradeRequired = false;
            if (aCurrentVersion > aLoadedVersion)
            {
                versionUpgradeRequired = true;
            }
            else
            {
                foreach (var item in aBaseClassAndGuidList)
                {
                    var loadedGuidAndVersion = aDesc.BaseClassesGuidAndVersionList.Where(x => x.Guid == item.Guid).SingleOrNull();
                    if (loadedGuidAndVersion != null)
                    {
                        if (loadedGuidAndVersion.Version < item.Version)
                        {
                            versionUpgradeRequired = true;
                            break;
                        }
                    }
                }
            }

            return versionUpgradeRequired;
        }
    }

    /// <summary>
    /// Immutable result of loading one property: its GUID, the loaded value (possibly null) and the
    /// nested class-not-registered text, which is null when loading succeeded.
    /// </summary>
    class PersistenceTreeToObjectLoadProperty
    {
        public readonly Guid PropertyGuid;
        public readonly object PropertyValue;
        public readonly string ClassNotRegisteredError;

        public PersistenceTreeToObjectLoadProperty(Guid aPropertyGuid, object aPropertyValue, string aClassNotRegisteredError)
        {
            PropertyGuid = aPropertyGuid;
            PropertyValue = aPropertyValue;
            ClassNotRegisteredError = aClassNotRegisteredError;
        }
    }
}
