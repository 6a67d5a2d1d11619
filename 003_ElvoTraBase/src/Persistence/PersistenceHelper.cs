using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ElvoTra.Base.Persistence
{
    public static class PersistenceHelper
    {
        /// <summary>
        /// The ElvoTraSaveAttribute of the enum member that holds aEnumValue, or null.
        /// </summary>
        public static ElvoTraSaveAttribute GetElvoTraSaveAttributeFromEnumValue(object aEnumValue)
        {
            var field = aEnumValue.GetType().GetField(aEnumValue.ToString(), BindingFlags.Public | BindingFlags.Static);
            return field == null ? null : ElvoTraSaveAttribute.GetFromMember(field);
        }

        /// <summary>
        /// The value of aEnumType whose member carries aValueGuid, or null.
        /// </summary>
        public static object GetEnumValueOrNull(Type aEnumType, Guid aValueGuid)
        {
            foreach (var field in aEnumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (ElvoTraSaveAttribute.GetFromMember(field)?.GUID == aValueGuid)
                {
                    return field.GetValue(null);
                }
            }
            return null;
        }

        /// <summary>
        /// GUID and version of aType and of each base class that carries an ElvoTraSaveAttribute,
        /// most derived first; a null type gives an empty list.
        /// </summary>
        public static IEnumerable<GuidAndVersion> GetClassVersionAndGuidListFromTypeWithBaseClasses(Type aType)
        {
            var list = new List<GuidAndVersion>();
            for (var type = aType; type != null; type = type.BaseType)
            {
                var attribute = ElvoTraSaveAttribute.GetFromTypeOrNull(type);
                if (attribute != null)
                {
                    list.Add(new GuidAndVersion(attribute.GUID, attribute.Version));
                }
            }
            return list;
        }

        /// <summary>
        /// The element type of a List&lt;T&gt;, or null for any other type.
        /// </summary>
        public static Type GetGenericListTypeOrNull(Type aType)
        {
            if (aType != null && aType.IsGenericType && aType.GetGenericTypeDefinition() == typeof(List<>))
            {
                return aType.GetGenericArguments()[0];
            }
            return null;
        }

        /// <summary>
        /// Types that the XML converter writes as text: primitives, string, decimal, DateTime,
        /// Guid, enums without their own save GUID, and nullables of these.
        /// </summary>
        public static bool IsSimpleTypeSaveable(Type aType)
        {
            var type = Nullable.GetUnderlyingType(aType) ?? aType;
            if (type.IsEnum)
            {
                return ElvoTraSaveAttribute.GetFromTypeOrNull(type) == null;
            }
            return type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }

        public static bool IsListOfSimpleTypeSaveable(Type aType)
        {
            var elementType = aType != null && aType.IsArray ? aType.GetElementType() : GetGenericListTypeOrNull(aType);
            return elementType != null && (IsSimpleTypeSaveable(elementType) || IsListOfSimpleTypeSaveable(elementType));
        }

        internal static bool IsElvoTraSaveEnum(Type aType) => aType.IsEnum && ElvoTraSaveAttribute.GetFromTypeOrNull(aType) != null;
    }
}
