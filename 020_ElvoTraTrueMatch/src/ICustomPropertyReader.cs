/*
 * Reads keyed custom properties: key lists, keys with their types, single values typed or as
 * object, or all of them as a dictionary.
 */
using System;
using System.Collections.Generic;

namespace ElvoTra.TrueMatch
{
    public interface ICustomPropertyReader : IGetModifiableInterface<ICustomPropertyModifier>
    {
        ICollection<string> GetPropertyKeys();
        ICollection<Tuple<string, Type>> GetPropertyKeysTypes();
        PropertyType GetProperty<PropertyType>(string Key);
        object GetPropertyAsObject(string Key);
        IDictionary<string, object> GetPropertiesAsObjects();
    }
}
