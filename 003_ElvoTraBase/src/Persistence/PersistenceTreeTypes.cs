using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base.Persistence
{
    /// <summary>
    /// The enum value GUIDs are kept as given; the same GUID list is used again when the enum list
    /// is loaded.
    /// </summary>
    [Serializable]
    public class EnumListWithElvoTraSaveInformation
    {
        /// <summary>
        /// Null value GUIDs mean the whole list was saved as null, which is different from an empty
        /// list.
        /// </summary>
        public EnumListWithElvoTraSaveInformation(IEnumerable<Guid> aEnumValueGuidsOrNull, Guid aEnumTypeGuid, uint aEnumVersion, string aDisplayName = "Unknown")
        {
            EnumValueGuidListOrNull = aEnumValueGuidsOrNull;
            EnumGuid = aEnumTypeGuid;
            Version = aEnumVersion;
            DisplayName = aDisplayName;
        }


        public Guid EnumGuid { get; }
        public IEnumerable<Guid> EnumValueGuidListOrNull { get; }
        public uint Version { get; }
        public string DisplayName { get; }
    }

    /// <summary>
	/// Information about a saved enum value, identified by the GUID of the enum type and the GUID of the value.
	/// </summary>
	[Serializable]
	public class EnumWithElvoTraSaveInformation
    {
        /// <summary>
        /// The type GUID together with the value GUID identifies the saved value, so renaming an
        /// enum member does not break loading; DisplayName is for display only.
        /// </summary>
        public EnumWithElvoTraSaveInformation(Guid aEnumTypeGuid, Guid aEnumValueGuid, uint aVersion, string aDisplayName = "Unknown")
        {
            EnumGuid = aEnumTypeGuid;
            EnumValueGuid = aEnumValueGuid;
            Version = aVersion;
            DisplayName = aDisplayName;
        }

        public Guid EnumGuid { get; }
        public Guid EnumValueGuid { get; }
        public uint Version { get; }
        public string DisplayName { get; }

        public override string ToString()
        {
            return "EnumWithElvoTraSaveInformation: " + DisplayName;
        }
    }
    

    /// <summary>
    /// Core element of a tree which describes a ElvoTra Object
    /// </summary>
    [Serializable]
    public abstract class PropertyDescriptionBase
    {
        public PropertyDescriptionBase(Guid aPropertyGuid, string aDisplayName)
        {
            PropertyGuid = aPropertyGuid;
            DisplayNameForXML = aDisplayName;
        }

        /// <summary>
        /// The GUID is the key used to match a saved property to a member, and it must be unique
        /// within one class description.
        /// </summary>
        public Guid PropertyGuid { get; }
        public string DisplayNameForXML { get; }
        /// <summary>
        /// If a property was loaded at tree-to-object load time it can not yet be assigned at this property but needs to be temporarily cached. After all properties have been loaded this cached value is set to CompatibleLoadValue.
        /// It is then used to call Load_Compatible() at the default constructed object.
        /// </summary>
        public object CompatibleLoadValue { get; set; }
    }

    /// <summary>
    /// A simple type property should be one of:
    /// <para>- BasicDataTypes types: public types, e.g.: public string myBasicString = "BlaBla";</para> 
    /// <para>- EnumWithElvoTraSaveInformation</para>
    /// <para>- EnumListWithElvoTraSaveInformation</para>
    /// </summary>
    [Serializable]
    public abstract class PropertyDescriptionSimpleTypeBase : PropertyDescriptionBase
    {
        public PropertyDescriptionSimpleTypeBase(Guid aPropertyGuid, Type aSimpleType, string aDisplayName) : base(aPropertyGuid, aDisplayName)
        {
            SimpleType = aSimpleType;
        }

        public Type SimpleType { get; }
        public abstract object Value { get; }

        // must have public access (as well as the constructor) due PersistenceXMLToTree
        public static PropertyDescriptionSimpleTypeBase Create(Type aGenericInnerType, object aValueOrNull, Guid aPropertyGuid, string aDisplayName = "Unknown")
        {
            var type = typeof(PropertyDescriptionSimpleType<>).MakeGenericType(aGenericInnerType);
            var obj = (PropertyDescriptionSimpleTypeBase)Activator.CreateInstance(type, aValueOrNull, aPropertyGuid, aDisplayName);
            if (obj == null)
            {
                throw new Exception("Could not CreateInstance() of type \"" + type.ToString() + "\"");
            }
            return obj;
        }
    }

    [Serializable]
    public class PropertyDescriptionSimpleType<T> : PropertyDescriptionSimpleTypeBase
    {
        public readonly T SimpleValue;

        public PropertyDescriptionSimpleType(T value, Guid propertyGuid, string aDisplayName = "Unknown")
            : base(propertyGuid, typeof(T), aDisplayName)
        {
            SimpleValue = value;
        }

        /// <summary>
        /// Value types are boxed here; callers compare SimpleType, not the runtime type of Value,
        /// to tell enum information apart.
        /// </summary>
        public override object Value => SimpleValue;
    }

    /// <summary>
    /// Property containing a simple pointer to a ElvoTra Save Class
    /// </summary>
    [Serializable]
    public class PropertyDescriptionElvoTraSaveClass: PropertyDescriptionBase
    {
        public readonly SaveClassDescription SaveClassDescriptionOrNull;

        public PropertyDescriptionElvoTraSaveClass(Guid aPropertyGuid, SaveClassDescription aSaveClassDescriptionOrNull, string aDisplayName = "Unknown") :
            base(aPropertyGuid, aDisplayName)
        {
            SaveClassDescriptionOrNull = aSaveClassDescriptionOrNull;
        }
    }

    /// <summary>
    /// Property contains a list with ElvoTra Objects.
    /// </summary>
    [Serializable]
    public class PropertyDescriptionElvoTraSaveClassList : PropertyDescriptionBase
    {
        public readonly IEnumerable<SaveClassDescription> SaveClassDescriptionListOrNull;

        public PropertyDescriptionElvoTraSaveClassList(Guid propertyGuid, IEnumerable<SaveClassDescription> aObjectDescriptionListOrNull, string aDisplayName = "Unknown") :
            base(propertyGuid, aDisplayName)
        {
            SaveClassDescriptionListOrNull = aObjectDescriptionListOrNull;
        }
    }

    /// <summary>
    /// Complete description of a single ElvoTra object.
    /// </summary>
    [Serializable]
    public class SaveClassDescription
    {
        /// <summary>
        /// Both lists are copied with ToList, so later changes to the source sequences are not
        /// seen; a null argument throws here.
        /// </summary>
        public SaveClassDescription(Guid aSaveClassTypeGuid, uint aVersion, IEnumerable<GuidAndVersion> aBaseClassesGuidAndVersionList, IEnumerable<PropertyDescriptionBase> aProperties, string aDisplayNameForXML = "Unknown")
        {
            SaveClassTypeGuid = aSaveClassTypeGuid;
            Version = aVersion;
            BaseClassesGuidAndVersionList = aBaseClassesGuidAndVersionList.ToList();
            Properties = aProperties.ToList();
            DisplayNameForXML = aDisplayNameForXML;
        }

        public Guid SaveClassTypeGuid { get; }
        public uint Version { get; }
        public IEnumerable<GuidAndVersion> BaseClassesGuidAndVersionList { get; }
        public IEnumerable<PropertyDescriptionBase> Properties { get; }
        public string DisplayNameForXML { get; }

        /// <summary>
        /// This text becomes the error message when the class type is not registered, so it
        /// includes the type GUID.
        /// </summary>
        public override string ToString()
        {
            string typeString = SaveClassTypeGuid.ToString();
            return DisplayNameForXML + " - Type: " + typeString + " (" + GetType().Name + ")";
        }
    }
}
