/*
 * Names a material, optionally with the database search result it came from. A null, empty or
 * whitespace name is rejected.
 */
using System;

namespace ElvoTra.ParticleScout.Data
{
    public class Material
    {
        public Material(string aName, DatabaseSearchResult aDatabaseSearchResult = null)
        {
            if (string.IsNullOrWhiteSpace(aName))
            {
                throw new ArgumentException(nameof(aName));
            }

            Name = aName;
            DatabaseSearchResult = aDatabaseSearchResult;
        }

        public string Name { get; }
        /// <summary>
        /// Null when the material was created without a search result.
        /// </summary>
        public DatabaseSearchResult DatabaseSearchResult { get; }

        public override string ToString()
        {
            return $"Material: {Name}";
        }
    }
}
