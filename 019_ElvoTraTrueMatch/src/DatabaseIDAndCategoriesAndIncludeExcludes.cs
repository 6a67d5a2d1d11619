/*
 * Holds one database's search filter: whether it is used, which category IDs are selected, and
 * name substrings to include or exclude.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.TrueMatch;

namespace ElvoTra.TrueMatch
{
    public class DatabaseIDAndCategoriesAndIncludeExcludes
    {
        public List<Guid> UsedCategoryList { get; } = new List<Guid>();
        public List<string> IncludeNames { get; } = new List<string>();
        public List<string> ExcludeNames { get; } = new List<string>();

        public DatabaseIDAndCategoriesAndIncludeExcludes(Guid aDatabaseID)
        {
            DatabaseID = aDatabaseID;
        }

        public Guid DatabaseID { get; }

        public bool UseForSearch { get; set; } = false;

        /// <summary>
        /// The copy gets its own lists holding the same Guids and strings, so adding to or removing
        /// from the clone's lists leaves this instance unchanged.
        /// </summary>
        public DatabaseIDAndCategoriesAndIncludeExcludes Clone()
        {
            var clone = new DatabaseIDAndCategoriesAndIncludeExcludes(DatabaseID)
            {
                UseForSearch = UseForSearch
            };
            clone.UsedCategoryList.AddRange(UsedCategoryList);
            clone.IncludeNames.AddRange(IncludeNames);
            clone.ExcludeNames.AddRange(ExcludeNames);
            return clone;
        }

        /// <summary>
        /// True only when the database is unused and all three lists are empty.
        /// </summary>
        public bool IsEmpty()
        {
            return !UseForSearch &&
                !UsedCategoryList.Any() &&
                !IncludeNames.Any() &&
                !ExcludeNames.Any();
        }
    }
}
