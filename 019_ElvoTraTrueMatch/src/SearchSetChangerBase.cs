/*
 * Filters databases, categories and spectrum names by the entries in UsedDatabaseList, each of
 * which describes one database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    public abstract class SearchSetChangerBase : SearchSet
    {
        public List<DatabaseIDAndCategoriesAndIncludeExcludes> UsedDatabaseList { get; } = new List<DatabaseIDAndCategoriesAndIncludeExcludes>();

        public SearchSetChangerBase(string aCaption) : base(aCaption) { }

        public override bool ContainsDatabase(Guid aDatabaseID)
        {
            return UsedDatabaseList.Any(x => x.DatabaseID == aDatabaseID && x.UseForSearch);
        }

        public override bool ContainsCategory(Guid aDatabaseID, Guid aCategoryID)
        {
            // Unlike the database and name checks, the category check does not require
            // UseForSearch.
            return UsedDatabaseList.Any(x => x.DatabaseID == aDatabaseID && x.UsedCategoryList.Contains(aCategoryID));
        }

        public override bool ContainsName(Guid aDatabaseID, string aSpectrumName)
        {
            // Only the first entry for the database that is used for search counts; without such
            // an entry no name matches.
            var usedDatabase = UsedDatabaseList.FirstOrNull(x => x.DatabaseID == aDatabaseID && x.UseForSearch);
            if (usedDatabase == null)
            {
                return false;
            }

            var includes = usedDatabase.IncludeNames;
            var excludes = usedDatabase.ExcludeNames;

            // Example: with includes ["abc"] and excludes ["old"], the name " abc old " trims to
            // "abc old", matches the include and then the exclude, so the result is false. Empty
            // includes admit every name.
            bool contains = true;
            string aSpectrumNameTrim = aSpectrumName.Trim();
            if (includes.Any())
            {
                contains = includes.Any(x => aSpectrumNameTrim.ContainsIgnoreCase(x.Trim()));
            }

            if (contains)
            {
                contains = !(excludes.Any(x => aSpectrumNameTrim.ContainsIgnoreCase(x.Trim())));
            }
            return contains;
        }
    }
}
