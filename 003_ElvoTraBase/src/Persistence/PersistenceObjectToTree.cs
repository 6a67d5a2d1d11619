/*
 * Turns an object graph into a tree of SaveClassDescription nodes. The public entry creates one
 * identity-keyed map that the whole recursion shares. objectToTree checks the object's save
 * attribute and its registration, then describes each saved field through propertyToDescription.
 * That method picks a simple-value, enum, enum-list, class-list or single-class description, and
 * it calls back into objectToTree for every class value it meets. Each finished node is recorded
 * in the map, so a later visit to the same instance reuses that node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ElvoTra.Base.Persistence
{
    /// <summary>
    /// The saving half of the persistence tree: describes an object with ElvoTraSaveAttribute
    /// fields as a SaveClassDescription, which PersistenceTreeToObject turns back into an object.
    /// An object reached twice is described once, so the XML saver writes a link for it.
    /// </summary>
    public static class PersistenceObjectToTree
    {
        /// <summary>
        /// Keys the map by instance identity and ignores any overridden Equals, so two equal but
        /// distinct objects get separate descriptions, while one instance reached twice maps to one
        /// description.
        /// </summary>
        private class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            /// <summary>
            /// RuntimeHelpers.GetHashCode gives the identity hash even when the type overrides
            /// GetHashCode, which keeps it consistent with ReferenceEquals.
            /// </summary>
            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }

        /// <summary>
        /// Fields of the custom simple types (e.g. images, written by a binary custom type saver)
        /// are described as simple values.
        /// </summary>
        public static SaveClassDescription ObjectToTree(object aObject, TypeFactory aTypeFactory, List<Type> aCustomSimpleTypesOrNull)
        {
            // A null list of custom types becomes an empty list, so the Contains checks need no
            // null test. The map is new for each call, so descriptions are shared within one saved
            // graph only.
            return objectToTree(aObject, aTypeFactory, aCustomSimpleTypesOrNull ?? new List<Type>(), new Dictionary<object, SaveClassDescription>(new ReferenceComparer()));
        }

        private static SaveClassDescription objectToTree(object aObject, TypeFactory aTypeFactory, List<Type> aCustomSimpleTypes, Dictionary<object, SaveClassDescription> existingDescriptions)
        {
            // Only a null root reaches this throw, because field values and list items are tested
            // for null before the recursion.
            if (aObject == null)
            {
                throw new ArgumentNullException(nameof(aObject));
            }
            // Returns the same description object, not a copy, which lets the saver see that two
            // fields point at one instance.
            if (existingDescriptions.TryGetValue(aObject, out var existing))
            {
                return existing;
            }

            var type = aObject.GetType();
            var attribute = ElvoTraSaveAttribute.GetFromTypeOrNull(type);
            if (attribute == null)
            {
                throw new PersistenceSaveException("Class has no ElvoTraSaveAttribute: " + type);
            }
            // Both checks throw PersistenceSaveException before any field of the object is read.
            if (!aTypeFactory.IsTypeRegisteredByGuid(attribute.GUID))
            {
                throw new PersistenceSaveException("Class not registered: " + type + "\nMake sure the ElvoTraConfigurationAssemblyAttribute is set in the configuration assembly !!");
            }

            // Nested objects are described depth-first while this list is built, so they enter the
            // map before their parent does.
            var properties = ElvoTraSaveAttributeAnalyser.GetPropertyListFromElvoTraSaveAttributeFields(aObject)
                .Select(x => propertyToDescription(x, aTypeFactory, aCustomSimpleTypes, existingDescriptions)).ToList();
            // Starts at BaseType so that the own type is not repeated. For C : B : A with
            // attributes on all three, the list is [B, A], and C's GUID and version go into the
            // description itself.
            var baseClasses = PersistenceHelper.GetClassVersionAndGuidListFromTypeWithBaseClasses(type.BaseType);
            var description = new SaveClassDescription(attribute.GUID, attribute.Version, baseClasses, properties, type.Name);
            existingDescriptions.Add(aObject, description);
            return description;
        }

        private static PropertyDescriptionBase propertyToDescription(ElvoTraSavePropertyDescription aProperty, TypeFactory aTypeFactory, List<Type> aCustomSimpleTypes, Dictionary<object, SaveClassDescription> aExistingDescriptions)
        {
            var guid = aProperty.SaveAttribute.GUID;
            var type = aProperty.Type;
            var value = aProperty.Value;

            // The order of checks matters. Custom simple types and arrays of them come first, so
            // an image field stays a simple value. Enums that have their own save GUID fail
            // IsSimpleTypeSaveable, so they fall through to the next check.
            if (aCustomSimpleTypes.Contains(type) || type.IsArray && aCustomSimpleTypes.Contains(type.GetElementType()) || PersistenceHelper.IsSimpleTypeSaveable(type) || PersistenceHelper.IsListOfSimpleTypeSaveable(type))
            {
                return PropertyDescriptionSimpleTypeBase.Create(type, value, guid, aProperty.Name);
            }
            if (PersistenceHelper.IsElvoTraSaveEnum(type))
            {
                // An enum is stored as its type GUID and value GUID rather than as its number or
                // name.
                return PropertyDescriptionSimpleTypeBase.Create(typeof(EnumWithElvoTraSaveInformation), enumToInformation(type, value), guid, aProperty.Name);
            }
            var elementType = PersistenceHelper.GetGenericListTypeOrNull(type);
            if (elementType != null && PersistenceHelper.IsElvoTraSaveEnum(elementType))
            {
                var enumAttribute = ElvoTraSaveAttribute.GetFromTypeOrNull(elementType);
                // A null list gives a null GUID list instead of an empty one, and the ?. keeps it
                // from throwing.
                var valueGuids = ((IList)value)?.Cast<object>().Select(x => PersistenceHelper.GetElvoTraSaveAttributeFromEnumValue(x).GUID).ToList();
                var information = new EnumListWithElvoTraSaveInformation(valueGuids, enumAttribute.GUID, enumAttribute.Version, elementType.Name);
                return PropertyDescriptionSimpleTypeBase.Create(typeof(EnumListWithElvoTraSaveInformation), information, guid, aProperty.Name);
            }
            // Any other IList, including arrays of class objects, becomes a class list. Null items
            // stay as null entries, so positions are kept.
            if (value is IList list)
            {
                var items = list.Cast<object>().Select(x => x == null ? null : objectToTree(x, aTypeFactory, aCustomSimpleTypes, aExistingDescriptions)).ToList();
                return new PropertyDescriptionElvoTraSaveClassList(guid, items, aProperty.Name);
            }
            // A null list field is still described as a list, with null items, so it does not turn
            // into a single-class property.
            if (value == null && typeof(IList).IsAssignableFrom(type))
            {
                return new PropertyDescriptionElvoTraSaveClassList(guid, null, aProperty.Name);
            }
            // What is left is a single nested object, or null when the field holds none.
            var classDescription = value == null ? null : objectToTree(value, aTypeFactory, aCustomSimpleTypes, aExistingDescriptions);
            return new PropertyDescriptionElvoTraSaveClass(guid, classDescription, aProperty.Name);
        }

        /// <summary>
        /// Throws when the value's name is not a declared member. For example, (MyEnum)42 gives the
        /// string "42", and a combined flags value gives "A, B"; neither has a field with that
        /// name.
        /// </summary>
        private static EnumWithElvoTraSaveInformation enumToInformation(Type aEnumType, object aValue)
        {
            var enumAttribute = ElvoTraSaveAttribute.GetFromTypeOrNull(aEnumType);
            var valueAttribute = PersistenceHelper.GetElvoTraSaveAttributeFromEnumValue(aValue);
            if (valueAttribute == null)
            {
                throw new PersistenceSaveException("Enum value has no ElvoTraSaveAttribute: " + aEnumType + "." + aValue);
            }
            return new EnumWithElvoTraSaveInformation(enumAttribute.GUID, valueAttribute.GUID, enumAttribute.Version, aValue.ToString());
        }
    }
}
