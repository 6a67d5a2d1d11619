/*
 * Converts single values between objects and the text stored in persistence XML, and resolves
 * saved type names back to types. Writing uses the invariant culture. Reading picks a parser by
 * target type, handling enums, nullable wrappers, GUIDs and DateTime before falling back to
 * Convert.ChangeType.
 */
using System;
using System.Globalization;

namespace ElvoTra.Base.Persistence
{
    public static class PersistenceXMLConverter
    {
        /// <summary>
        /// Type.GetType returns null for a name it can't resolve and throws for malformed names;
        /// both outcomes end in a PersistenceLoadException, so callers get either a type or that
        /// exception.
        /// </summary>
        public static Type GetTypeFromStringOrThrow(string typeAsString)
        {
            Type type;
            try
            {
                type = Type.GetType(typeAsString);
            }
            catch (Exception ex)
            {
                throw new PersistenceLoadException("Type convertion Error: " + typeAsString, ex);
            }

            if (type == null)
            {
                throw new PersistenceLoadException("Can not convert String: " + typeAsString + " to Type");
            }

            return type;
        }

        /// <summary>
        /// The invariant culture keeps numbers and dates independent of machine settings. For
        /// example, 1.5 is written as "1.5", never as "1,5". Null maps to null text. A DateTime is
        /// written in the round-trip form, which keeps its fractional seconds and its kind.
        /// </summary>
        public static string ObjectValueToXMLText(object aValue)
        {
            if (aValue == null)
            {
                return null;
            }

            if (aValue is DateTime)
                return ((DateTime)aValue).ToString("o", CultureInfo.InvariantCulture);

            if (aValue is IFormattable)
                return ((IFormattable)aValue).ToString(null, CultureInfo.InvariantCulture);

            if (aValue is IConvertible)
                return ((IConvertible)aValue).ToString(CultureInfo.InvariantCulture);

            return aValue.ToString();
        }

        public static object XMLTextToObjectValue(string aText, Type aType)
        {
            // Null unless aType is Nullable<X>, in which case it holds X; for int? it is int.
            Type type2 = Nullable.GetUnderlyingType(aType);

            // Enum names are parsed case-sensitively, and parse errors propagate as Enum.Parse
            // throws them.
            if (aType.IsEnum)
            {
                return Enum.Parse(aType, aText);
            }

            if (type2 != null)
            {
                // Null or empty text means a null nullable: "" with int? gives null, "42" gives a
                // boxed 42. Failures in this branch are not wrapped in PersistenceLoadException,
                // unlike the conversions further down.
                if (string.IsNullOrEmpty(aText))
                {
                    return null;
                }
                else
                {
                    if (type2.IsEnum)
                    {
                        return Enum.Parse(type2, aText);
                    }
                    else if (type2 == typeof(Guid))
                    {
                        return new Guid(aText);
                    }
                    else if (type2 == typeof(DateTime))
                    {
                        return DateTime.Parse(aText, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                    }
                    else
                    {
                        return Convert.ChangeType(aText, type2, CultureInfo.InvariantCulture);
                    }
                }
            }


            // Guid doesn't implement IConvertible, so Convert.ChangeType can't produce it; its
            // constructor parses the text instead, outside the wrapping try.
            if (aType == typeof(Guid))
            {
                return new Guid(aText);
            }

            try
            {
                // The round-trip kind keeps a saved UTC or local time as it was written.
                if (aType == typeof(DateTime))
                {
                    return DateTime.Parse(aText, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
                // Example: "1.5" with double gives 1.5 whatever the machine's decimal separator
                // is.
                return Convert.ChangeType(aText, aType, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                throw new PersistenceLoadException("PersistenceXML:XMLTextToObjectValue() - Can not convert Type: " + aType?.ToString(), ex);
            }
        }
    }
}
