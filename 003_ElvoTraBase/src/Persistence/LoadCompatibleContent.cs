using System;
using System.Linq;

namespace ElvoTra.Base.Persistence
{
    /// <summary>
    /// What ILoadCompatible.LoadCompatible sees of an object saved by an older version: the saved
    /// versions of the class and its base classes, and the loaded property values by GUID, also of
    /// properties that the class no longer has.
    /// </summary>
    public class LoadCompatibleContent
    {
        private readonly SaveClassDescription description;

        public LoadCompatibleContent(SaveClassDescription aDescription)
        {
            description = aDescription;
        }

        /// <summary>
        /// The saved version of T, which is the loaded class or one of its base classes.
        /// </summary>
        public uint GetVersion<T>()
        {
            var attribute = ElvoTraSaveAttribute.GetFromTypeOrNull(typeof(T));
            if (attribute == null)
            {
                throw new PersistenceTreeException("Type has no ElvoTraSaveAttribute: " + typeof(T));
            }
            if (attribute.GUID == description.SaveClassTypeGuid)
            {
                return description.Version;
            }
            var baseClass = description.BaseClassesGuidAndVersionList.SingleOrNull(x => x.Guid == attribute.GUID);
            if (baseClass == null)
            {
                throw new PersistenceTreeException("Type not saved in this object: " + typeof(T) + " (" + description + ")");
            }
            return baseClass.Version;
        }

        /// <summary>
        /// The loaded value of the property with that GUID; aDisplayName names it in the error when
        /// the saved object has no such property.
        /// </summary>
        public T GetPropertyObject<T>(string aPropertyGuid, string aDisplayName)
        {
            var guid = new Guid(aPropertyGuid);
            var property = description.Properties.SingleOrNull(x => x.PropertyGuid == guid);
            if (property == null)
            {
                throw new PersistenceTreeException($"Property \"{aDisplayName}\" ({aPropertyGuid}) not found in {description}");
            }
            return (T)property.CompatibleLoadValue;
        }
    }
}
