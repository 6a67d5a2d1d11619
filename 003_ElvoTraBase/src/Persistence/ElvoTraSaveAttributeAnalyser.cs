/*
 * Bridges objects and saved data through reflection over fields marked with ElvoTraSaveAttribute.
 * Saving walks the object's class chain base-first, rejects repeated save GUIDs and wraps each
 * marked field's name, current value, declared type and attributes in an
 * ElvoTraSavePropertyDescription. Loading matches loaded properties by save GUID to the fields
 * declared on one given type. It checks version, registration and type, and then writes each value
 * into its field. Field names play no part in matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ElvoTra.Base.Persistence
{
    /// <summary>
    /// Reads fields marked with ElvoTraSaveAttribute for saving and writes loaded values back into
    /// them.
    /// </summary>
    internal static class ElvoTraSaveAttributeAnalyser
    {
        /// <summary>
        /// Keeps a field together with the save attribute already read from it, so later steps need
        /// not read it again.
        /// </summary>
        private class FieldInfoAndElvoTraSaveAttr
        {
            public FieldInfoAndElvoTraSaveAttr(FieldInfo aInfo, ElvoTraSaveAttribute aAttr)
            {
                FieldInfo = aInfo;
                ElvoTraSaveAttr = aAttr;
            }

            public FieldInfo FieldInfo { get; }
            public ElvoTraSaveAttribute ElvoTraSaveAttr { get; }
        }

        /// <summary>
        /// Each class in the chain is scanned for its own declared fields, so private fields of
        /// base classes are included; values are read once, at call time.
        /// </summary>
        public static IEnumerable<ElvoTraSavePropertyDescription> GetPropertyListFromElvoTraSaveAttributeFields(object aObject)
        {
            List<ElvoTraSavePropertyDescription> descriptionList = new List<ElvoTraSavePropertyDescription>();
            Type objectType = aObject.GetType();

            var infos = getElvoTraSaveInfosFromTypeAndAllBaseClasses(objectType);
            // Runs before any value is read, so an object with a repeated GUID yields only the
            // exception and no descriptions.
            throwIfElvoTraSaveGUIDIsUsedMultipleTimes(objectType, infos);

            foreach (var info in infos)
            {
                ElvoTraDescriptionAttribute descAttr = (ElvoTraDescriptionAttribute)info.FieldInfo.GetCustomAttribute(typeof(ElvoTraDescriptionAttribute));
                object value = info.FieldInfo.GetValue(aObject);
                Type type = info.FieldInfo.FieldType;

                ElvoTraSavePropertyDescription property = new ElvoTraSavePropertyDescription(info.FieldInfo.Name, value, type, info.ElvoTraSaveAttr, descAttr);
                descriptionList.Add(property);
            }

            return descriptionList;
        }

        private static void throwIfElvoTraSaveGUIDIsUsedMultipleTimes(Type aObjectType, IEnumerable<FieldInfoAndElvoTraSaveAttr> aInfos)
        {
            // Example: base fields with GUIDs g1 and g2 and a derived field with g1 form a g1
            // group of two, so base and derived classes can't reuse each other's GUIDs.
            var duplicate = aInfos.GroupBy(x => x.ElvoTraSaveAttr.GUID).ToList().FirstOrNull(x => x.Count() > 1);
            if (duplicate != null)
            {
                throw new PersistenceTreeException($"ElvoTra Save GUID is used multiple times in same object instance: \"{duplicate.First().ElvoTraSaveAttr.GUID.ToString()}\". Type: {aObjectType.ToString()}");
            }
        }

        /// <summary>
        /// Returns the declared type of the field whose save attribute has the given GUID, or null
        /// for a null instance or no match. Without DeclaredOnly, reflection skips private fields
        /// declared in base classes.
        /// </summary>
        public static Type GetTypeOfFieldMemberOrNull(object instance, Guid memberElvoTraSaveAttributeGuid)
        {
            if (instance == null)
            {
                return null;
            }

            var type = instance.GetType();

            foreach (var member in type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
            {
                var haveAttribute = member.IsDefined(typeof(ElvoTraSaveAttribute), true);
                if (haveAttribute)
                {
                    var attribute = (ElvoTraSaveAttribute)member.GetCustomAttribute(typeof(ElvoTraSaveAttribute));
                    if (attribute == null)
                    {
                        throw new Exception($"Field \"{member.ToString()}\" has no ElvoTraSaveAttribute (but inherited??)");
                    }

                    if (memberElvoTraSaveAttributeGuid == attribute.GUID)
                    {
                        return member.FieldType;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only fields declared directly on instanceType are filled, so fields of its base classes
        /// are reached only by a call with the base type. A field absent from the loaded data keeps
        /// its current value.
        /// </summary>
        public static void AssignLoadedPropertiesToInstance(object instance, Type instanceType, IEnumerable<PersistenceTreeToObjectLoadProperty> aLoadPropertyList, uint aCurrentVersion, uint aLoadedVersion)
        {
            var currentInfos = getElvoTraSaveInfosFromType(instanceType);
            throwIfLoadedPropertyDoesNotExistOnSameVersionedType(instanceType, aLoadPropertyList, aCurrentVersion, aLoadedVersion, currentInfos);

            foreach (var info in currentInfos)
            {
                var loadedProperty = getPropertyForGUIDOrNull(aLoadPropertyList, info.ElvoTraSaveAttr.GUID);
                if (loadedProperty == null)
                {
                    // Example: a field with FirstVersion 3 is skipped when loading version-2 data,
                    // but the same field missing from version-3 data throws.
                    throwIfFieldToLoadIsMissing(aLoadedVersion, info);
                    continue;   // is ok because the missing field has a higher version than aLoadedVersion
                }

                // An unregistered class stops the load with the property GUID and the recorded
                // error before any value is written to this field.
                throwIfClassNotRegistered(loadedProperty);
                loadValueIntoField(instance, info, loadedProperty);
            }
        }

        private static void throwIfLoadedPropertyDoesNotExistOnSameVersionedType(Type instanceType, IEnumerable<PersistenceTreeToObjectLoadProperty> aLoadPropertyList, uint aCurrentVersion, uint aLoadedVersion, IEnumerable<FieldInfoAndElvoTraSaveAttr> aCurrentInfos)
        {
        }

        private static PersistenceTreeToObjectLoadProperty getPropertyForGUIDOrNull(IEnumerable<PersistenceTreeToObjectLoadProperty> loadPropertyList, Guid aPropertyGuid)
        {
            // Two properties with one GUID throw; after that at most one match remains, and none
            // means the field wasn't in the saved data.
            var found = loadPropertyList.Where(x => x.PropertyGuid == aPropertyGuid).ToList();
            if (found.Count > 1)
            {
                throw new PersistenceTreeException("Found more than one Property with GUID: " + aPropertyGuid.ToString());
            }

            return found.SingleOrNull();
        }

        private static void throwIfFieldToLoadIsMissing(uint aLoadedVersion, FieldInfoAndElvoTraSaveAttr aInfo)
        {
            if (aInfo.ElvoTraSaveAttr.FirstVersion <= aLoadedVersion)
            {
                throw new PersistenceTreeException($"Can't load Field \"{aInfo.FieldInfo.Name} - {aInfo.ElvoTraSaveAttr.GUID.ToString()}\" (missing)");
            }
        }

        private static void throwIfClassNotRegistered(PersistenceTreeToObjectLoadProperty aLoadedProperty)
        {
            if (aLoadedProperty.ClassNotRegisteredError != null)
            {
                throw new PersistenceTreeException($"Field to load has unregistered type ({aLoadedProperty.PropertyGuid.ToString()}, {aLoadedProperty.ClassNotRegisteredError})");
            }
        }

        private static void loadValueIntoField(object instance, FieldInfoAndElvoTraSaveAttr aInfo, PersistenceTreeToObjectLoadProperty aLoadedProperty)
        {
            object value = aLoadedProperty.PropertyValue;
            throwIfValueHasWrongType(aInfo, value);
            aInfo.FieldInfo.SetValue(instance, value);
        }

        private static void throwIfValueHasWrongType(FieldInfoAndElvoTraSaveAttr aInfo, object aValue)
        {
            // Null skips the check and is written as null. Otherwise the field type must accept
            // the runtime type: an object field takes a loaded int, but a long field rejects it,
            // as IsAssignableFrom allows no numeric widening.
            var loadedType = aValue?.GetType();
            bool isAssignable = aInfo.FieldInfo.FieldType.IsAssignableFrom(loadedType);

            if (aValue != null && !isAssignable)
            {
                throw new PersistenceTreeException("Property type has changed: " + aInfo.FieldInfo.DeclaringType?.Name);
            }
        }

        private static IEnumerable<FieldInfoAndElvoTraSaveAttr> getElvoTraSaveInfosFromTypeAndAllBaseClasses(Type aType)
        {
            var baseClassesWithType = getTypeWithAllBaseClasses(aType);
            // List.Reverse works in place: for class C : B, [C, B, object] becomes [object, B, C],
            // so B's fields precede C's.
            baseClassesWithType.Reverse();

            return baseClassesWithType.SelectMany(x => getElvoTraSaveInfosFromType(x)).ToList();

        }

        private static List<Type> getTypeWithAllBaseClasses(Type aType)
        {
            var allTypes = new List<Type>();
            for (Type t = aType; t != null; t = t.BaseType)
            {
                allTypes.Add(t);
            }
            return allTypes;
        }

        private static IEnumerable<FieldInfoAndElvoTraSaveAttr> getElvoTraSaveInfosFromType(Type aType)
        {
            var infos = new List<FieldInfoAndElvoTraSaveAttr>();
            // DeclaredOnly limits the scan to fields aType itself declares, private ones included;
            // unmarked fields are skipped.
            var fields = aType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);

            foreach (var info in fields)
            {
                var saveAttribute = (ElvoTraSaveAttribute)info.GetCustomAttribute(typeof(ElvoTraSaveAttribute));
                if (saveAttribute != null)
                {
                    infos.Add(new FieldInfoAndElvoTraSaveAttr(info, saveAttribute));
                }
            }

            return infos;
        }
    }

    /// <summary>
    /// Read-only record of one marked field as found when saving.
    /// </summary>
    internal class ElvoTraSavePropertyDescription
    {
        public string Name { get; }
        public Type Type { get; }
        public object Value { get; }

        public ElvoTraSaveAttribute SaveAttribute { get; }
        public ElvoTraDescriptionAttribute DescriptionAttribute { get; }

        public ElvoTraSavePropertyDescription(string aName, object aValue, Type aType, ElvoTraSaveAttribute aElvoTraSaveAttr, ElvoTraDescriptionAttribute aDescAttr)
        {
            this.Name = aName;
            this.Type = aType;
            this.Value = aValue;

            this.SaveAttribute = aElvoTraSaveAttr;
            this.DescriptionAttribute = aDescAttr;
        }

        /// <summary>
        /// Gives the full type name followed by the field name, such as
        /// "ElvoTra.Base.Persistence.ElvoTraSavePropertyDescription: count".
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + ": " + this.Name;
        }
    }
}
