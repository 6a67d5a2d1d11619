/*
 * Loads the search spectra of one database once and hands out that same list until Reset clears
 * it. A second list holds the spectra with their background removed, built for one shape size at a
 * time. GetPreparedSpectra calls GetUnpreparedSpectra first, so asking for prepared spectra also
 * triggers the load. One lock guards both lists and the stored shape size. Callers get the cached
 * list itself rather than a copy, which is what lets ChangeSampleName rename spectra in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Keeps the search spectra of one database in memory: as stored (unprepared) and with the
    /// database preprocessing of the last search applied (prepared). Reset after the database
    /// changed.
    /// </summary>
    public class DatabaseInstanceCache
    {
        private readonly DatabaseInstance databaseInstance;
        private readonly object lockObject = new object();
        private List<EquidistantRamanSpectrum> unprepared;
        private List<EquidistantRamanSpectrum> prepared;
        /// <summary>
        /// The shape size the prepared list was built with. A request with a different size
        /// rebuilds the list, because only one prepared variant is kept.
        /// </summary>
        private int? preparedBackgroundShapeSizeOrNull;

        public DatabaseInstanceCache(DatabaseInstance aDatabaseInstance)
        {
            databaseInstance = aDatabaseInstance;
        }

        /// <summary>
        /// Both lists are cleared under the lock, so a load or preprocessing already running
        /// finishes first. Callers that already hold a list keep the old objects, while the next
        /// Get call loads from the database again.
        /// </summary>
        public void Reset()
        {
            lock (lockObject)
            {
                unprepared = null;
                prepared = null;
            }
        }

        /// <summary>
        /// Empty while the database is not loaded.
        /// </summary>
        public List<EquidistantRamanSpectrum> GetUnpreparedSpectra(IProgress<IProgressReportPercentage> aProgressSteps, IProgress<string> aProgressText, CancellationToken? ct = null)
        {
            lock (lockObject)
            {
                var database = databaseInstance.Database;
                // Nothing is cached while no database is loaded. A database loaded later is picked
                // up without a Reset.
                if (database == null)
                    return new List<EquidistantRamanSpectrum>();

                if (unprepared == null)
                {
                    aProgressText?.Report("Loading Database \"" + databaseInstance.DatabaseName + "\" ...");
                    // The load runs inside the lock, so concurrent callers wait for one load
                    // instead of loading twice. If GetRamanData throws, for example on
                    // cancellation, unprepared stays null and the next call tries again.
                    unprepared = database.GetRamanData(DatabaseSpectrumKind.EquidistantSearchSpectrum, aProgressSteps, ct).Cast<EquidistantRamanSpectrum>().ToList();
                }
                return unprepared;
            }
        }

        /// <summary>
        /// With shape background subtraction chosen, each spectrum has its background removed with
        /// the search's shape size; other preprocessing works on the mapped arrays in the search.
        /// </summary>
        public List<EquidistantRamanSpectrum> GetPreparedSpectra(SearchInformation aSearchInformation, IProgress<IProgressReportPercentage> aProgressSteps, IProgress<string> aProgressText, CancellationToken? ct = null)
        {
            var spectra = GetUnpreparedSpectra(aProgressSteps, aProgressText, ct);
            // A null size means no background subtraction, and the stored spectra are returned as
            // they are. The prepared list is left untouched in that case, so switching back to the
            // same size reuses it.
            int? shapeSizeOrNull = aSearchInformation.UseBackgroundSubtraction ? aSearchInformation.BackgroundSubtractionShapeSize : (int?)null;
            if (shapeSizeOrNull == null)
                return spectra;

            lock (lockObject)
            {
                // For example, with a list built for size 50, a request for 80 rebuilds it, and a
                // later request for 50 rebuilds it again.
                if (prepared == null || preparedBackgroundShapeSizeOrNull != shapeSizeOrNull)
                {
                    aProgressText?.Report("Preprocessing Database \"" + databaseInstance.DatabaseName + "\" ...");
                    var steps = new ProgressReportSteps(spectra.Count, aProgressSteps);
                    // Each iteration writes only its own slot, so the parallel loop keeps the
                    // result in the same order as the stored spectra.
                    var result = new EquidistantRamanSpectrum[spectra.Count];
                    System.Threading.Tasks.Parallel.For(0, spectra.Count, i =>
                    {
                        // The cancellation throws out of Parallel.For, wrapped in an
                        // AggregateException. Because the fields are only assigned after the loop,
                        // the previous prepared list and its size stay as they were.
                        ct?.ThrowIfCancellationRequested();
                        result[i] = DataPreprocessing.RemoveBackground(spectra[i], shapeSizeOrNull.Value);
                        steps.AddToCurrentStep(1);
                    });
                    prepared = result.ToList();
                    // The size is stored together with the list, so both always describe the same
                    // build.
                    preparedBackgroundShapeSizeOrNull = shapeSizeOrNull;
                }
                return prepared;
            }
        }

        /// <summary>
        /// Renames the cached spectra of the sample, so a rename needs no reload.
        /// </summary>
        public void ChangeSampleName(Guid aSampleID, string aSampleName)
        {
            lock (lockObject)
            {
                // Walks both lists, treating a list that is not loaded as empty, and renames every
                // spectrum whose sample ID matches.
                foreach (var spectrum in (unprepared ?? new List<EquidistantRamanSpectrum>()).Concat(prepared ?? new List<EquidistantRamanSpectrum>()))
                {
                    if (spectrum.Identifier.SampleID == aSampleID)
                        spectrum.Caption = aSampleName;
                }
            }
        }

        public EquidistantRamanSpectrum GetUnpreparedSpectrum(DatabaseIdentifier aIdentifier)
        {
            // Passes no progress and no token, so this may run a full database load with no
            // reporting and no way to cancel. Returns null when nothing matches or no database is
            // loaded.
            return GetUnpreparedSpectra(null, null).FirstOrDefault(x => x.Identifier.Equals(aIdentifier));
        }

        public EquidistantRamanSpectrum GetPreparedSpectrum(SearchInformation aSearchInformation, DatabaseIdentifier aIdentifier)
        {
            // Like GetUnpreparedSpectrum, but it may also run the background preprocessing for the
            // search's shape size before the linear search.
            return GetPreparedSpectra(aSearchInformation, null, null).FirstOrDefault(x => x.Identifier.Equals(aIdentifier));
        }
    }
}
