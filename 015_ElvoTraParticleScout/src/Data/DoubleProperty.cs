/*
 * Keeps a particle's numeric measurements keyed by descriptor name, so each name occurs at most
 * once per list. Properties enter through Add or AddProperty, which refuse duplicates with
 * PropertyListException. Lookups by descriptor or by plain name read the same dictionary, and the
 * unit never takes part in matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.ParticleScout.Data
{
    public class PropertyListException : Exception
    {
        public PropertyListException(string message) : base(message)
        {
        }
    }

    public class DoublePropertyList
    {
        private readonly Dictionary<string, DoubleProperty> properties = new Dictionary<string, DoubleProperty>();

        public DoublePropertyList()
        {
            
        }

        /// <summary>
        /// Each element goes through AddProperty, so a list holding two entries with the same name
        /// throws part-way through construction.
        /// </summary>
        public DoublePropertyList(List<DoubleProperty> aPropertyList)
        {
            aPropertyList.ForEach(x=>AddProperty(x));
        }

        public void Add(NameAndUnit aDescription, double aValue)
        {
            AddProperty(new DoubleProperty(aDescription, aValue));
        }

        public void AddProperty(DoubleProperty aProperty)
        {
            // Checking first turns a duplicate into a PropertyListException that carries the name,
            // instead of the dictionary's own exception.
            if(GetPropertyOrNull(aProperty.PropertyDescription) != null)
                throw new PropertyListException("Property with name " + aProperty.PropertyDescription.Name + " already set");
            properties.Add(aProperty.PropertyDescription.Name, aProperty);
        }

        /// <summary>
        /// Only the descriptor's Name is used; a descriptor with another unit finds the same entry.
        /// </summary>
        public DoubleProperty GetPropertyOrNull(NameAndUnit aPropertyDescription)
        {
            properties.TryGetValue(aPropertyDescription.Name, out var prop);
            return prop;
        }

        public DoubleProperty GetPropertyOrNull(string aPropertyName)
        {
            properties.TryGetValue(aPropertyName, out var prop);
            return prop;
        }

        /// <summary>
        /// Returns a new list on each call, in the dictionary's order.
        /// </summary>
        public List<DoubleProperty> GetAllProperties()
        {
            return properties.Values.ToList();
        }

        public List<string> GetAllNames()
        {
            return properties.Select(x => x.Key).ToList();
        }

        /// <summary>
        /// Removal is by name, so a stored property with that name goes even if it is a different
        /// instance; an unknown name does nothing.
        /// </summary>
        public void DeleteProperty(DoubleProperty aProp)
        {
            var name = aProp.PropertyDescription.Name;
            if(properties.ContainsKey(name))
                properties.Remove(name);

        }
    }

    public class DoubleProperty
    {
        public NameAndUnit PropertyDescription { get; }

        public double Value { get; }


        /// <summary>
        /// A blank unit yields a unit-less descriptor, while a blank name still throws in
        /// NameAndUnit.
        /// </summary>
        public DoubleProperty(string aName, string aUnit, double aData)
        {
            if (string.IsNullOrWhiteSpace(aUnit))
                PropertyDescription = new NameAndUnit(aName);
            else
                PropertyDescription = new NameAndUnit(aName, aUnit);
            Value = aData;
        }

        public DoubleProperty(NameAndUnit description, double data)
        {
            PropertyDescription = description;
            Value = data;
        }
    }
}
