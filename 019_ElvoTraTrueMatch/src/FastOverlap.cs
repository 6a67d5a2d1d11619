/*
 * Cuts a set of equidistant Raman spectra down to the wavenumber range they all cover and copies
 * each spectrum's samples onto the grid of the spectrum with the coarsest step, without
 * interpolation. CalculateOverlap intersects the ranges, optionally clipped by a mask, and rounds
 * them inward to coarse-grid points. It then derives a first index, a last index and a stride for
 * each spectrum, and calculateOverlapData copies every stride-th sample into one array per input.
 * Null is returned when there is no common range or it spans too few coarse-grid points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public static class FastOverlap
    {
        #region --------  public  -----------------

        /// <summary>
        /// Counted in coarse-grid points, so 10 points need a span of 9 largest steps.
        /// </summary>
        private static readonly int minimumNumberOfOverlapPixels = 10;

        /// <summary>
        /// An empty list passes both checks and the overlap test, then reaches
        /// calculateLargestStep, which throws.
        /// </summary>
        public static FastOverlapResult CalculateOverlap(List<EquidistantRamanSpectrum> aRamanDataList, DoubleRange aMaskRange = null)
        {
            // The index arithmetic below picks samples directly by stride, so every spectrum must
            // report IsAlignedForFastSearch.
            if (!aRamanDataList.All(x => x.TransWavenumbers.IsAlignedForFastSearch))
            {
                throw new ArgumentException("Raman Data must be aligned for fast search !");
            }

            // Steps are divided by below; zero and negative steps fail this test too.
            if (aRamanDataList.Any(x => x.TransWavenumbers.StepX < 1e-300))
            {
                throw new ArgumentException($"{nameof(aRamanDataList)} any StepX is too small");
            }

            var ret = new FastOverlapResult();
            calculateMaximumOverlapRange(aRamanDataList, aMaskRange, out var startOverlapOverall, out var stopOverlapOverall);

            if (startOverlapOverall > stopOverlapOverall)
            {
                return null;
            }

            var highestStepListInfo = calculateLargestStep(aRamanDataList);
            var stepListInfo = highestStepListInfo.LargestStepEntry.TransWavenumbers;
            // Ceiling for the start and floor for the stop pull the range inward onto the coarse
            // grid: a grid starting at 150 with step 2 and a common range of 151..300 gives
            // indexes 1..75, so the range becomes 152..300.
            var firstIndexStepListInfo = (int)Math.Ceiling((startOverlapOverall - stepListInfo.StartX) / stepListInfo.StepX);
            var lastIndexStepListInfo = (int)Math.Floor((stopOverlapOverall - stepListInfo.StartX) / stepListInfo.StepX);

            startOverlapOverall = stepListInfo.StartX + (firstIndexStepListInfo * stepListInfo.StepX);
            stopOverlapOverall = stepListInfo.StartX + (lastIndexStepListInfo * stepListInfo.StepX);

            // One entry per spectrum in list order; calculateOverlapData pairs them by position.
            var fastSearchHelperInfoList = new List<FastSearchHelperInfo>();

            foreach (var entry in aRamanDataList)
            {
                var entryTrans = entry.TransWavenumbers;
                // Example: fine spectrum starting at 100 with step 1, coarse one starting at 150
                // with step 2, range 150..300. The fine spectrum gets indexes 50..200 with stride
                // 2, the coarse one 0..75 with stride 1, and both give 76 values.
                var fastSearchHelperInfo = new FastSearchHelperInfo
                {
                    FirstIndex = (int)Math.Round((startOverlapOverall - entryTrans.StartX) / entryTrans.StepX),
                    LastIndex = (int)Math.Round((stopOverlapOverall - entryTrans.StartX) / entryTrans.StepX),
                    IndexStepSize = (int)Math.Round(stepListInfo.StepX / entryTrans.StepX)
                };
                fastSearchHelperInfoList.Add(fastSearchHelperInfo);
            }

            ret.StartX = startOverlapOverall;
            ret.StepX = highestStepListInfo.LargestStep;
            // Both indexes are inclusive, hence the +1: 0..75 gives 76 values.
            ret.NumValues = lastIndexStepListInfo - firstIndexStepListInfo + 1;

            // With a largest step of 2, the snapped range must span at least 18 wavenumber units.
            var minimumOverlapPixels = (FastOverlap.minimumNumberOfOverlapPixels - 1) * highestStepListInfo.LargestStep;
            if (stopOverlapOverall - startOverlapOverall < minimumOverlapPixels)
            {
                return null;
            }

            ret.OverlapWavenumbers = stopOverlapOverall - startOverlapOverall;

            calculateOverlapData(aRamanDataList, ret, fastSearchHelperInfoList);

            return ret;
        }

        #endregion

        #region -------------------------- private ---------------------

        /// <summary>
        /// The first spectrum seeds the range, and later ones only raise its start and lower its
        /// stop. The mask clips it the same way. A start above the stop means no overlap, and an
        /// empty list leaves both values at 0.
        /// </summary>
        private static void calculateMaximumOverlapRange(List<EquidistantRamanSpectrum> aRamanDataList, DoubleRange aMaskRange, out double aStartOverlapOverall, out double aStopOverlapOverall)
        {
            var maxDelta = 0.0;
            aStartOverlapOverall = 0.0;
            aStopOverlapOverall = 0.0;

            for (var i = 0; i < aRamanDataList.Count; i++)
            {
                var entry = aRamanDataList[i];
                var transMin = entry.TransWavenumbers.StartX;
                var transMax = entry.LastXWavenumbers;
                var transDelta = transMax - transMin;

                if (i == 0 || transDelta > maxDelta)
                {
                    maxDelta = transDelta;
                }

                if (i == 0)
                {
                    aStartOverlapOverall = transMin;
                    aStopOverlapOverall = transMax;
                }
                else
                {
                    aStartOverlapOverall = Math.Max(aStartOverlapOverall, transMin);
                    aStopOverlapOverall = Math.Min(aStopOverlapOverall, transMax);
                }
            }

            if (aMaskRange != null)
            {
                aStartOverlapOverall = Math.Max(aStartOverlapOverall, aMaskRange.Min);
                aStopOverlapOverall = Math.Min(aStopOverlapOverall, aMaskRange.Max);
            }
        }

        /// <summary>
        /// On ties the earliest spectrum wins, because only a strictly larger step replaces it; the
        /// null check fires only for an empty list.
        /// </summary>
        private static LargestStepAndEntry calculateLargestStep(List<EquidistantRamanSpectrum> aRamanDataList)
        {
            EquidistantRamanSpectrum myLargestStepEntry = null;
            var myLargestStepIndex = -1;
            double myMaxStepSize = 0;
            for (var i = 0; i < aRamanDataList.Count; i++)
            {
                var entry = aRamanDataList[i];
                if (myLargestStepIndex == -1 || entry.TransWavenumbers.StepX > myMaxStepSize)
                {
                    myLargestStepIndex = i;
                    myMaxStepSize = entry.TransWavenumbers.StepX;
                    myLargestStepEntry = aRamanDataList[i];
                }
            }

            if (myLargestStepEntry == (EquidistantRamanSpectrum)null)
            {
                throw new System.Exception($"{nameof(myLargestStepEntry)} is null!");
            }

            return new LargestStepAndEntry(myMaxStepSize, myLargestStepEntry);
        }

        /// <summary>
        /// The n-th value of every array belongs to the same wavenumber, StartX + n * StepX.
        /// </summary>
        private static void calculateOverlapData(List<EquidistantRamanSpectrum> aRamanDataList, FastOverlapResult aResult, List<FastSearchHelperInfo> fastSearchHelperInfoList)
        {
            aResult.Data = new List<float[]>();
            for (var k = 0; k < aRamanDataList.Count; k++)
            {
                aResult.Data.Add(new float[aResult.NumValues]);
            }

            for (var j = 0; j < aRamanDataList.Count; j++)
            {
                var entry = aRamanDataList[j];
                var overlapData = aResult.Data[j];

                var fastSearchHelperInfo = fastSearchHelperInfoList[j];
                var overlapIndex = 0;
                for (var entryIndex = fastSearchHelperInfo.FirstIndex; entryIndex <= fastSearchHelperInfo.LastIndex; entryIndex += fastSearchHelperInfo.IndexStepSize)
                {
                    overlapData[overlapIndex] = entry.YData[entryIndex];
                    overlapIndex++;
                }
            }
        }

        #endregion

        private record LargestStepAndEntry(double LargestStep, EquidistantRamanSpectrum LargestStepEntry);

        private struct FastSearchHelperInfo
        {
            public int FirstIndex;
            public int LastIndex;
            public int IndexStepSize;
        }
    }

    /// <summary>
    /// StartX and StepX describe the coarse grid, NumValues is its point count, and Data holds one
    /// array per input spectrum in input order.
    /// </summary>
    public class FastOverlapResult
    {
        public double StartX;
        public double StepX;
        public double OverlapWavenumbers;
        public int NumValues;
        public List<float[]> Data;
    }
}
