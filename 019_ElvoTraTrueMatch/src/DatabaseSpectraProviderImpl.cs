/*
 * Serves spectra from the configured databases to searches and viewers through
 * IDatabaseSpectraProvider. The search lists walk each loaded database, read its spectra from its
 * cache, either prepared for a search or unprepared, and keep the ones that the first search sets
 * admit by database, category and name, marking which of the first three sets each belongs to. The
 * single-spectrum lookups find the database by the identifier's ID and ask its cache, or for the
 * original spectrum the database itself, adding metadata from the manager's metadata provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public class DatabaseSpectraProviderImpl : IDatabaseSpectraProvider
    {
        #region Fields
        private readonly DatabaseManager databaseManager;
        #endregion

        #region Constructors
        public DatabaseSpectraProviderImpl(DatabaseManager aDatabaseManager)
        {
            databaseManager = aDatabaseManager;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Both counts give 0 when no configuration is loaded; the loaded count includes only
        /// entries whose Database is not null.
        /// </summary>
        public int NumConfiguredDatabases => databaseManager.ConfigurationVM?.Databases.Count() ?? 0;
        public int NumDatabasesUsedForSearch => databaseManager.DatabaseSelection.GetNumberOfDatabasesUsedForSearchInMainSearchSet();
        public int NumLoadedDatabases => databaseManager.ConfigurationVM?.Databases.Count(aDatabase => aDatabase.Database != null) ?? 0;
        #endregion

        #region IDatabaseSpectraProvider
        /// <summary>
        /// Prepared spectra are built with the search settings, and the progress reporters and
        /// token are handed on to each database cache.
        /// </summary>
        List<SetNumberAndRamanData> IDatabaseSpectraProvider.GetAllPreparedSearchSpectra(int aNumSets, SearchInformation aSearchInformation, IProgress<IProgressReportPercentage> aProgressSteps, IProgress<string> aProgressText, CancellationToken? ct)
        {
            return getAllSearchSpectra(true, aNumSets, aSearchInformation, aProgressSteps, aProgressText, ct);
        }

        /// <summary>
        /// Uses only the first search set and unprepared spectra without progress, then drops the
        /// set flags and keeps just the spectra.
        /// </summary>
        List<EquidistantRamanSpectrum> IDatabaseSpectraProvider.GetAllOriginalSearchSpectra()
        {
            return getAllSearchSpectra(false, 1, null, null, null, null).Select(x => x.RamanData).ToList();
        }

        /// <summary>
        /// Only databases that are loaded and named by at least one of the first aNumSets search
        /// sets are read. For example, with aNumSets 3, sets A, B and C, and a database in A and C
        /// only, a spectrum without categories that passes A's name filter but not C's is added
        /// with set1 true and set2 and set3 false.
        /// </summary>
        private List<SetNumberAndRamanData> getAllSearchSpectra(bool aGetPrepared, int aNumSets, SearchInformation aSearchInformation, IProgress<IProgressReportPercentage> aProgressSteps, IProgress<string> aProgressText, CancellationToken? ct)
        {
            var useSearchSets = getSearchSetsToUse(aNumSets);

            var searchDBs = new List<SetNumberAndRamanData>();
            var databases = databaseManager.ConfigurationVM?.Databases
                .Where(x => x.Database != null)
                .ToList() ?? new List<DatabaseInstance>();

            foreach (var db in databases)
            {
                var searchKind = db.Database.DatabaseInfo.DatabaseID;
                var searchSetsWithDB = useSearchSets.Where(x => x.ContainsDatabase(searchKind)).ToList();
                if (!searchSetsWithDB.Any())
                    continue;

                var allData = getAllSpectraOfDB(aGetPrepared, aSearchInformation, aProgressSteps, aProgressText, ct, db);

                foreach (var data in allData)
                {
                    // A spectrum without categories passes every set holding its database;
                    // otherwise a set must contain at least one of its categories for that
                    // database.
                    var noSpecialCategory = !data.SampleCategories.Any();
                    var correctCategory = searchSetsWithDB
                        .Where(x => noSpecialCategory || data.SampleCategories.Any(c => x.ContainsCategory(searchKind, c)))
                        .ToList();

                    var nameFilteredSets = correctCategory.Where(x => x.ContainsName(searchKind, data.Caption)).ToList();
                    if (nameFilteredSets.Any())
                    {
                        // Flags are tied to positions in the list of used sets, so set1 marks the
                        // first set, and a set missing because fewer were used stays false.
                        var set1 = useSearchSets.Count > 0 && nameFilteredSets.Contains(useSearchSets[0]);
                        var set2 = useSearchSets.Count > 1 && nameFilteredSets.Contains(useSearchSets[1]);
                        var set3 = useSearchSets.Count > 2 && nameFilteredSets.Contains(useSearchSets[2]);

                        var filtered = new SetNumberAndRamanData(data, set1, set2, set3);
                        searchDBs.Add(filtered);
                    }
                }
            }

            // Without a licence the result is cut to the first 250 entries, taken in database
            // order and then in the order each cache returned its spectra.
            if (!DatabaseManager.IsTrueMatchLicensed)
                searchDBs = searchDBs.Take(250).ToList();

            return searchDBs;
        }

        private static IEnumerable<EquidistantRamanSpectrum> getAllSpectraOfDB(bool aGetPrepared, SearchInformation aSearchInformation, IProgress<IProgressReportPercentage> aProgressSteps, IProgress<string> aProgressText, CancellationToken? ct, DatabaseInstance aDB)
        {
            return aGetPrepared
                ? aDB.Cache.GetPreparedSpectra(aSearchInformation, aProgressSteps, aProgressText, ct)
                : aDB.Cache.GetUnpreparedSpectra(aProgressSteps, aProgressText, ct);
        }

        /// <summary>
        /// Keeps the first aNumSets sets in the order the selection gives them; asking for more
        /// sets than exist returns all of them.
        /// </summary>
        private List<SearchSet> getSearchSetsToUse(int aNumSets)
        {
            var searchSets = databaseManager.DatabaseSelection.GetSearchSets();
            var useSearchSets = searchSets.Take(aNumSets).ToList();
            return useSearchSets;
        }

        ICollection<EquidistantRamanSpectrum> IDatabaseSpectraProvider.GetUnpreparedSearchSpectraByDatabase(Guid aDatabaseID, IProgress<IProgressReportPercentage> aProgressSteps, IProgress<string> aProgressText, CancellationToken? ct)
        {
            // An empty ID means every configured database, with their spectra joined into one
            // list; with no configuration the result is null.
            if (aDatabaseID == Guid.Empty)
                return databaseManager.ConfigurationVM?.Databases
                    .SelectMany(x => x.Cache.GetUnpreparedSpectra(aProgressSteps, aProgressText, ct))
                    .ToList();

            // A specific ID matches only a loaded database, and when none matches the result is
            // null.
            var database = databaseManager.ConfigurationVM?.Databases.SingleOrNull(x => x.Database != null && x.Database.DatabaseInfo.DatabaseID == aDatabaseID);
            return database?.Cache.GetUnpreparedSpectra(aProgressSteps, null);
        }

        EquidistantRamanSpectrum IDatabaseSpectraProvider.GetUnpreparedSearchSpectrumFromCacheOrDatabaseByIdentifierOrNull(DatabaseIdentifier aIdentifier)
        {
            var database = databaseManager.ConfigurationVM?.GetDatabaseByIDOrNull(aIdentifier.DatabaseID);
            return database?.Cache.GetUnpreparedSpectrum(aIdentifier);
        }

        EquidistantRamanSpectrum IDatabaseSpectraProvider.GetPreparedSearchSpectrumFromCacheOrDatabaseByIdentifierOrNull(SearchInformation aSearchInfo, DatabaseIdentifier aIdentifier)
        {
            var database = databaseManager.ConfigurationVM?.GetDatabaseByIDOrNull(aIdentifier.DatabaseID);
            return database?.Cache.GetPreparedSpectrum(aSearchInfo, aIdentifier);
        }

        /// <summary>
        /// Reads the original spectrum from the database itself, not from the cache, and replaces
        /// its metadata with the provider's keyed values; a null result means no database, no
        /// spectrum or a spectrum of another type.
        /// </summary>
        ArbitrarySpacedRamanSpectrumDB IDatabaseSpectraProvider.GetOriginalSpectrumByIdentifierOrNull(DatabaseIdentifier aIdentifier)
        {
            var database = databaseManager.ConfigurationVM?.GetDatabaseByIDOrNull(aIdentifier.DatabaseID);
            var dbSpectrum = database?.Database?.GetRamanDataByIDOrNull(aIdentifier, DatabaseSpectrumKind.ArbitrarySpacedOriginalSpectrum);
            var arbDB = dbSpectrum as ArbitrarySpacedRamanSpectrumDB;
            if (arbDB != null)
                arbDB.MetaData = databaseManager.MetaDataProvider?.GetMetaDataWithKeysByIdentifier(aIdentifier);
            return arbDB;
        }
        #endregion
    }
}
