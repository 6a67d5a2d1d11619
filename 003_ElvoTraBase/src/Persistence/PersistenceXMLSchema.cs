using System;

namespace ElvoTra.Base.Persistence
{
    /// <summary>
    /// Collects the fixed element and attribute names and the schema version that
    /// PersistenceXMLSaver writes, so the XML layout is defined in one place. Changing a value
    /// changes the names used in newly written files.
    /// </summary>
    public static class PersistenceXMLSchema
    {
        /// <summary>
        /// Written as the SchemaVersion attribute of the root element, next to the running program
        /// version.
        /// </summary>
        public static readonly string SchemaVersion = "0.3";

        public static readonly string SchemaVersionString = "SchemaVersion";
        public static readonly string ElvoTraVersionString = "ElvoTraVersion";

        public static readonly string RootNodeName = "ElvoTraXMLFile";
        /// <summary>
        /// A fully written object is a Class element. A null reference becomes an empty ClassNull
        /// element, and a repeated one becomes a ClassLink whose ObjectID names the earlier Class.
        /// </summary>
        public static readonly string ElvoTraSaveClassDescriptionString = "Class";
        public static readonly string ElvoTraSaveClassDescriptionNullString = "ClassNull";
        public static readonly string ElvoTraSaveClassDescriptionLinkString = "ClassLink";
        public static readonly string TypeGuidString = "TypeGuid";
        public static readonly string DisplayNameString = "DisplayName";
        /// <summary>
        /// Written as an attribute with an empty value; its presence alone marks a null value or
        /// list.
        /// </summary>
        public static readonly string NullValueString = "NullValue";
        public static readonly string VersionString = "Version";
        public static readonly string ObjectIDString = "ObjectID";
        public static readonly string TypeAndVersionString = "TypeAndVersion";
        public static readonly string PropertiesString = "Properties";
        public static readonly string BaseTypesString = "BaseTypes";

        /// <summary>
        /// Element names for the property kinds. The saver picks one from the property description
        /// type and, for simple properties, from the value type.
        /// </summary>
        public static readonly string PropertyDescriptionElvoTraSaveClassString = "PropClass";
        public static readonly string PropertyDescriptionElvoTraSaveClassListString = "PropClassList";
        public static readonly string PropertyDescriptionSimpleTypeString = "PropSimple";
        public static readonly string PropertyDescriptionSimpleTypeEnumString = "PropEnum";
        public static readonly string PropertyDescriptionSimpleTypeEnumListString = "PropEnumList";
        public static readonly string PropertyDescriptionSimpleTypeListString = "PropSimpleList";
        public static readonly string PropertyGuidString = "PropertyGuid";
        public static readonly string ValueString = "Value";
        public static readonly string TypeString = "Type";
        public static readonly string EnumDisplayNameString = "EnumDisplayName";
        public static readonly string EnumVersionString = "EnumVersion";
        public static readonly string ListItemString = "Item";
    }
}
