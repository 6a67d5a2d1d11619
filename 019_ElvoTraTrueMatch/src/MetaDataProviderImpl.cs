/*
 * Collects metadata for a spectrum identified by database ID and sample ID, for display and for
 * the list of known property keys. Each lookup adds the database name, then every property of the
 * sample. The string form also fetches the unprepared spectrum through the manager's spectra
 * provider to add its category names. GetAllMetaDataProperties runs the string form over every
 * spectrum of every database to gather the distinct keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Holds one metadata entry as text; as a list of these, unlike a dictionary, duplicate keys
    /// can coexist.
    /// </summary>
    public struct MetaDataString
    {
        public MetaDataString(string aKey, string aValue)
        {
            Key = aKey;
            Value = aValue;
        }

        public string Key { get; }
        public string Value { get; }
    }

    public class MetaDataProviderImpl : IMetaDataProvider
    {
        private readonly DatabaseManager databaseManager;

        public MetaDataProviderImpl(DatabaseManager aDatabaseManager)
        {
            databaseManager = aDatabaseManager;
        }

        /// <summary>
        /// Entries come in a fixed order: "Database" first when the ID matches a configured
        /// database, then sample properties, then "DB_Category" if any category matches.
        /// </summary>
        List<MetaDataString> IMetaDataProvider.GetMetaDataWithKeysAsStringsAndCategoriesByIdentifier(DatabaseIdentifier aIdentifier)
        {
            var metaData = new List<MetaDataString>();
            if (aIdentifier.DatabaseID != Guid.Empty)
            {
                var database = databaseManager.ConfigurationVM?.GetDatabaseByIDOrNull(aIdentifier.DatabaseID);
                if (database != null)
                    metaData.Add(new MetaDataString("Database", database.DatabaseName));
            }

            if (aIdentifier.SampleID != Guid.Empty)
            {
                var sample = databaseManager.GetSampleByIdentifierOrNull(aIdentifier.DatabaseID, aIdentifier.SampleID);
                if (sample != null)
                {
                    var properties = sample.GetPropertyReader();
                    foreach (var key in properties.GetPropertyKeys())
                    {
                        // Formatting with the invariant culture keeps numbers and dates the same
                        // whatever the user's regional settings.
                        var value = Convert.ToString(properties.GetPropertyAsObject(key), CultureInfo.InvariantCulture);
                        metaData.Add(new MetaDataString(key, value));
                    }
                }
            }

            // The spectrum is needed only for its category IDs; without it, or without a
            // configuration, no category entry is added.
            var databaseSpectrum = databaseManager.DatabaseSpectraProvider?.GetUnpreparedSearchSpectrumFromCacheOrDatabaseByIdentifierOrNull(aIdentifier);
            if (databaseSpectrum != null && databaseManager.ConfigurationVM != null)
                addCategoryMetaDataToList(databaseManager.ConfigurationVM.Databases, metaData, databaseSpectrum);
            return metaData;
        }

        /// <summary>
        /// Same lookup as the string form, but values keep their original types and no categories
        /// are added; Dictionary.Add throws if a sample property key is already present, such as
        /// one named "Database".
        /// </summary>
        Dictionary<string, object> IMetaDataProvider.GetMetaDataWithKeysByIdentifier(DatabaseIdentifier aIdentifier)
        {
            var metaData = new Dictionary<string, object>();

            if (aIdentifier.DatabaseID != Guid.Empty)
            {
                var database = databaseManager.ConfigurationVM?.GetDatabaseByIDOrNull(aIdentifier.DatabaseID);
                if (database != null)
                    metaData.Add("Database", database.DatabaseName);
            }

            if (aIdentifier.SampleID != Guid.Empty)
            {
                var sample = databaseManager.GetSampleByIdentifierOrNull(aIdentifier.DatabaseID, aIdentifier.SampleID);
                if (sample != null)
                {
                    var properties = sample.GetPropertyReader();
                    foreach (var key in properties.GetPropertyKeys())
                    {
                        metaData.Add(key, properties.GetPropertyAsObject(key));
                    }
                }
            }

            return metaData;
        }

        /// <summary>
        /// Checks the categories of every configured database against the spectrum's category IDs
        /// and joins the names of the matches with " | ". The string stays null while nothing
        /// matches, so no "DB_Category" entry is added for a spectrum without matching categories.
        /// </summary>
        private static void addCategoryMetaDataToList(IEnumerable<DatabaseInstance> aDatabases, List<MetaDataString> aMetaData, EquidistantRamanSpectrum aDatabaseSpectrum)
        {
            string allSelectedCategoriesJoinedToString = null;
            foreach (var database in aDatabases)
            {
                foreach (var kvp in database.Categories)
                {
                    if (aDatabaseSpectrum.SampleCategories.Contains(kvp.ID))
                    {
                        allSelectedCategoriesJoinedToString = StringHelper.CombineStrings(" | ", allSelectedCategoriesJoinedToString, kvp.Name);
                    }
                }
            }

            if (allSelectedCategoriesJoinedToString != null)
            {
                aMetaData.Add(new MetaDataString("DB_Category", allSelectedCategoriesJoinedToString));
            }
        }

        /// <summary>
        /// Loads every unprepared spectrum, then builds the string metadata of each to collect
        /// their keys; the hash set keeps each key once, so the list has no duplicates.
        /// </summary>
        List<string> IMetaDataProvider.GetAllMetaDataProperties(IProgress<IProgressReportPercentage> aProgress, CancellationToken ct)
        {
            var allSpectra = databaseManager.DatabaseSpectraProvider?.GetUnpreparedSearchSpectraByDatabase(Guid.Empty, aProgress, null, ct);
            var aKeyList = new HashSet<string>();
            if (allSpectra != null)
            {
                var steps = new ProgressReportSteps(allSpectra.Count, aProgress) { Text = "Getting sample properties ..." };
                allSpectra.ForEach(x =>
                {
                    ((IMetaDataProvider)this).GetMetaDataWithKeysAsStringsAndCategoriesByIdentifier(x.Identifier).Select(t => t.Key).ToList().ForEach(k => aKeyList.Add(k));
                    steps.AddToCurrentStep();
                    // Cancellation is checked after each spectrum, so a cancel stops the loop
                    // through an OperationCanceledException rather than returning a partial list.
                    ct.ThrowIfCancellationRequested();
                });
            }

            return aKeyList.ToList();
        }

        /// <summary>
        /// Gives null both for an empty ID and for an ID that matches no configured database.
        /// </summary>
        string IMetaDataProvider.GetDatabaseNameByIDOrNull(Guid aDatabaseID)
        {
            if (aDatabaseID != Guid.Empty)
            {
                var database = databaseManager.ConfigurationVM?.GetDatabaseByIDOrNull(aDatabaseID);
                if (database != null)
                    return database.DatabaseName;
            }
            return null;
        }
    }
}
