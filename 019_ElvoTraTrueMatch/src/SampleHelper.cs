/*
 * Creates database samples from search spectra and attaches spectra to existing or new samples.
 * Each original spectrum is first preprocessed and cropped into an equidistant search spectrum by
 * CreateSearchSpectrumOrThrow, and only then is a sample created, so a failed or cancelled build
 * of the first spectrum adds nothing. AddSpectrumToSample stores the search and original spectra
 * under one shared new ID, reloads the sample entry and merges the original's metadata into the
 * sample properties. Differing property values are only overwritten if the user agrees. The dialog
 * helpers pick a new or the selected sample and ask for a name, signalling cancel by
 * OperationCanceledException or a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public static class SampleHelper
    {
        internal static void CreateSampleWithSearchSpectra(IEnumerable<SearchSpectrum> aSpectra, DatabaseAddOptionsVM aAddOptionsVM, DatabaseInstance aDatabaseInstance)
        {
            // An empty sequence makes First throw InvalidOperationException before any sample
            // exists; the sample takes the first spectrum's caption.
            var sampleName = aSpectra.First().Caption;
            SampleEntry modifier = null; // additional spectra may be added to the new sample
            bool addProperties = true;

            foreach (var userData in aSpectra)
            {
                var originalSpecDB = userData.OriginalSpectrumArbitrarySpaced;
                // The sample is created only once the first search spectrum is built; a throw for a
                // later spectrum leaves the sample with the spectra added so far.
                var searchSpectrum = CreateSearchSpectrumOrThrow(originalSpecDB, aAddOptionsVM); // this may throw => user cancel
                if (modifier == null)
                    modifier = new SampleEntry(createSample(sampleName, aDatabaseInstance));

                AddSpectrumToSample(originalSpecDB, searchSpectrum, modifier, addProperties);
                // Later spectra skip the property merge, so the sample's properties come only from
                // the first spectrum's metadata and the overwrite dialog appears at most once.
                addProperties = false;
            }
        }

        public static void CreateSampleWithSearchSpectrum(SearchSpectrum aUserData, DatabaseAddOptionsVM aAddOptionsVM, DatabaseInstance aDatabaseInstance)
        {
            var originalSpecDB = aUserData.OriginalSpectrumArbitrarySpaced;

            // The search spectrum is built before the sample is created, so a throw here leaves
            // the database unchanged.
            var searchSpectrum = CreateSearchSpectrumOrThrow(originalSpecDB, aAddOptionsVM); // this may throw => user cancel

            var sampleModifier = createSample(aUserData.Caption, aDatabaseInstance);

            AddSpectrumToSample(originalSpecDB, searchSpectrum, new SampleEntry(sampleModifier));
        }

        /// <summary>
        /// Samples are keyed by a fresh Guid, so the display name may repeat; a blank or whitespace
        /// name becomes "New Sample".
        /// </summary>
        private static IModifiableRamanDatabaseSample createSample(string aSampleName, DatabaseInstance aDatabaseInstance)
        {
            if (string.IsNullOrWhiteSpace(aSampleName))
                aSampleName = "New Sample";

            var newSampleName = Guid.NewGuid();
            var sampleModifier = aDatabaseInstance.Database.GetModifiableInterface().AddSample(newSampleName, aSampleName);
            Logger.Log("Added new Sample \"" + aSampleName + "\" to Database \"" + aDatabaseInstance.DatabaseName + "\"", LogLevel.Info);
            return sampleModifier;
        }

        public static bool SampleNameExistsAndUserCancels(List<string> aExistingSampleNames, SearchSpectra aSearchSpectra)
        {
            // Every caption is compared case-insensitively with every existing name; with no match
            // no dialog is shown and the result is false, otherwise true only when the user
            // declines.
            bool sampleExists = aSearchSpectra.SearchSpectrumList.Any(aNew => aExistingSampleNames.Any(x => aNew.Caption.EqualsIgnoreCase(x)));
            if (sampleExists && DialogHelper.ShowYesNo("At least one sample name already exists.\n" +
                                                       "New Samples with the same name will be created.\n\n" +
                                                       "Continue anyway ?").IsNoOrCancel())
            {
                return true;
            }
            return false;
        }

        public static void AddSpectrumToSample(ArbitrarySpacedRamanSpectrumDB aOriginalSpectrum, EquidistantRamanSpectrum aSearchSpectrum, SampleEntry aSampleEntry, bool aAddProperties = true)
        {
            var sampleModifier = aSampleEntry.RamanDatabaseSample.GetModifiableInterface();

            // The search spectrum gets the new ID first and the original copies it, so both stored
            // entries carry the same SpectrumID and stay linked.
            aSearchSpectrum.Identifier.SpectrumID = Guid.NewGuid();
            aOriginalSpectrum.Identifier.SpectrumID = aSearchSpectrum.Identifier.SpectrumID;

            sampleModifier.AddSpectralData(aSearchSpectrum, DatabaseSpectrumKind.EquidistantSearchSpectrum);
            sampleModifier.AddSpectralData(aOriginalSpectrum, DatabaseSpectrumKind.ArbitrarySpacedOriginalSpectrum);
            aSampleEntry.LoadDatabaseSpectra(); // make sure to reload SpectrumEntries so that Sample accepts new properties

            if (aAddProperties)
                addPropertiesToSampleAskUserToOverwrite(sampleModifier, (Dictionary<string, object>)aOriginalSpectrum.MetaData);
        }

        private static void addPropertiesToSampleAskUserToOverwrite(IModifiableRamanDatabaseSample aSampleModifier, Dictionary<string, object> aMetaData)
        {
            var modifier = aSampleModifier.GetPropertyModifier();
            if (aMetaData != null && aMetaData.Count > 0)
            {
                var overwriteDuplicates = true;
                var existingList = new Dictionary<string, object>();

                // Snapshot of all current properties, used to detect conflicts before any value is
                // written.
                modifier.GetPropertyKeys().ForEach(x => existingList.Add(x, modifier.GetPropertyAsObject(x)));

                // Duplicates are existing properties whose trimmed key matches a metadata key
                // ignoring case but whose value differs; equal values are not duplicates and raise
                // no dialog.
                var duplicates = existingList.Where(x => aMetaData.Any(y => y.Key.Trim().EqualsIgnoreCase(x.Key.Trim()) && !y.Value.Equals(x.Value))).ToList();

                if (duplicates.Count > 0)
                {
                    if (DialogHelper.ShowYesNo("The following sample properties already exist in selected Sample:\n\n" +
                                               duplicates.Select(x => x.Key).StringListToString() +
                                               "\n\nDo you want to overwrite those properties ?").IsNoOrCancel())
                        overwriteDuplicates = false;
                }

                foreach (var aMeta in aMetaData)
                {
                    // Example: existing "Laser"=785 and metadata "laser "=532 is a duplicate,
                    // skipped if the user said no; a new key such as "Operator" is written either
                    // way.
                    if (!duplicates.Any(x => x.Key.Trim().EqualsIgnoreCase(aMeta.Key.Trim())) || overwriteDuplicates)
                        modifier.SetProperty(aMeta.Key, aMeta.Value);
                }
            }
            // Runs even when metadata is null or empty, so the modifier is committed in every
            // case.
            modifier.CommitChanges();
        }

        public static EquidistantRamanSpectrum CreateSearchSpectrumOrThrow(ArbitrarySpacedRamanSpectrumDB aOriginalSpectrum, DatabaseAddOptionsVM addOptionsVM)
        {
            // Without any mask range there is nothing to crop to, which is treated as too little
            // data.
            if (!addOptionsVM.AddMaskVM.Mask.Ranges.Any())
                throw new DataPreprocessing.RangeTooSmallException(); // not enough data

            // Only the first mask range is used; further ranges are ignored here.
            var crop = addOptionsVM.AddMaskVM.Mask.Ranges[0];
            var searchSpectrum = DataPreprocessing.CropDataOrThrow(PreprocessingCache.CalculateWithoutConsiderOptimize(addOptionsVM, aOriginalSpectrum), crop);
            // A cropped spectrum of 3 or fewer points is rejected; 4 points passes.
            if (searchSpectrum.NumValues < 4)
                throw new DataPreprocessing.RangeTooSmallException(); // not enough data

            return searchSpectrum;
        }

        /// <summary>
        /// With no selected sample the user is asked only for a name; with one, a
        /// New/Existing/Cancel dialog preselecting New decides first. Every cancel surfaces as
        /// OperationCanceledException, so callers get a SampleEntry or an exception, never null.
        /// </summary>
        public static SampleEntry CreateNewSampleOrSelectedAskUserOrThrow(SampleEntry aSelectedSampleOrNull, List<string> aExistingSampleNames, SearchSpectra aSearchSpectra, DatabaseInstance aDatabaseInstance)
        {
            if (aSelectedSampleOrNull != null)
            {
                var newSample = new ElvoTraDialogResult("New Sample");
                var existingSample = new ElvoTraDialogResult("Existing Sample");
                var results = new ElvoTraDialogResults(newSample, existingSample, ElvoTraDialogResult.Cancel)
                {
                    PreSelectedResult = newSample
                };

                ElvoTraDialogResult resSample = DialogHelper.ShowMessageBox("Create New Sample or add to the selected Sample \"" + aSelectedSampleOrNull.SampleName + "\" ?", "Add Spectrum", results);
                if (resSample.IsNoOrCancel())
                    throw new OperationCanceledException();

                if (resSample == existingSample)
                    return aSelectedSampleOrNull;

                if (resSample == newSample)
                {
                    var sampleModifier = createNewSampleAskUserOrNull(aSearchSpectra.SelectedSearchSpectrumOrNull.Caption, aExistingSampleNames, aDatabaseInstance);
                    if (sampleModifier == null)
                        throw new OperationCanceledException();

                    return new SampleEntry(sampleModifier);
                }

                // Reached only if the dialog returns a result other than the three offered.
                throw new Exception("Message Box Result not handled");
            }

            var sample = createNewSampleAskUserOrNull(aSearchSpectra.SelectedSearchSpectrumOrNull.Caption, aExistingSampleNames, aDatabaseInstance);
            if (sample == null)
                throw new OperationCanceledException();

            return new SampleEntry(sample);
        }

        private static IModifiableRamanDatabaseSample createNewSampleAskUserOrNull(string aSampleNameOrNull, List<string> aExistingSampleNames, DatabaseInstance aDatabaseInstance)
        {
            if (string.IsNullOrWhiteSpace(aSampleNameOrNull))
                aSampleNameOrNull = "New Sample";

            // Repeats the prompt, prefilled with the last entry, while the name matches an
            // existing one case-insensitively and the user chooses Cancel on the warning. Example:
            // existing "Quartz", entry "quartz", Cancel asks again and OK creates a second
            // "quartz". A null from the prompt means the user cancelled.
            do
            {
                aSampleNameOrNull = GetUserOptions.GetStringFromUserReaskIfEmpty("Please enter a new Sample Name:", "Sample Name", aSampleNameOrNull);
                if (aSampleNameOrNull == null)
                    return null; // cancel
            } while (aExistingSampleNames.Any(x => x.EqualsIgnoreCase(aSampleNameOrNull)) &&
                     DialogHelper.ShowOKCancel("Sample with this name already exists. Create anyway ?", "Sample exists") == ElvoTraDialogResult.Cancel);

            var sampleModifier = createSample(aSampleNameOrNull, aDatabaseInstance);
            return sampleModifier;
        }
    }
}
