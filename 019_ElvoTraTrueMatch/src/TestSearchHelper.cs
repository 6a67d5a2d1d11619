/*
 * Runs developer checks of the search maths against the spectra of the main database set.
 * CalculateHQIMatrix scores every pair of main-set spectra and saves the matrix as a CSV and as
 * raw floats. TestSearch mixes two known spectra in several ratios and checks that a two-component
 * search finds that pair again. ExportAllBinary resamples every spectrum covering a mask's range
 * onto one shared wavenumber grid and writes them to a single binary file. The first two run their
 * work inside ProgressHelper.ShowRunTask and send their dialogs to the UI thread through the
 * application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    static class TestSearchHelper
    {
        /// <summary>
        /// Asks for a CSV target and stops if the dialog is cancelled. It then fills a symmetric
        /// n×n HQI matrix over the spectra flagged for set 1 and writes it both as text and as a
        /// ".dat" file next to the CSV.
        /// </summary>
        public static void CalculateHQIMatrix(DatabaseManager aDatabaseManager, SearchInformation aLastSearchInfo, DatabaseSearchOptionsVM aSearchOptionsVM)
        {
            string aFileName = SaveFileDialog.ShowAndGetFileNameOrNull("Save", FileFilters.CSV, @"D:\", "CombinationsTest.csv", null);
            if (aFileName == null)
                return;

            ProgressHelper.ShowRunTask("Test Combination Calculation", aProgress =>
            {
                try
                {
                    var ct = aProgress.GetOrCreateCTS().Token;
                    // A single step reporter drives the progress bar, first for the pair
                    // calculation and later for the CSV rows. Its MaxSteps is reset between the
                    // two phases.
                    var aStepsReport1 = new ProgressReportSteps(aProgress.Percentage);
                    
                    List<SetNumberAndRamanData> aSetNumbersAndRamanData = aDatabaseManager.DatabaseSpectraProvider.GetAllPreparedSearchSpectra(1, aLastSearchInfo, aProgress.Percentage, aProgress.MainText, ct);
                    var aDatabaseSpectraMain = aSetNumbersAndRamanData.Where(x => x.UsedInSet1).Select(x => x.RamanData).ToList();

                    int aSpectrumCount = aDatabaseSpectraMain.Count;
                    if (aSpectrumCount < 2)
                    {
                        // The dialog is marshalled through the application dispatcher so it is
                        // shown on the UI thread.
                        Application.Current.Dispatcher.Invoke(new Action(() => DialogHelper.ShowInformation("Less than 2 spectra in main search set ...")));
                        return;
                    }

                    // Integer maths gives n(n-1)/2, the number of pairs above the diagonal. For n
                    // = 5: 25/2 = 12, 12 - 5/2 = 12 - 2 = 10. For n = 3: 9/2 = 4, 4 - 1 = 3.
                    int aNumHQIs = aSpectrumCount * aSpectrumCount / 2 - aSpectrumCount / 2;
                    // The matrix is stored row-major, so cell (i, j) is at i * n + j. Cells that
                    // are never written keep the default 0.
                    float[] aHQIs = new float[aSpectrumCount * aSpectrumCount];

                    // The two spectrum lists are empty because this object is used only for its
                    // options: the HQI algorithm, derivative, search mask and shift correction.
                    // Every parallel iteration reads it and none changes it.
                    SearchInformation aSearchInfo = new SearchInformation(new List<EquidistantRamanSpectrum>(), new List<ArbitrarySpacedRamanSpectrumDB>(), aSearchOptionsVM, SearchKind.Components_2);
                    aProgress.MainText.Report("Calculating Combinations ...");

                    aStepsReport1.MaxSteps = aNumHQIs;

                    //Execute all calculations
                    Parallel.For(0, aSpectrumCount, new ParallelOptions { MaxDegreeOfParallelism = ProcessHelper.DefaultMaxDegreeOfParallelism }, (i) =>
                    {
                        ct.ThrowIfCancellationRequested();
                        for (int j = 0; j < aSpectrumCount; j++)
                        {
                            int aIndex = i * aSpectrumCount + j;
                            // Only pairs with j > i are calculated, and the diagonal is set to
                            // 100. Each lower cell (j, i) is filled by the mirrored write in row
                            // i, so each cell has exactly one writer and the parallel rows don't
                            // collide.
                            if (j < i + 1)
                            {
                                if (j == i)
                                {
                                    aHQIs[aIndex] = 100;
                                }
                                continue;
                            }

                            aStepsReport1.AddToCurrentStep(1);
                            EquidistantRamanSpectrum aSpec1 = aDatabaseSpectraMain[i];
                            EquidistantRamanSpectrum aSpec2 = aDatabaseSpectraMain[j];
                            OverlapResult aOverlapResult = Overlap.CalculateOverlapOrNull(aSpec1, aSpec2);
                            if (aOverlapResult == null)
                            {
                                // When the two spectra have no overlap, the score is 0. The
                                // mirrored cell is not written, but it already holds the array
                                // default of 0.
                                aHQIs[aIndex] = 0;
                                continue;
                            }

                            float[] aReferenceData = aOverlapResult.ReferenceData;
                            float[] aSpec2Mapped = aOverlapResult.Data[0];

                            // Local scorer shared by the plain path and the shift path. When a
                            // non-default HQI algorithm is chosen, it first scales the given array
                            // in place to fit the second spectrum, then scores the two.
                            double calculateHQI(float[] aSearchSpectrumMappedWithOrWithoutShift, Shift.HQIInfo aHQIInfo = null)
                            {
                                if (aSearchInfo.HQIAlgorithm != default(HQIKind))
                                {
                                    SimpleFactorCorrection.FitArrayToAnotherInplace(aSearchSpectrumMappedWithOrWithoutShift, aSpec2Mapped);
                                }
                                return HQICalculation.CalculateHQI(aSearchSpectrumMappedWithOrWithoutShift, aSpec2Mapped, aSearchInfo.HQIAlgorithm);
                            }

                            if (aSearchInfo.UseDerivative)
                            {
                                // The derivative is taken in place on both overlap arrays before
                                // any masking, so the mask then cuts the derived data.
                                MathDerivationHelper.DerivatePlusMinus2AllInplace(aReferenceData, aSpec2Mapped);
                            }

                            // When the search mask has other than exactly one range, both arrays
                            // are cut down to the points the mask keeps. The same mask is used for
                            // both, so they stay the same length and stay aligned.
                            if (aSearchInfo.SearchMask.Ranges.Count != 1)
                            {
                                bool[] aMisAlignmentMask = RangeMaskHelper.GenerateMaskArray(aOverlapResult.Transformation, aOverlapResult.NumValues, aSearchInfo.SearchMask);
                                aReferenceData = RangeMaskHelper.ShrinkArrayUsingMask(aReferenceData, aMisAlignmentMask);
                                aSpec2Mapped = RangeMaskHelper.ShrinkArrayUsingMask(aSpec2Mapped, aMisAlignmentMask);
                            }

                            double aBestHQI = 0;

                            if (aSearchInfo.UseShiftCorrection)
                            {
                                // With shift correction on, Shift.CalculateBestShift calls the
                                // local scorer for each shift it tries, and only its BestHQI is
                                // kept.
                                aBestHQI = Shift.CalculateBestShift((x, y) => calculateHQI(x, y), aReferenceData, aOverlapResult.Transformation).BestHQI;
                            }
                            else
                            {
                                aBestHQI = calculateHQI(aReferenceData, null);
                            }

                            float aHQI = (float)aBestHQI;
                            aHQIs[aIndex] = aHQI;
                            // Writes the same score into the mirrored cell (j, i), which keeps the
                            // matrix symmetric.
                            int aIndexInverted = j * aSpectrumCount + i;
                            aHQIs[aIndexInverted] = aHQI;
                        }
                    });

                    string aCSVFile = aFileName;
                    // The binary copy uses the CSV path with its extension changed to ".dat". Both
                    // files are deleted first so the writers start from empty files.
                    string aBinFile = Path.ChangeExtension(aFileName, ".dat");

                    if (File.Exists(aCSVFile) == true)
                        File.Delete(aCSVFile);
                    if (File.Exists(aBinFile) == true)
                        File.Delete(aBinFile);

                    aProgress.MainText.Report("Saving CSV Data ... ");
                    using (var tw = new StreamWriter(aCSVFile))
                    {
                        // The header row starts with an empty cell so the captions line up above
                        // the value columns. Each data row starts with its own caption.
                        string x = "";
                        for (int i = 0; i < aSpectrumCount; i++)
                        {
                            string aCaption = aDatabaseSpectraMain[i].Caption;
                            x += ";" + aCaption;
                        }
                        tw.WriteLine(x);

                        aStepsReport1.MaxSteps = aSpectrumCount;
                        for (int i = 0; i < aSpectrumCount; i++)
                        {
                            ct.ThrowIfCancellationRequested();
                            aStepsReport1.Text = "Saving Line " + i + " of " + aSpectrumCount;
                            aStepsReport1.AddToCurrentStep(1);
                            x = aDatabaseSpectraMain[i].Caption;
                            for (int j = 0; j < aSpectrumCount; j++)
                            {
                                int aIndex = i * aSpectrumCount + j;
                                // Each value has five decimals and is formatted with the current
                                // culture. The columns are separated by semicolons.
                                string aValue = aHQIs[aIndex].ToString("F5");
                                x += ";" + aValue;
                            }
                            tw.WriteLine(x);
                        }
                    }

                    aProgress.MainText.Report("Saving Binary Data ... ");
                    // Each float becomes 4 bytes in the machine's byte order, in the same
                    // row-major order and with no header. For example, 10 spectra give a 400-byte
                    // file.
                    var aByteData = aHQIs.SelectMany(value => BitConverter.GetBytes(value)).ToArray();
                    File.WriteAllBytes(aBinFile, aByteData);
                    Application.Current.Dispatcher.Invoke(new Action(() => DialogHelper.ShowInformation("Job done.")));
                }
                catch (Exception e)
                {
                    throw e;
                }
            });
        }

        /// <summary>
        /// Builds every two-spectrum combination of the main set, then swaps that list for one
        /// fixed pair: entries 2 and 12 of the second set, so it needs at least 13 spectra. Each
        /// mix ratio of that pair is searched simply, then as two components. The first ratio that
        /// fails to find the pair shows its simple results in the UI and stops the test.
        /// </summary>
        public static void TestSearch(DatabaseManager aDatabaseManager, SearchSpectra aSearchSpectra, SearchSpectraVM aSearchSpectraVM, DatabaseSearch aDatabaseSearch)
        {
            DatabaseSearchOptionsVM aSearchOptionsVM = aDatabaseSearch.VM.SearchOptionsVM;

            List<SetNumberAndRamanData> aSetNumbersAndRamanData = aDatabaseManager.DatabaseSpectraProvider.GetAllPreparedSearchSpectra(1, aSearchSpectraVM.LastSearchInfo);
            var aDatabaseSpectraMain = aSetNumbersAndRamanData.Where(x => x.UsedInSet1).Select(x => x.RamanData).ToList();

            DatabaseSetsForSearch aDatabaseSpectra = new DatabaseSetsForSearch(aDatabaseSpectraMain);
            aDatabaseSpectra.DatabaseSpectraSecond = aDatabaseSpectraMain;
            aDatabaseSpectra.DatabaseSpectraThird = new List<EquidistantRamanSpectrum>();

            CancellationTokenSource aCTS = new CancellationTokenSource();
            List<SearchCombinationEntry> aMultiSearchCombinationListGlobal = SearchAlgorithmMultiComponents.CreateCombinations(2, aDatabaseSpectra, null, aCTS.Token);

            ProgressHelper.ShowRunTask("Test", aProgress =>
            {
                var ct = aProgress.GetOrCreateCTS().Token;
                var aStepsReport = new ProgressReportSteps(aProgress.Percentage);
                // MaxSteps is taken from the full combination list before the list is replaced by
                // the single fixed pair below.
                aStepsReport.MaxSteps = aMultiSearchCombinationListGlobal.Count;

                aMultiSearchCombinationListGlobal = new List<SearchCombinationEntry>
                {
                    new SearchCombinationEntry
                    {
                        Combination = new List<EquidistantRamanSpectrum>
                        {
                            aDatabaseSpectra.DatabaseSpectraSecond[2],
                            aDatabaseSpectra.DatabaseSpectraSecond[12]
                        }
                    }
                };

                //Create the search combinations and calculate their overlap.
                foreach (var aCombination in aMultiSearchCombinationListGlobal)
                {
                    aStepsReport.AddToCurrentStep(1);
                    EquidistantRamanSpectrum aRef = aCombination.Combination[0];
                    EquidistantRamanSpectrum aMap = aCombination.Combination[1];

                    var aOverlapResult = Overlap.CalculateOverlapOrNull(aRef, aMap);
                    // Raises an exception when the two spectra don't overlap, instead of skipping
                    // the pair.
                    if (aOverlapResult == null)
                        throw new Exception("aOverlapResult is null!");

                    float[] aRefData = aOverlapResult.ReferenceData;
                    float[] aMapData = aOverlapResult.Data[0];

                    // Both arrays are scaled to an area of 1, so each mix ratio weights the two
                    // spectra evenly.
                    Normalization.NormalizeArea1Inplace(aRefData);
                    Normalization.NormalizeArea1Inplace(aMapData);

                    // Each value is the share of the first spectrum in the mix. The range runs
                    // from almost none of it to almost all of it.
                    float[] aSteps = new float[] { 0.001F, 0.01F, 0.1F, 0.2F, 0.3F, 0.4F, 0.5F, 0.6F, 0.7F, 0.8F, 0.9F, 0.99F, 0.999F };

                    List<SearchAlgorithmResult> aSearchAlgorithmResultList = new List<SearchAlgorithmResult>();

                    foreach (var aStep in aSteps)
                    {
                        float[] aData = new float[aRefData.Length];

                        float aStep1 = aStep;
                        float aStep2 = 1 - aStep1;
                        for (var i = 0; i < aRefData.Length; i++)
                        {
                            // For example, with a step of 0.3 each point becomes 0.3 × reference +
                            // 0.7 × mapped.
                            aData[i] = aStep1 * aRefData[i] + aStep2 * aMapData[i];
                        }

                        //Search the combination against the database
                        LinearStepsTransformation aTrans = aOverlapResult.Transformation;
                        // The mixture gets a new identifier and the overlap's transformation, then
                        // serves as the single search spectrum for both searches below.
                        EquidistantRamanSpectrum aOverlapCombinationSpectrum = new EquidistantRamanSpectrum(DatabaseIdentifier.CreateNew(), "Test", 0, aData, aTrans);
                        List<EquidistantRamanSpectrum> aDatabaseSpectraMixed = new List<EquidistantRamanSpectrum>() { aOverlapCombinationSpectrum };
                        List<ArbitrarySpacedRamanSpectrumDB> aDatabaseSpectraArbitrarySpaced = new List<ArbitrarySpacedRamanSpectrumDB>() { EquidistantHelper.CreateArbitrarySpacedRamanSpectrum(aOverlapCombinationSpectrum) };
                        SearchInformation aSearchInfo = new SearchInformation(aDatabaseSpectraMixed, aDatabaseSpectraArbitrarySpaced, aSearchOptionsVM, SearchKind.Components_2);
                        var aResultSimple = new SearchAlgorithmResult(aDatabaseSpectraMain.Count, 1);

                        ProgressReportSteps aStepsReport1 = new ProgressReportSteps(null);
                        // First a simple search matches the mixture against every main-set
                        // spectrum in parallel. It fills the first result list of aResultSimple.
                        SearchAlgorithmParallelHelper.CalculateSearchResultsParallel(aDatabaseSpectraMain.Count, 10, aResultSimple.ResultLists, ct, aStepsReport1, i => SearchAlgorithmSimple.CalculateSearchResult(aSearchInfo, 0, aDatabaseSpectraMain[i], i, aResultSimple.NumNotAllowedBecauseOfOverlap));

                        List<DatabaseIdentifier> aDatabaseIDsSimple = aResultSimple.ResultLists[0].Select(x => x.DatabaseResultID).ToList();

                        // The first set is cut down to the spectra the simple search returned,
                        // while the second and third sets stay as they were. This keeps the
                        // combinations below to candidates the simple search already found.
                        DatabaseSetsForSearch aDatabaseSpectra2 = new DatabaseSetsForSearch(aDatabaseSpectraMain.Where(x => aDatabaseIDsSimple.Contains(x.Identifier)).ToList());
                        aDatabaseSpectra2.DatabaseSpectraSecond = aDatabaseSpectra.DatabaseSpectraSecond;
                        aDatabaseSpectra2.DatabaseSpectraThird = aDatabaseSpectra.DatabaseSpectraThird;

                        //Search the best combinations
                        List<SearchCombinationEntry> aMultiSearchCombinationList = SearchAlgorithmMultiComponents.CreateCombinations(SearchKindHelper.GetNumComponents(aSearchInfo.SearchKind), aDatabaseSpectra2, null, ct);
                        var aMultiResult = new SearchAlgorithmResult(aMultiSearchCombinationList.Count, 1);
                        aSearchAlgorithmResultList.Add(aMultiResult);

                        SearchAlgorithmParallelHelper.CalculateSearchResultsParallel(aMultiSearchCombinationList.Count, 10, aMultiResult.ResultLists, ct, aStepsReport1, i => SearchAlgorithmMultiComponents.CalculateSearchResult(aSearchInfo, 0, aMultiSearchCombinationList[i].Combination, aMultiResult));

                        bool aValid = false;
                        // The step passes only if some combination scores exactly 100 and its two
                        // sub-results are the two source spectra, in either order.
                        foreach (SearchResultVM aProductResultVM in aMultiResult.ResultLists[0])
                        {
                            SearchResultVM aSubRes1 = aProductResultVM.SubItems[0];
                            SearchResultVM aSubRes2 = aProductResultVM.SubItems[1];

                            double? aHQI = aProductResultVM.HQI;
                            const double aMaxHQI = 100;

                            if (aHQI == aMaxHQI)
                            {
                                if ((aSubRes1.DatabaseResultID == aRef.Identifier & aSubRes2.DatabaseResultID == aMap.Identifier) ||
                                    (aSubRes1.DatabaseResultID == aMap.Identifier & aSubRes2.DatabaseResultID == aRef.Identifier))
                                    aValid = true;
                            }
                        }

                        if (aValid == false)
                        {
                            // On failure the simple results and this step's search info are put
                            // into the first search spectrum's view on the UI thread. The return
                            // then leaves the whole task, so no further steps or pairs are tried.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                aSearchSpectraVM.SearchSpectrumVMList[0].SearchResults = aResultSimple.ResultLists[0];
                                aSearchSpectraVM.LastSearchInfo = aSearchInfo;
                                aDatabaseSearch.ShowCurrentSpectra(false);
                            }));
                            return;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Keeps the spectra that are aligned for fast search and cover the whole extent of the
        /// mask. It resamples them onto one grid set by the largest step among them, then writes a
        /// header and their values to a fixed file.
        /// </summary>
        internal static void ExportAllBinary(DatabaseManager databaseManager, RangeMask aMask)
        {
            List<EquidistantRamanSpectrum> aSpectra = databaseManager.DatabaseSpectraProvider.GetAllOriginalSearchSpectra();
            DoubleRange aRange = aMask.GetExtentsOrNull();
            if (aRange == null)
                throw new Exception("aRange is null!");
            double aMin = aRange.Min;
            double aMax = aRange.Max;
            // A spectrum is kept only if it starts at or before the range minimum and ends at or
            // after the range maximum. This way every grid point falls inside it.
            List<EquidistantRamanSpectrum> aChosenSearchSpectra = aSpectra.Where(x => x.TransWavenumbers.IsAlignedForFastSearch && x.TransWavenumbers.StartX <= aMin && x.LastXWavenumbers >= aMax).ToList();
            if (aChosenSearchSpectra.Count == 0)
            {
                DialogHelper.ShowError("No Spectra found with the selected range");
                return;
            }

            double aMaxDelta = 0;
            int aNumValues = 0;
            double aFirstWavenumber = 0;
            double aLastWavenumber = 0;

            //Find the correct range
            foreach (var aSpectrum in aChosenSearchSpectra)
            {
                // The grid is recalculated each time a larger step is found, so the spectrum with
                // the largest StepX sets it. On ties the first such spectrum wins.
                if (aSpectrum.TransWavenumbers.StepX > aMaxDelta)
                {
                    aMaxDelta = aSpectrum.TransWavenumbers.StepX;

                    //Get the first wavenumber using ceiling and the last using floor 
                    int aFirstValueIndex = (int)Math.Ceiling((aMin - aSpectrum.TransWavenumbers.StartX) / aMaxDelta);
                    int aLastValueIndex = (int)Math.Floor((aMax - aSpectrum.TransWavenumbers.StartX) / aMaxDelta);
                    aNumValues = (aLastValueIndex - aFirstValueIndex) + 1;
                    aFirstWavenumber = aSpectrum.TransWavenumbers.StartX + aFirstValueIndex * aMaxDelta;
                    aLastWavenumber = aSpectrum.TransWavenumbers.StartX + aLastValueIndex * aMaxDelta;
                }
            }

            using (FileStream aFile = File.Create(@"D:\BinaryDatabase.bin"))
            {
                BinaryWriter aWriter = new BinaryWriter(aFile);
                // The header is two ints, the spectrum count and the number of values, then two
                // doubles, the first and last wavenumber. After it come the values of each
                // spectrum in turn.
                aWriter.Write(aChosenSearchSpectra.Count);
                aWriter.Write(aNumValues);
                aWriter.Write(aFirstWavenumber);
                aWriter.Write(aLastWavenumber);

                foreach (var aSpectrum in aChosenSearchSpectra)
                {
                    // Maps the grid onto this spectrum's own step. For example, StartX 100 with
                    // step 1 and a grid starting at 200 with step 2 gives a start index of 100 and
                    // a stride of 2. Both values are rounded to the nearest whole number.
                    int aFirstIndex = (int)Math.Round((aFirstWavenumber - aSpectrum.TransWavenumbers.StartX) / aSpectrum.TransWavenumbers.StepX);
                    int aStep = (int)Math.Round(aMaxDelta / aSpectrum.TransWavenumbers.StepX);
                    int aWrittenIndex = aFirstIndex;
                    for (int j = 0; j < aNumValues; j++)
                    {
                        aWriter.Write(aSpectrum.YData[aWrittenIndex]);
                        aWrittenIndex += aStep;
                    }
                }
            }

            DialogHelper.ShowInformation("Export done. Num Spectra: " + aChosenSearchSpectra.Count + ", Largest Delta: " + aMaxDelta + ", Num Values: " + aNumValues + ", FirstWavenumber: " + aFirstWavenumber + ", LastWavenumber: " + aLastWavenumber);
        }
    }
}
