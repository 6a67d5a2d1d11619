/*
 * Finds the wavenumber range shared by a reference spectrum and a list of other spectra, and
 * returns every spectrum's values on one common grid, optionally as a five-point derivative. The
 * static CalculateOverlapOrNull builds a private instance whose calculateOverlap intersects the
 * ranges, chooses the grid and stores index windows. calculateAllData then fills the reference and
 * database arrays. When all spectra are aligned, samples are taken by stride on the coarsest grid;
 * otherwise the other spectra are linearly interpolated onto the reference grid. Null means the
 * ranges do not meet or the overlap is too short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch;

public class Overlap
{
    private readonly bool useDerivative;

    private readonly EquidistantRamanSpectrum referenceEntry;
    /// <summary>
    /// Set only after calculateOverlap succeeds; calculateOverlapData throws while it is null.
    /// </summary>
    private List<EquidistantRamanSpectrum> databaseEntries;

    /// <summary>
    /// Inclusive bin range in the reference YData. The reference loop walks it, and in the
    /// non-aligned path it also sets the number of interpolated points.
    /// </summary>
    private int firstBinReference;
    private int lastBinReference;
    private bool overlapCalculated;

    // ---------------------------  FastSearch  -------------------------------------------
    private bool fastSearchAvailable;
    /// <summary>
    /// Windows for the database entries in their order, followed by the reference's window, so
    /// index j still matches databaseEntries[j].
    /// </summary>
    private List<FastSearchHelperInfo> fastSearchHelperInfoList;
    private FastSearchHelperInfo fastSearchhelperInfoReference;


    // ---------------------------  static  -------------------------------------------
    public static int MinimumNumberOfOverlapPixels = 10;


    /// <summary>
    /// The first element is the reference and the rest are compared with it; an empty list fails at
    /// the indexer.
    /// </summary>
    public static OverlapResult CalculateOverlapOrnull(List<EquidistantRamanSpectrum> aSpectrumListFirstIsReference)
    {
        return CalculateOverlapOrNull(aSpectrumListFirstIsReference[0], aSpectrumListFirstIsReference.Skip(1).ToList());
    }


    public static OverlapResult CalculateOverlapOrNull(EquidistantRamanSpectrum aReferenceSpectrum, List<EquidistantRamanSpectrum> aSpectrumList)
    {
        return CalculateOverlapOrNull(aReferenceSpectrum, aSpectrumList, false);
    }

    public static OverlapResult CalculateOverlapOrNull(EquidistantRamanSpectrum aReferenceSpectrum, List<EquidistantRamanSpectrum> aSpectrumList, DoubleRange aMaskRange)
    {
        return CalculateOverlapOrNull(aReferenceSpectrum, aSpectrumList, false, aMaskRange);
    }

    public static OverlapResult CalculateOverlapOrNull(EquidistantRamanSpectrum aReferenceSpectrum, EquidistantRamanSpectrum aSpectrum)
    {
        return CalculateOverlapOrNull(aReferenceSpectrum, new List<EquidistantRamanSpectrum> { aSpectrum }, false);
    }

    public static OverlapResult CalculateOverlapOrNull(EquidistantRamanSpectrum aReferenceSpectrum, EquidistantRamanSpectrum aSpectrum, DoubleRange aMaskRange)
    {
        return CalculateOverlapOrNull(aReferenceSpectrum, new List<EquidistantRamanSpectrum> { aSpectrum }, false, aMaskRange);
    }

    /// <summary>
    /// calculateOverlap divides by the reference step, so zero is rejected; the other steps must
    /// exceed 1e-300.
    /// </summary>
    public static OverlapResult CalculateOverlapOrNull(EquidistantRamanSpectrum aReferenceSpectrum, List<EquidistantRamanSpectrum> aSpectrumList, bool aUseDerivative, DoubleRange aMaskRangeOrNull = null)
    {
        if (aReferenceSpectrum.TransWavenumbers.StepX == 0)
        {
            throw new ArgumentException($"ReferenceEntry StepX = 0 !");
        }

        if (aSpectrumList.Any(x => x.TransWavenumbers.StepX < 1e-300))
        {
            throw new ArgumentException("SpectrumList any StepX is too small !");
        }

        var overlap = new Overlap(aReferenceSpectrum, aUseDerivative);
        var overlapInformationPossible = overlap.calculateOverlap(aSpectrumList, aMaskRangeOrNull);

        if (!overlapInformationPossible)
        {
            return null;
        }

        overlap.calculateAllData();

        return new OverlapResult(new LinearStepsTransformation(overlap.StartX, overlap.StepX), overlap.OverlapWavenumbers, overlap.OverlapNumValues, overlap.OverlapDataList, overlap.ReferenceOverlapData);
    }


    public float[] ReferenceOverlapData { get; private set; } = new float[] { };
    public List<float[]> OverlapDataList { get; private set; } = new List<float[]>();

    private Overlap(EquidistantRamanSpectrum aReferenceEntry, bool aUseDerivative)
    {
        this.referenceEntry = aReferenceEntry;
        this.useDerivative = aUseDerivative;
        // Preset so calculateOverlap can trim the derivative margin and build the non-aligned
        // grid; the aligned path later overwrites it with the largest step.
        this.StepX = this.referenceEntry.TransWavenumbers.StepX;
    }

    public double StartX { get; private set; }
    public double StepX { get; private set; }
    public double OverlapWavenumbers { get; private set; }
    public int OverlapNumValues { get; private set; }

    /// <summary>
    /// Returns false when there is no common range or it is too short. Resetting databaseEntries
    /// and overlapCalculated first keeps a failed run from leaving data the fill methods would
    /// accept.
    /// </summary>
    private bool calculateOverlap(List<EquidistantRamanSpectrum> aDatabaseEntries, DoubleRange? aMaskRangeOrNull = null)
    {
        databaseEntries = null;
        overlapCalculated = false;

        var minOfRef = referenceEntry.TransWavenumbers.StartX;
        var maxOfRef = referenceEntry.LastXWavenumbers;

        // if useDerivative is true the first and the last 2 values are not valid and cannot be used for the overlap
        if (this.useDerivative)
        {
            // The derivative stencil in calculatePixelBasedDerivation reads k-2 to k+2.
            minOfRef += (StepX * 2.0);
            maxOfRef -= (StepX * 2.0);
        }

        var minimumOverlap = maxOfRef - minOfRef;

        var minOfOverlap = minOfRef;
        var maxOfOverlap = maxOfRef;
        var maxStepX = this.StepX;

        foreach (var entry in aDatabaseEntries)
        {
            var transMin = entry.TransWavenumbers.StartX;
            var transSteps = entry.TransWavenumbers.StepX;
            var transMax = entry.LastXWavenumbers;

            // if useDerivative is true the first and the last 2 values are not valid and cannot be used for the overlap
            if (this.useDerivative)
            {
                transMin += (transSteps * 2.0);
                transMax -= (transSteps * 2.0);
            }

            var transDelta = transMax - transMin;

            if (transDelta > minimumOverlap)
            {
                minimumOverlap = transDelta;
            }

            minOfOverlap = Math.Max(minOfOverlap, transMin);
            maxOfOverlap = Math.Min(maxOfOverlap, transMax);
            // The length check uses the largest step of all spectra, the reference included.
            maxStepX = Math.Max(maxStepX, transSteps);
        }

        if (aMaskRangeOrNull != null)
        {
            minOfOverlap = Math.Max(minOfOverlap, aMaskRangeOrNull.Min);
            maxOfOverlap = Math.Min(maxOfOverlap, aMaskRangeOrNull.Max);
        }

        if (minOfOverlap > maxOfOverlap)
        {
            return false;
        }

        // A copy with the reference appended, so the caller's list stays unchanged and the
        // reference gets its own window.
        var aListOfSpectra = aDatabaseEntries.GetRange(0, aDatabaseEntries.Count);
        aListOfSpectra.Add(referenceEntry);

        this.fastSearchAvailable = aListOfSpectra.All(x => x.TransWavenumbers.IsAlignedForFastSearch);

        if (fastSearchAvailable)
        {
            var largestStepEntryIndex = -1;
            double maxStepSize = 0;
            EquidistantRamanSpectrum aLargestStepEntry = null;
            // The reference is last, so it wins only with a strictly larger step.
            for (var i = 0; i < aListOfSpectra.Count; i++)
            {
                var entry = aListOfSpectra[i];
                if (largestStepEntryIndex == -1 || entry.TransWavenumbers.StepX > maxStepSize)
                {
                    largestStepEntryIndex = i;
                    maxStepSize = entry.TransWavenumbers.StepX;
                    aLargestStepEntry = aListOfSpectra[i];
                }
            }

            if (aLargestStepEntry == (EquidistantRamanSpectrum)null)
            {
                throw new System.Exception($"{nameof(aLargestStepEntry)} is null!");
            }

            var largestStepEntryTrans = aLargestStepEntry.TransWavenumbers;

            // Rounded inward as in FastOverlap: a grid from 150 in steps of 2 with range 151..300
            // becomes 152..300, 75 points.
            var firstIndexLargestStepEntry = (int)Math.Ceiling((minOfOverlap - largestStepEntryTrans.StartX) / largestStepEntryTrans.StepX);
            var lastIndexLargestStepEntry = (int)Math.Floor((maxOfOverlap - largestStepEntryTrans.StartX) / largestStepEntryTrans.StepX);

            minOfOverlap = largestStepEntryTrans.StartX + (firstIndexLargestStepEntry * largestStepEntryTrans.StepX);
            maxOfOverlap = largestStepEntryTrans.StartX + (lastIndexLargestStepEntry * largestStepEntryTrans.StepX);

            this.fastSearchHelperInfoList = new List<FastSearchHelperInfo>();

            foreach (var entry in aListOfSpectra)
            {
                var entryTrans = entry.TransWavenumbers;
                var fastSearchHelperInfo = new FastSearchHelperInfo
                {
                    FirstIndex = (int)Math.Round((minOfOverlap - entryTrans.StartX) / entryTrans.StepX),
                    LastIndex = (int)Math.Round((maxOfOverlap - entryTrans.StartX) / entryTrans.StepX),
                    IndexStepSize = (int)Math.Round(largestStepEntryTrans.StepX / entryTrans.StepX)
                };

                // This window and its stride drive the reference loop in
                // calculateReferenceOverlapData.
                if (entry == this.referenceEntry)
                {
                    this.fastSearchhelperInfoReference = fastSearchHelperInfo;

                    this.firstBinReference = fastSearchHelperInfo.FirstIndex;
                    this.lastBinReference = fastSearchHelperInfo.LastIndex;
                }

                this.fastSearchHelperInfoList.Add(fastSearchHelperInfo);
            }

            this.StartX = minOfOverlap;
            this.StepX = maxStepSize;
            this.OverlapNumValues = lastIndexLargestStepEntry - firstIndexLargestStepEntry + 1;
        }
        else
        {
            // In this path the grid is the reference grid, from truncated offsets. Example: start
            // 100, step 2, overlap 105..160 gives offsets 2.5 and 30, so bins 3..30, 28 values
            // starting at 106.
            this.firstBinReference = (int)(1.0 + (minOfOverlap - this.referenceEntry.TransWavenumbers.StartX) / this.StepX);
            this.lastBinReference = (int)((maxOfOverlap - this.referenceEntry.TransWavenumbers.StartX) / this.StepX);
            this.OverlapNumValues = this.lastBinReference - this.firstBinReference + 1;

            this.StartX = this.referenceEntry.TransWavenumbers.StartX + (this.firstBinReference * this.StepX);
        }

        // In the aligned path this is the snapped range; otherwise it is the raw intersection,
        // which OverlapWavenumbers also reports.
        var minimumOverlapPixels = (Overlap.MinimumNumberOfOverlapPixels - 1) * maxStepX;
        if (maxOfOverlap - minOfOverlap < minimumOverlapPixels)
        {
            return false;
        }

        this.OverlapWavenumbers = maxOfOverlap - minOfOverlap;

        this.overlapCalculated = true;
        this.databaseEntries = aDatabaseEntries;
        return true;
    }

    private void calculateAllData()
    {
        calculateReferenceOverlapData();
        calculateOverlapData();
    }

    /// <summary>
    /// Uses the reference's own stride when aligned and steps bin by bin otherwise, writing
    /// OverlapNumValues values either way.
    /// </summary>
    private void calculateReferenceOverlapData()
    {
        if (!overlapCalculated)
        {
            throw new Exception("No Overlap calculated");
        }

        this.ReferenceOverlapData = new float[this.OverlapNumValues];

        var skip = 1;
        if (fastSearchAvailable)
        {
            skip = this.fastSearchhelperInfoReference.IndexStepSize;
        }

        var overlapIndex = 0;
        for (var curBin = this.firstBinReference; curBin <= this.lastBinReference; curBin += skip)
        {
            if (this.useDerivative)
            {
                this.ReferenceOverlapData[overlapIndex] = Overlap.calculatePixelBasedDerivation(curBin, this.referenceEntry.YData);
            }
            else
            {
                this.ReferenceOverlapData[overlapIndex] = this.referenceEntry.YData[curBin];
            }
            overlapIndex++;
        }
    }

    /// <summary>
    /// An unnormalised five-point difference: for values that rise by 1 per pixel it gives 2*2 + 4
    /// = 8.
    /// </summary>
    private static float calculatePixelBasedDerivation(int k, float[] aYData)
    {
        return ((2.0f * (aYData[k + 1] - aYData[k - 1])) + (aYData[k + 2] - aYData[k - 2]));
    }

    /// <summary>
    /// Aligned entries are copied through their index windows; the others are sampled at StartX + n
    /// * StepX by linear interpolation.
    /// </summary>
    private void calculateOverlapData()
    {
        if (!overlapCalculated)
        {
            throw new Exception("No Overlap calculated");
        }
        if (databaseEntries == null)
        {
            throw new Exception("databaseEntries is null");
        }

        this.OverlapDataList = new List<float[]>();
        for (var k = 0; k < databaseEntries.Count; k++)
        {
            this.OverlapDataList.Add(new float[this.OverlapNumValues]);
        }

        for (var j = 0; j < databaseEntries.Count; j++)
        {
            var entry = databaseEntries[j];
            var overlapData = this.OverlapDataList[j];

            if (fastSearchAvailable && fastSearchHelperInfoList != null)
            {
                var fastSearchHelperInfo = fastSearchHelperInfoList[j];
                var overlapIndex = 0;
                for (var entryIndex = fastSearchHelperInfo.FirstIndex; entryIndex <= fastSearchHelperInfo.LastIndex; entryIndex += fastSearchHelperInfo.IndexStepSize)
                {
                    if (this.useDerivative)
                    {
                        overlapData[overlapIndex] = Overlap.calculatePixelBasedDerivation(entryIndex, entry.YData);
                    }
                    else
                    {
                        overlapData[overlapIndex] = entry.YData[entryIndex];
                    }

                    overlapIndex++;
                }
            }
            else
            {
                // Advanced by StepX per bin, so the n-th value lines up with the n-th reference
                // value.
                var currentRealWavenumberIndex = this.StartX;
                for (var k = this.firstBinReference; k <= this.lastBinReference; k++)
                {
                    var overlapIndex = k - this.firstBinReference;

                    if (this.useDerivative)
                    {
                        overlapData[overlapIndex] = (float)Overlap.getInterpolatedDiffValue(entry.TransWavenumbers, entry.YData, currentRealWavenumberIndex);
                    }
                    else
                    {
                        overlapData[overlapIndex] = (float)Overlap.getInterpolatedValue(entry.TransWavenumbers, entry.YData, currentRealWavenumberIndex);
                    }

                    currentRealWavenumberIndex += this.StepX;
                }
            }
        }
    }

    /// <summary>
    /// The same 2:1 weighted difference, taken on interpolated values one and two of the entry's
    /// own steps away.
    /// </summary>
    private static double getInterpolatedDiffValue(LinearStepsTransformation aTrans, float[] aYData, double aCurrentRealIndex)
    {
        var ret1 = 2.0 *
                   (Overlap.getInterpolatedValue(aTrans, aYData, aCurrentRealIndex + aTrans.StepX) -
                    Overlap.getInterpolatedValue(aTrans, aYData, aCurrentRealIndex - aTrans.StepX));

        var ret2 = 1.0 *
                   (Overlap.getInterpolatedValue(aTrans, aYData, aCurrentRealIndex + (2.0 * aTrans.StepX)) -
                    Overlap.getInterpolatedValue(aTrans, aYData, aCurrentRealIndex - (2.0 * aTrans.StepX)));

        return ret1 + ret2;
    }

    /// <summary>
    /// With StartX 100 and StepX 2, position 105 gives 2.5, which is halfway between YData[2] and
    /// YData[3]. Positions at or past the last sample return the last value, and a negative
    /// truncated index returns the first.
    /// </summary>
    private static double getInterpolatedValue(LinearStepsTransformation aTrans, float[] aYData, double aCurrentRealIndex)
    {
        var floatIndex = (aCurrentRealIndex - aTrans.StartX) / aTrans.StepX;

        var dataIndex = (int)floatIndex;

        var factor = floatIndex - dataIndex;

        if (dataIndex >= aYData.Length - 1)
        {
            return aYData[aYData.Length - 1];
        }

        if (dataIndex < 0)
        {
            return aYData[0];
        }

        return aYData[dataIndex] + (factor * (aYData[dataIndex + 1] - aYData[dataIndex]));
    }

    /// <summary>
    /// Inclusive window into one spectrum's YData and the stride that maps one coarse step onto its
    /// samples.
    /// </summary>
    private struct FastSearchHelperInfo
    {
        public int FirstIndex;
        public int LastIndex;
        public int IndexStepSize;
    }
}
