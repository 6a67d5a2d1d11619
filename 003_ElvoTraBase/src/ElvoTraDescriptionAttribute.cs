/*
 * Attaches readable descriptions to types, enum values and members, and reads them back at run
 * time. Type lookups read the attribute from the type itself. Object lookups find the public field
 * whose name equals the object's ToString text, which is how enum values map to their descriptions
 * and detail texts.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ElvoTra.Base
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
	public class ElvoTraDescriptionAttribute : Attribute
	{
		/// <summary>
		/// Rejects a null, empty or whitespace-only description with ArgumentNullException, so
		/// Description is never blank.
		/// </summary>
		public ElvoTraDescriptionAttribute(string aDescription)
		{
			if (string.IsNullOrWhiteSpace(aDescription))
				throw new ArgumentNullException("aDescription");

			Description = aDescription;
		}

		/// <summary>
		/// Chains to the one-argument constructor, so both texts are checked.
		/// DetailDescriptionOrNull stays null when only that constructor is used.
		/// </summary>
		public ElvoTraDescriptionAttribute(string aDescription, string aDetailDescription)
			: this(aDescription)
		{
			if (string.IsNullOrWhiteSpace(aDetailDescription))
				throw new ArgumentNullException("aDetailDescription");

			DetailDescriptionOrNull = aDetailDescription;
		}

		public string Description { get; private set; }
		public string DetailDescriptionOrNull { get; private set; }

		public static string GetDescriptionOrTypeNameFromType(Type aType)
		{

			var description = Attribute.GetCustomAttribute(aType, typeof(ElvoTraDescriptionAttribute)) as ElvoTraDescriptionAttribute;
			if (description != null)
				return description.Description;

			// Without an attribute, a nullable type is described through its underlying type: int?
			// gives "Nullable<Int32>" unless Int32 itself has a description.
			var underlyingType = Nullable.GetUnderlyingType(aType);
			if (underlyingType != null)
				return "Nullable<" + GetDescriptionOrTypeNameFromType(underlyingType) + ">";

			return aType.Name;
		}

		public static string GetDescriptionOrToString(object aObject)
		{
			var result = GetDescriptionOrNull(aObject);
			return result == null ? aObject.ToString() ?? aObject.GetType().Name : result;
		}

		public static string GetDescriptionOrNull(object aObject)
		{
			var attr = getAttrFromObjectOrNull(aObject);
			return attr == null ? null : attr.Description;
		}

		public static string GetDetailDescriptionOrNull(object aObject)
		{
			var attr = getAttrFromObjectOrNull(aObject);
			return attr == null ? null : attr.DetailDescriptionOrNull;
		}

		private static ElvoTraDescriptionAttribute getAttrFromObjectOrNull(object aObject)
		{
			// For an enum value, ToString yields the member name, such as "Red", and
			// GetField("Red") finds that member; a flags combination like "Red, Blue" matches no
			// field and gives null.
			var s = aObject.ToString();
			if (s == null)
				return null;

			var field = aObject.GetType().GetField(s);
			return field == null ? null : ((IEnumerable<ElvoTraDescriptionAttribute>)
						field.GetCustomAttributes(typeof(ElvoTraDescriptionAttribute), false)).
						FirstOrNull();
		}
	}
}
