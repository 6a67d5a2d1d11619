using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{

    #region class EnumConverter
    /// <summary>
    /// A class that
    /// 1. get a description of an enum value,
    /// 2. get an value from a given decription of a designated enum type.
    /// The class is internal, not visual from outside of the projects.
    /// All methods are static.
    /// </summary>
    internal static class EnumConverter
    {
        #region method GetDescriptionFromEnumValue
        /// <summary>
        /// Get description of the designated enum value.
        /// </summary>
        /// <param name="value"> Input enum value</param>
        /// <returns> A description of the enum value if exists.</returns>
        internal static string GetDescriptionFromEnumValue(Enum value)
        {
            // value must be a single named member, since ToString supplies the field name looked
            // up here. DescriptionAttribute allows one per field, so SingleOrDefault never sees
            // two.
            DescriptionAttribute attribute
                = value.GetType()
                .GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false)
                .SingleOrDefault() as DescriptionAttribute;
            // Members without a description fall back to their name.
            return attribute == null ? value.ToString() : attribute.Description;
        }
        #endregion method GetDescriptionFromEnumValue

        #region method GetEnumValueFromDescription
        /// <summary>
        /// Get a value of a designatd enum type with a given description.
        /// </summary>
        /// <typeparam name="T"> A designated enum type where the description was defined.</typeparam>
        /// <param name="description">A description of the H5{NORVOLOR} ENUM data.</param>
        /// <returns> A constant value of the enum type T.</returns>
        /// <exception cref="H5NORVOLORException">
        /// An exception produced when a type T is not an enum type.
        /// </exception>
        internal static T GetEnumValueFromDescription<T>(string description)
        where T : struct
        {
            Type enumType = typeof(T);
            // The struct constraint still admits any value type, so the enum check is made at run
            // time.
            if (!enumType.IsEnum)
                throw new H5NORVOLORException(
                    message: "Enum conversion error",
                    innerException: new ArgumentException(
                        string.Format("Type {0} must be an Enum", enumType.ToString())));

            // The instance field holding the value carries no attribute and drops out.
            var query = from f in enumType.GetFields()
                        from a in f.GetCustomAttributes(typeof(DescriptionAttribute), false)
                        select new { Field = f, Att = a };

            // Matching is exact and case-sensitive. Two members sharing a description make
            // SingleOrDefault throw.
            var result = query.Where(a => ((DescriptionAttribute)a.Att).Description == description).SingleOrDefault();
            // An unknown description yields default(T), the zero value, indistinguishable from a
            // member equal to zero.
            return result == null ? default(T) : (T)result.Field.GetRawConstantValue();
        }
        #endregion method GetEnumValueFromDescription
    }
    #endregion class EnumConverter

    #region class H5NORVOLORException
    public class H5NORVOLORException : Exception
    {
        public H5NORVOLORException(string message, Exception innerException) : base(message, innerException) { }
        public H5NORVOLORException(string message) : base(message) { }
    }
    #endregion class H5NORVOLORException
}
