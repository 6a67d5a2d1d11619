/*
 * Maps the library-membership bitmasks read from the database to sample categories and back, and
 * keeps a per-category spectra count. FillByDatabaseVersion must run first to load the category
 * table; until then every query returns no categories and every built bitmask is 0. The counts are
 * filled separately through SetSpectraCountInCategories and only feed
 * GetCategoriesWithSpectraCountByBitmask.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.TrueMatch;

namespace ElvoTra.STJapanDatabase
{
    /// <summary>
    /// This class allows to translate a bitmask to the list of categories that this bitmask selects from. The bitmask always comes from the database.
    /// </summary>
    public class STJapanSampleCategoryLookupTable : ISTJapanSampleCategoryLookupTable
    {
        /// <summary>
        /// contains the STJapanDatabaseSampleCategories with their respective bitMask, available in this database file
        /// </summary>
        private readonly IDictionary<ulong, STJapanDatabaseSampleCategory> AvailableCategories;

        /// <summary>
        /// How often is the sample type in the database?
        /// </summary>
        private readonly IDictionary<SampleCategory, uint> AvailableSpectraInCategories;

        public STJapanSampleCategoryLookupTable()
        {
            AvailableCategories = new Dictionary<ulong, STJapanDatabaseSampleCategory>();
            AvailableSpectraInCategories = new Dictionary<SampleCategory, uint>();
        }

        void ISTJapanSampleCategoryLookupTable.FillByDatabaseVersion(uint aDBVersion)
        {
            // Only version 1 is known; any other version throws and leaves the table unchanged.
            // Refilling overwrites entries that share a bitmask instead of adding duplicates.
            if (aDBVersion == 1)
            {
                foreach (STJapanDatabaseSampleCategory category in STJapanSampleCategories_Version1.AllSTJapanSampleCategories())
                    AvailableCategories[category.STJapanBitmask] = category;
            }
            else
                throw new System.Exception(string.Format("Unknown STJapan Database Version: {0}", aDBVersion));
        }

        ICollection<SampleCategory> ISTJapanSampleCategoryLookupTable.GetCategoriesByBitmask(ulong aBitmask)
        {
            List<SampleCategory> Categories = new List<SampleCategory>();

            foreach (ulong bitmask in AvailableCategories.Keys)
            {
                // A category is returned only if all of its bits are set in aBitmask: a category
                // with mask 0b0110 matches 0b0111 but not 0b0100.
                if ((bitmask & aBitmask) == bitmask)
                    Categories.Add(AvailableCategories[bitmask]);
            }
            return Categories;
        }

        ICollection<SampleCategoryWithCount> ISTJapanSampleCategoryLookupTable.GetCategoriesWithSpectraCountByBitmask(ulong aBitmask)
        {
            // Categories that have no count entry are reported with 0 spectra.
            return ((ISTJapanSampleCategoryLookupTable)this).GetCategoriesByBitmask(aBitmask)                
                .Select(aCat => AvailableSpectraInCategories.ContainsKey(aCat) ? new SampleCategoryWithCount(aCat, AvailableSpectraInCategories[aCat]) : new SampleCategoryWithCount(aCat, 0))
                .ToList()
                .AsReadOnly();
        }

        void ISTJapanSampleCategoryLookupTable.SetSpectraCountInCategories(IDictionary<SampleCategory, uint> SpectraInCategories)
        {
            // Merges into the existing counts: the given keys are overwritten, all other keys keep
            // their old value.
            SpectraInCategories.ToList().ForEach(kvp => AvailableSpectraInCategories[kvp.Key] = kvp.Value);
        }

        ulong ISTJapanSampleCategoryLookupTable.GetBitmaskByCategoryIds(ICollection<System.Guid> CategoryIds)
        {
            ulong Bitmask = 0;
            foreach (STJapanDatabaseSampleCategory cat in AvailableCategories.Values)
            {
                // IDs that match no loaded category add nothing, so an empty or wholly unknown
                // collection yields 0.
                if (CategoryIds.Contains(cat.CategoryID))
                    Bitmask |= cat.STJapanBitmask;
            }
            return Bitmask;
        }
    }
}
