/*
 * Exports search results in three ways. SaveAllResultsToASCIITableFile writes a
 * semicolon-separated table with one header row and one row per search spectrum. It counts, before
 * any rows are built, the largest sub-item count at each hit position, so that all rows line up.
 * Rows are then built in parallel into an array indexed by spectrum, and a header string guarded
 * by a lock grows as new hit positions appear. CopyOriginalToClipboard copies the stored original
 * spectra of marked results. CopyDemixesToClipboard, used after a Demix search, fits each marked
 * database spectrum as a linear combination of the background-subtracted search spectra and copies
 * the fitted results to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ElvoTra.Base;
using ElvoTra.TrueMatch;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public static class ExportResults
    {
        public static void SaveAllResultsToASCIITableFile(List<SearchSpectrumVM> aSpectrumVMs)
        {
            // An empty list also ends here, because Any is false, so no file dialog is shown when
            // there is nothing to export.
            if (aSpectrumVMs.Any(x => x.HasSearchResults) == false)
            {
                DialogHelper.ShowWarning("No results or search spectrum.", "ElvoTra Warning", null);
                return;
            }

            Logger.LogWithCall();

            string filter = "CSV File|*.csv|Text File|*.txt|All Files|*.*";

            // A null file name means the dialog was cancelled, and the method then exits without
            // writing.
            string fileName = SaveFileDialog.ShowAndGetFileNameOrNull("Export ASCII", filter, null, null, Application.Current.MainWindow);

            if (fileName == null)
                return;

            // The header starts with a single column, and the hit columns are appended during the
            // parallel loop. currentResultCount holds how many hit positions the header already
            // covers, and both values are shared across threads under captionLock.
            var caption = "Search Spectrum Name;";
            var currentResultCount = 0;
            var captionLock = new object();

            // Largest number of sub-items found at each top-level hit position over all spectra.
            var maxSubItemCounts = new List<int>();
            // Only top-level hits advance position, so sub-items in SearchResults never take a
            // slot of their own. Example: spectrum A has top-level hits with sub-item counts 2 and
            // 0, and spectrum B has 1, 3 and 0. This gives maxSubItemCounts of 2, 3 and 0. The
            // list is filled before the parallel loop, so header widths and row padding use the
            // same numbers whichever thread runs first.
            foreach (var countSpectrumVM in aSpectrumVMs)
            {
                if (!countSpectrumVM.HasSearchResults)
                    continue;
                var position = 0;
                for (var i = 0; i < countSpectrumVM.SearchResults.Count; i++)
                {
                    var countResult = countSpectrumVM.SearchResults[i];
                    if (countResult.IsSubItem)
                        continue;
                    var subItemCount = countResult.IsParent ? countResult.SubItems.Count : 0;
                    if (position == maxSubItemCounts.Count)
                        maxSubItemCounts.Add(subItemCount);
                    else
                        maxSubItemCounts[position] = Math.Max(maxSubItemCounts[position], subItemCount);
                    position++;
                }
            }

            // Each row is stored at its spectrum's index, so the file keeps the input order even
            // though the rows finish in any order.
            var results = new string[aSpectrumVMs.Count];

            ProgressHelper.ShowRunTask("Exporting to ASCII Table ...", aProgress =>
            {
                var steps = new ProgressReportSteps(aSpectrumVMs.Count, aProgress.Percentage);

                Parallel.For(0, aSpectrumVMs.Count, new ParallelOptions { MaxDegreeOfParallelism = ProcessHelper.DefaultMaxDegreeOfParallelism }, aParallelForIndex =>
                   {
                       var spectrumVM = aSpectrumVMs[aParallelForIndex];

                       // The step is counted before the results check, so spectra without results
                       // still move the progress bar on.
                       steps.AddToCurrentStep();

                       if (!spectrumVM.HasSearchResults)
                       {
                           // Returning here leaves results at this index null, and the loop after
                           // the export fills that slot.
                           return;
                       }

                       var resultString = "";
                       resultString += spectrumVM.Caption.Replace(";", "") + ";";

                       var resultCount = 0;
                       for (var i = 0; i < spectrumVM.SearchResults.Count; i++)
                       {
                           var searchResult = spectrumVM.SearchResults[i];
                           if (searchResult.IsSubItem)
                           {
                               continue;
                           }
                           // A thread at hit position n has already passed positions 0 to n-1, and
                           // each of those pushed currentResultCount to at least its own index
                           // plus one. So at most one position is added per check, and header
                           // groups are appended in position order. Whichever thread first reaches
                           // a new position adds its HQI, name and IsMarked columns, plus one
                           // Percentage/Component pair for each entry in maxSubItemCounts.
                           lock (captionLock)
                           {
                               if (resultCount + 1 > currentResultCount)
                               {
                                   currentResultCount++;
                                   caption += "HQI " + currentResultCount.ToString() + ";Found Spectrum Name " + currentResultCount.ToString() + ";IsMarked;";
                                   // Component columns are added for the largest number of
                                   // sub-items any spectrum has at this hit position; rows with
                                   // fewer sub-items are padded with empty columns.
                                   if (maxSubItemCounts[resultCount] > 0)
                                   {
                                       for (var j = 0; j < maxSubItemCounts[resultCount]; j++)
                                       {
                                           caption = caption + "Percentage " + (j + 1) + " of " + currentResultCount + ";Component Name " + (j + 1) + " of " + currentResultCount + ";";
                                       }
                                   }
                               }
                           }
                           var isMarked = "no";
                           if (searchResult.IsMarked)
                           {
                               isMarked = "yes";
                           }

                           // HQI is written with two decimals, so 87.456 becomes "87.46".
                           var hqi = searchResult.BetterHQI.ToStringInvariant("F2");

                           // Semicolons are removed from captions so that a name cannot add extra
                           // columns to the row.
                           resultString = resultString + hqi + ";" + searchResult.Caption.Replace(";", "") + ";" + isMarked + ";";
                           if (searchResult.IsParent)
                           {
                               for (var j = 0; j < searchResult.SubItems.Count; j++)
                               {
                                   var subResult = searchResult.SubItems[j];
                                   resultString = resultString + subResult.MultiComponentPercentage.ToStringInvariant("F2") + ";" + subResult.Caption.Replace(";", "") + ";";
                               }
                           }
                           // Padding starts after the sub-items already written. Example:
                           // maxSubItemCounts is 3 at this position and the hit has one sub-item,
                           // so j runs 1 and 2 and two empty pairs are added. A hit that is not a
                           // parent starts at 0 and is padded with every pair.
                           for (var j = searchResult.IsParent ? searchResult.SubItems.Count : 0; j < maxSubItemCounts[resultCount]; j++)
                           {
                               resultString = resultString + ";;";
                           }
                           resultCount++;
                       }

                       results[aParallelForIndex] = resultString;
                   });
            });

            // Spectra that were skipped get a row made of their caption only, with no separator.
            for (var i = 0; i < aSpectrumVMs.Count; i++)
            {
                if (results[i] == null)
                {
                    results[i] = aSpectrumVMs[i].Caption;
                }
            }

            // Only the writing step is wrapped, and its exceptions go to FileExceptionHandler,
            // which either shows them or rethrows them.
            try
            {
                ProgressHelper.ShowRunTask("Writing File ...", aProgress =>
                {
                    using (var fileStream = new StreamWriter(fileName))
                    {
                        // AutoFlush sends each line to the file as it is written, while the step
                        // counter tracks the rows.
                        fileStream.AutoFlush = true;
                        var step = new ProgressReportSteps(results.Length, aProgress.Percentage);
                        fileStream.WriteLine(caption);
                        foreach (var r in results)
                        {
                            fileStream.WriteLine(r);
                            step.AddToCurrentStep();
                        }
                    }
                });
            }
            catch (Exception exc)
            {
                FileExceptionHandler.HandleAndShowFileExceptionOrRethrow(exc, "Error accessing file");
            }
        }

        public static void CopyOriginalToClipboard(IDatabaseSpectraProvider aDatabaseSpectraProvider, List<SearchResultVM> aMarkedResultsToExport)
        {
            Logger.LogWithCall();

            // Each marked result is looked up by its DatabaseResultID, and results without an
            // original spectrum are counted rather than stopping the export.
            var databaseIdentifiers = aMarkedResultsToExport.Select(x => x.DatabaseResultID).ToList();

            var databaseSpectra = new List<ArbitrarySpacedRamanSpectrumDB>();

            var numberNotFound = 0;
            var numberFound = 0;

            foreach (var databaseIdentifier in databaseIdentifiers)
            {
                var spectrum = aDatabaseSpectraProvider.GetOriginalSpectrumByIdentifierOrNull(databaseIdentifier);

                if (spectrum != null)
                {
                    databaseSpectra.Add(spectrum);
                    numberFound++;
                }
                else
                {
                    numberNotFound++;
                }
            }

            // Any spectra that were found are copied even when some are missing. The note then
            // gives the missing count, for example "2 of 5".
            if (databaseSpectra.Count > 0)
            {
                ExportRamanData.ExportToClipboard(databaseSpectra.Select(x => ArbitrarySpacedHelper.ToArbitrarySpacedNonDB(x)).ToArray(), false);
                if (numberNotFound > 0)
                {
                    DialogHelper.ShowInformation("\n\nWarning: " + numberNotFound + " of " + databaseIdentifiers.Count + " have no original spectrum in the database", "ElvoTra Information", null);
                }
            }
            else
            {
                // These two warnings tell an empty selection apart from a selection where every
                // lookup failed.
                if (databaseIdentifiers.Count == 0)
                {
                    ShowNoResultsMarkedWarning();
                }
                else
                {
                    DialogHelper.ShowWarning("No Original Spectrum available for selected Results !", "ElvoTra Warning", null);
                }
            }
        }

        public static void ShowNoResultsMarkedWarning()
        {
            DialogHelper.ShowWarning("No result selected or marked.\n\nSelect a single result or mark multiple using the flag or the space bar key.", "ElvoTra Warning", null);
        }

        public static void CopyDemixesToClipboard(IDatabaseSpectraProvider aDatabaseSpectraProvider, SearchSpectra aSearchSpectra, SearchInformation aLastSearchInfo, DatabaseSearchOptionsVM aSearchOptionsVM)
        {
            if (aLastSearchInfo.SearchKind != SearchKind.Demix)
            {
                DialogHelper.ShowWarning("Only works with results of the Combination-Search", "ElvoTra Warning", null);
                return;
            }

            // Every search spectrum needs its arbitrary-spaced original, because the
            // X-transformation check and the background preparation below both read it.
            if (aSearchSpectra.SearchSpectrumList.Any(x => (x.OriginalSpectrumArbitrarySpaced == null)))
            {
                DialogHelper.ShowWarning("Demixing only works with Spectra from ElvoTra Software !", "ElvoTra Warning", null);
                return;
            }

            // The first search spectrum is the reference, and every other one must have an equal
            // X-transformation to it.
            var originalXTransformation = aSearchSpectra.SearchSpectrumList[0].OriginalSpectrumArbitrarySpaced;


            for (var i = 1; i < aSearchSpectra.SearchSpectrumList.Count; i++)
            {
                var currentXTransformation = aSearchSpectra.SearchSpectrumList[i].OriginalSpectrumArbitrarySpaced;

                if (!ArbitrarySpacedHelper.HasEqualXTransformation(originalXTransformation, currentXTransformation))
                {
                    DialogHelper.ShowWarning("Demixing only works with Spectra from the same measurement / using an equal X-Transformation !", "ElvoTra Warning", null);
                    return;
                }
            }

            var markedResults = aSearchSpectra.MarkedResultsHelper.MarkedOrSelectedResults;

            if (markedResults.Count == 0)
            {
                ShowNoResultsMarkedWarning();
                return;
            }

            // Each marked result is paired with its unprepared database spectrum. Unlike
            // CopyOriginalToClipboard, a single missing spectrum cancels the whole export.
            var resultsAndDatabaseSpectra = markedResults.Select(x => 
                new Tuple<SearchResultVM, EquidistantRamanSpectrum>(x, aDatabaseSpectraProvider.GetUnpreparedSearchSpectrumFromCacheOrDatabaseByIdentifierOrNull(x.DatabaseResultID))).ToList();

            if (resultsAndDatabaseSpectra.Any(x => x.Item2 == null))
            {
                DialogHelper.ShowWarning("Database Spectrum not found for selected result(s).", "ElvoTra Warning", null);
                return;
            }

            var resultSpectra = new List<ArbitrarySpacedRamanSpectrumDB>();

            var prepaerdSearchSpectraList = new List<EquidistantRamanSpectrum>();

            // Each search spectrum is made equidistant and then background-subtracted by
            // RollingCircleSubtraction. The radius comes from the search options and is passed
            // together with the spectrum's X step. The resulting Y data is then stored in a clone.
            for (var i = 0; i < aSearchSpectra.SearchSpectrumList.ToList().Select(x => x).Count(); i++)
            {
                var current = aSearchSpectra.SearchSpectrumList[i];
                var currentPrepaered = ArbitrarySpacedHelper.CreateEquidistantRamanSpectrum(current.OriginalSpectrumArbitrarySpaced);

                var yData = RollingCircleSubtraction.CalculateByWavenumberRadius(
                    currentPrepaered.YData, aSearchOptionsVM.BackgroundSubtractionShapeSize.Value, currentPrepaered.TransWavenumbers.StepX, true);

                currentPrepaered = EquidistantHelper.Clone(currentPrepaered, yData);

                prepaerdSearchSpectraList.Add(currentPrepaered);
            }

            // The wavenumber axis of the first prepared spectrum is the full-range grid that the
            // solver extrapolates onto.
            var xDataWavenumbers = EquidistantHelper.GetXDataWavenumbers(prepaerdSearchSpectraList[0]);


            foreach (var currentResult in resultsAndDatabaseSpectra)
            {

                // A null overlap skips this result silently, so the clipboard can hold fewer
                // spectra than there are marked results.
                var overlappingSpectraOrNull = Overlap.CalculateOverlapOrNull(currentResult.Item2, prepaerdSearchSpectraList);

                if (overlappingSpectraOrNull == null)
                    continue;

                Normalization.NormalizeArea1Inplace(overlappingSpectraOrNull.ReferenceData);

                var spectraCount = aSearchSpectra.SearchSpectrumList.Count;
                var chanelsUsed = overlappingSpectraOrNull.NumValues;
                var chanelsRefrence = prepaerdSearchSpectraList[0].NumValues;

                // The solver has one basis vector per search spectrum and uses only the
                // overlapping channels. All polynomial orders are set to 0.
                var les = new LinearEquationSolverWithPolynomCorrection();

                les.NumberOfBasisVectors = spectraCount;
                les.VectorLength = chanelsUsed;
                les.SetAllPolynomOrdersTo(0);

                for (var j = 0; j < chanelsUsed; j++)
                {
                    // Channel positions follow the overlap's transformation. For example, with
                    // StartX 200 and StepX 2, channel 3 is at 206.
                    les.SetXPosition(j, (float)(overlappingSpectraOrNull.Transformation.StartX + j * overlappingSpectraOrNull.Transformation.StepX));
                }

                for (var i = 0; i < spectraCount; i++)
                {
                    for (var j = 0; j < chanelsUsed; j++)
                    {
                        les.SetBasisVector(i, j, overlappingSpectraOrNull.Data[i][j]);
                    }
                }

                les.NormalizeBasisSpectra();
                les.InitMatrix();

                // A failed matrix setup throws instead of showing a dialog, which ends the
                // remaining results as well.
                if (!les.MatrixOK)
                    throw new Exception("Linear Equation Solver Init error");

                var yDataDemix = new float[chanelsRefrence];
                var varVector = (float[])null;
                var var2D = (float)0;

                var demixData = new List<float[]>();

                // Each full-length prepared spectrum is divided by the solver's NormArray entry
                // for that basis vector, so it is scaled like its normalized basis vector. A
                // scaling below 1e-30 is replaced by 1, which avoids dividing by zero. Cloning is
                // needed because prepaerdSearchSpectraList is reused for every marked result and
                // must stay unscaled.
                for (var i = 0; i < prepaerdSearchSpectraList.Count; i++)
                {
                    var currentData = (float[])prepaerdSearchSpectraList[i].YData.Clone();
                    var currentScaling = les.NormArray[i];

                    if (Math.Abs(currentScaling) < 1e-30)
                        currentScaling = 1;

                    for (var j = 0; j < chanelsRefrence; j++)
                    {
                        currentData[j] /= currentScaling;
                    }

                    demixData.Add(currentData);

                }

                // yDataDemix has the full channel count of the first prepared spectrum. It is
                // handed to the solver together with the full wavenumber grid and is then used as
                // the result's Y data.
                les.GetResultAndErrorExtrapolated(overlappingSpectraOrNull.ReferenceData, demixData, xDataWavenumbers, ref varVector, yDataDemix, ref var2D);

                var transWavenumbers = prepaerdSearchSpectraList[0].TransWavenumbers;

                // The result gets a new identifier, a caption marked as demixed, and the first
                // search spectrum's excitation wavelength and wavenumber transformation.
                var demixResult = new EquidistantRamanSpectrum(
                    DatabaseIdentifier.CreateNew(),
                    currentResult.Item1.Caption + " (Database Demixed)", aSearchSpectra.SearchSpectrumList[0].OriginalSpectrumArbitrarySpaced.ExcitationWavelength,
                    yDataDemix,
                    transWavenumbers, null
                );

                var xDataNanometer = aSearchSpectra.SearchSpectrumList[0].OriginalSpectrumArbitrarySpaced.XDataNanometer;

                // The result is converted back onto the nanometer X-data of the first search
                // spectrum.
                var resultSpectrumNM = EquidistantHelper.CreateArbitrarySpacedRamanSpectrum(demixResult, xDataNanometer);

                resultSpectra.Add(resultSpectrumNM);

            }

            // All collected results are copied in one call, in the order of the marked results.
            ExportRamanData.ExportToClipboard(resultSpectra.Select(x => ArbitrarySpacedHelper.ToArbitrarySpacedNonDB(x)).ToArray(), false);

        }
    }
}
