/*
 * Holds the calibration fit parameters for a UHTS spectrograph and converts them to and from the
 * flat vectors and boolean masks a fitter works with. UHTSFitParameter keeps six scalars, a list
 * of sine correction pairs and two wavelength-keyed tables: focal lengths and pixel shifts. Its
 * vector constructor, ParameterArray and ParameterFitAllowed all use one slot layout, so a vector
 * read in, a vector written out and a fit mask line up index by index. Emission lines that share a
 * focal-length group index share one focal-length slot, owned by the first such line in the input.
 * UHTSFitParameter_EEPROM is a fixed seven-slot variant with a single sine term.
 */
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectrographMath
{
    /// <summary>
    /// An instance only reads its values after construction, except that SineCorrectionParameters
    /// is a public field that can be reassigned.
    /// </summary>
    public class UHTSFitParameter : IFitParameterCollection
    {
        /// <summary>
        /// Holds gamma, center pixel, delta, both field-distortion factors and the grating offset
        /// as plain doubles, keyed by name. The typed properties rebuild Angle and
        /// FieldDistortionError values from it on each read.
        /// </summary>
        private readonly IDictionary<FitParameterName, double> Parameters;
        /// <summary>
        /// Each entry is one (amplitude, phase) pair. Its count is what SineCorrectionOrder
        /// reports.
        /// </summary>
        public IReadOnlyList<SineParameter> SineCorrectionParameters;
        /// <summary>
        /// Has one entry per focal-length slot, not per emission line. Grouped lines are resolved
        /// to their group's first line through GetFocalLengthsForEmissionLineInfos.
        /// </summary>
        internal readonly IReadOnlyDictionary<Wavelength, double> FocalLengthLUTParameters;
        public readonly IReadOnlyDictionary<Wavelength, double> PixelShiftLUTParameters;

        /// <summary>
        /// Reads consecutive (amplitude, phase) pairs starting at the given index and reports
        /// through nextParameterIndex where the next block begins.
        /// </summary>
        private static IEnumerable<SineParameter> SineCorrectionParametersFromFitParameterVectorAndFirstIndex(Vector<double> fitParameter, int firstSineCorrectionParameterIndex, UHTSRotationCorrectionOrder aSineCorrectionOrder, out int nextParameterIndex)
        {
            // When there is no rotation correction, no slots are used, so the focal-length block
            // starts where the sine block would have.
            if (aSineCorrectionOrder == UHTSRotationCorrectionOrder.None)
            {
                nextParameterIndex = firstSineCorrectionParameterIndex;
                return Enumerable.Empty<SineParameter>();
            }
            nextParameterIndex = firstSineCorrectionParameterIndex + UHTSRotationCorrectionOrderHelper.GetNumberOfFitParameter(aSineCorrectionOrder);
            // Pair idx takes slots first+2*idx and first+2*idx+1. For example, with first index 6
            // and two pairs, this reads (6,7) and (8,9).
            return Enumerable.Range(0, UHTSRotationCorrectionOrderHelper.GetNumberOfParameterPairs(aSineCorrectionOrder))
                .Select(idx => (firstSineCorrectionParameterIndex + 2 * idx, firstSineCorrectionParameterIndex + 1 + 2 * idx))
                .Select(x => new SineParameter(fitParameter[x.Item1], fitParameter[x.Item2]))
            .ToList();
        }

        /// <summary>
        /// Assigns vector slot first+i to the i-th wavelength, so the caller must pass the
        /// wavelengths already in slot order, which is ascending wavelength here.
        /// </summary>
        private static IEnumerable<WavelengthDependentValue> LUTParametersFromFitParameterVectorAndFirstIndex(Vector<double> fitParameter, int firstLUTParameterIndex,
            IEnumerable<Wavelength> emissionLineInfos)
        {
            // Rejects a block that would run past the end of the vector. For example, a first
            // index of 8 with 3 wavelengths needs 11 slots, which a 10-element vector can't
            // supply.
            if (firstLUTParameterIndex + emissionLineInfos.Count() > fitParameter.Count())
            {
                throw new ArgumentException("Too many emission Line Infos");
            }
            return emissionLineInfos.Select(
            
                (Wavelength wl, int idx) => new WavelengthDependentValue(
                       wl,
                       fitParameter[firstLUTParameterIndex + idx])
                ).ToList(); // .ToList() so that linq doesn't execute lazily.
        }

        /// <summary>
        /// Reads a fitter vector in the layout of ParameterArray: six scalars, the sine pairs of
        /// the order, the focal lengths of the lines that own a slot, then the pixel shifts of all
        /// lines, both tables in ascending wavelength.
        /// </summary>
        public UHTSFitParameter(Vector<double> fitParameter, UHTSRotationCorrectionOrder sineCorrectionOrder, IEnumerable<EmissionLineInfoUHTS> emissionLineInfos)
            : this(Angle.FromRad(fitParameter[0]), fitParameter[1], Angle.FromRad(fitParameter[2]),
                   new FieldDistortionError(fitParameter[3], fitParameter[4]), fitParameter[5],
                   SineCorrectionParametersFromFitParameterVectorAndFirstIndex(fitParameter, 6, sineCorrectionOrder, out int focalLengthIndex),
                   LUTParametersFromFitParameterVectorAndFirstIndex(fitParameter, focalLengthIndex, GetEmissionLinesToFitFocalLength(emissionLineInfos).Select(eli => eli.Wavelength).OrderBy(wl => wl.Value)),
                   LUTParametersFromFitParameterVectorAndFirstIndex(fitParameter, focalLengthIndex + GetEmissionLinesToFitFocalLength(emissionLineInfos).Count(), emissionLineInfos.Select(eli => eli.Wavelength).OrderBy(wl => wl.Value)))
        {
        }

        /// <summary>
        /// Throws ArgumentException if either table is null or empty, because FocalLength reads the
        /// first focal-length entry. ToDictionary also throws if two entries have the same
        /// wavelength.
        /// </summary>
        public UHTSFitParameter(Angle gamma, double centerPixel, Angle delta,
            FieldDistortionError fieldDistortion, double gratingStepOffset,
            IEnumerable<SineParameter> sineErrorParameters,
            IEnumerable<WavelengthDependentValue> focalLengths,
            IEnumerable<WavelengthDependentValue> pixelShifts)
        {

            if (focalLengths == null || focalLengths.Count() == 0)
            {
                throw new ArgumentException("focalLengths");
            }
            if (pixelShifts == null || pixelShifts.Count() == 0)
            {
                throw new ArgumentException("pixelShifts");
            }

            // The six scalars are stored in the same order ParameterArray and ParameterFitAllowed
            // emit them: slots 0 to 5.
            Parameters = new Dictionary<FitParameterName, double>()
            {
                { FitParameterName.Gamma, gamma.Value },
                { FitParameterName.CenterPixel, centerPixel },
                { FitParameterName.Delta, delta },
                {FitParameterName.FieldDistortionSquare, fieldDistortion.SquareFactor },
                {FitParameterName.FieldDistortionCubic, fieldDistortion.CubicFactor },
                {FitParameterName.GratingOffset, gratingStepOffset }
            };

            // A null sine list is treated as no sine correction, so SineCorrectionOrder is 0 and
            // no sine slots are emitted.
            if (sineErrorParameters == null)
            {
                SineCorrectionParameters = new List<SineParameter>().AsReadOnly(); // empty List
            }
            else
            {
                SineCorrectionParameters = sineErrorParameters.ToList().AsReadOnly();
            }
            // Entries are sorted by wavelength before the dictionary is filled, so the order of
            // the input sequences doesn't matter to callers.
            FocalLengthLUTParameters = focalLengths.OrderBy(wldepval => wldepval.Wavelength.Value)
                                    .ToDictionary(wldepval => wldepval.Wavelength,
                                                                                wldepval => wldepval.Value);
            PixelShiftLUTParameters = pixelShifts.OrderBy(wldepval => wldepval.Wavelength.Value) // ordering seems important, since both arrays are compared in FitModel_UHTS.cs
                .ToDictionary(wldepval => wldepval.Wavelength,
                                wldepval => wldepval.Value);
        }

        public override string ToString()
        {
            var stringenum = new string[] {
                $"Gamma: {Gamma}",
                $"Center-Pixel: {CenterPixel}",
                $"Delta:  {Delta}",
                $"fd ^2: {FieldDistortion.SquareFactor}",
                $"fd ^3: {FieldDistortion.CubicFactor}",
                $"Grating Offset: {GratingOffsetSteps} steps",
                "sin Amps: " +string.Join(",", SineCorrectionParameters.Select(x => x.Amplitude_Rad)) + " rad",
                "sin Phases: "+string.Join(",", SineCorrectionParameters.Select(x => x.Phase_Steps)) + " steps"
            }.Append("Focal-Length LUT Values:")
            .Concat(FocalLengthLUTParameters.Select(kvp => new WavelengthDependentValue(kvp.Key, kvp.Value).ToString()))
            .Append("Pixel-Shift LUT Values:")
            .Concat(PixelShiftLUTParameters.Select(kvp => new WavelengthDependentValue(kvp.Key, kvp.Value).ToString()));
            // Produces a single line: the scalars, the sine amplitudes and phases, then each
            // table's entries.
            return $"UHTS Fit Parameter (V2): {string.Join(", ", stringenum)}";
        }
        /// <summary>
        /// Takes the value of the first entry of the focal-length table, which the constructor
        /// requires to be non-empty.
        /// </summary>
        public double FocalLength => FocalLengthLUTParameters.First().Value;
        public Angle Gamma => Angle.FromRad(Parameters[FitParameterName.Gamma]);
        public double CenterPixel => Parameters[FitParameterName.CenterPixel];
        public Angle Delta => Angle.FromRad(Parameters[FitParameterName.Delta]);
        public FieldDistortionError FieldDistortion => new FieldDistortionError(Parameters[FitParameterName.FieldDistortionSquare], Parameters[FitParameterName.FieldDistortionCubic]);
        public double GratingOffsetSteps => Parameters[FitParameterName.GratingOffset];
        /// <summary>
        /// Counts sine pairs, not vector slots.
        /// </summary>
        public int SineCorrectionOrder => SineCorrectionParameters.Count();

        /// <summary>
        /// Returns one focal length per input line, in input order. It resolves grouped lines
        /// against the group leaders found in this same sequence.
        /// </summary>
        public IEnumerable<WavelengthDependentValue> GetFocalLengthsForEmissionLineInfos(IEnumerable<EmissionLineInfoUHTS> emissionLineInfos)
        {
            var dict = GetFocalLengthGroupsDictionary(emissionLineInfos);
            
            return emissionLineInfos.Select((lineInfo) => FocalLengthForEmissionLineInfo(lineInfo, dict)).ToList();
        }
        /// <summary>
        /// Throws KeyNotFoundException if the wavelength that is looked up has no entry in the
        /// focal-length table.
        /// </summary>
        private WavelengthDependentValue FocalLengthForEmissionLineInfo(EmissionLineInfoUHTS lineInfo, IDictionary<int, EmissionLineInfoUHTS> FocalLengthsGroupDictionary)
        {
            // A group index of -1 marks a line with its own focal-length slot.
            if (lineInfo.FocalLengthGroupIndex == -1)
            {
                return new WavelengthDependentValue(lineInfo.Wavelength, FocalLengthLUTParameters[lineInfo.Wavelength]);
            }
            else
            {
                // A grouped line borrows the value stored under its group's first line's
                // wavelength. For example, lines at 500 and 520 with group 3 both get the 500
                // entry.
                var groupLine = FocalLengthsGroupDictionary[lineInfo.FocalLengthGroupIndex];
                return new WavelengthDependentValue(lineInfo.Wavelength, FocalLengthLUTParameters[groupLine.Wavelength]);
            }
        }

        /// <summary>
        /// Writes back the layout the vector constructor reads: 6 scalars, then 2 values per sine
        /// pair, then the focal-length table, then the pixel-shift table.
        /// </summary>
        double[] IFitParameterCollection.ParameterArray
        {
            get
            {
                var paramCollectiveNonRepeatable = new double[] {
                    Parameters[FitParameterName.Gamma],
                    Parameters[FitParameterName.CenterPixel],
                    Parameters[FitParameterName.Delta],
                    Parameters[FitParameterName.FieldDistortionSquare],
                    Parameters[FitParameterName.FieldDistortionCubic],
                    Parameters[FitParameterName.GratingOffset],
                } ;
                var sine = SineCorrectionParameters.SelectMany(
                    sp => new double[] { sp.Amplitude_Rad, sp.Phase_Steps });
                // The table values are appended in the dictionaries' enumeration order.
                return paramCollectiveNonRepeatable.Concat(sine)
                    .Concat(FocalLengthLUTParameters.Select(WLdepVal => WLdepVal.Value))
                    .Concat(PixelShiftLUTParameters.Select(WLdepVal => WLdepVal.Value)).ToArray();
            }
        }

        /// <summary>
        /// Builds a mask with one flag per ParameterArray slot, telling the fitter which slots may
        /// vary. The emission lines and sine order must be the ones used to build this instance, or
        /// the mask length won't match the vector.
        /// </summary>
        public bool[] ParameterFitAllowed(ISet<FitParameterName> parametersToFit, UHTSRotationCorrectionOrder sineCorrectionOrder, IEnumerable<EmissionLineInfoUHTS> emissionLineInfos)
        {
            // Every line's wavelength must have a pixel-shift entry. Otherwise the mask would
            // describe a different table than this instance holds.
            if (emissionLineInfos.Any((EmissionLineInfoUHTS eli) => !PixelShiftLUTParameters.Keys.Contains(eli.Wavelength)))
            {
                throw new ArgumentException("emission Line Infos does not match Wavelength-Pixel-Shift LUT");
            }
            // The first six flags follow the scalar order of ParameterArray. The center pixel
            // stays fixed even if it is requested.
            var beforeSineParmFit = new bool[]
            {
                parametersToFit.Contains(FitParameterName.Gamma),
                false, // no centerpixel fit!
                parametersToFit.Contains(FitParameterName.Delta),
                parametersToFit.Contains(FitParameterName.FieldDistortionSquare),
                parametersToFit.Contains(FitParameterName.FieldDistortionCubic),
                parametersToFit.Contains(FitParameterName.GratingOffset)
            };
            var sinParmFit = Enumerable.Repeat(true, UHTSRotationCorrectionOrderHelper.GetNumberOfFitParameter(sineCorrectionOrder)).ToArray(); // we should always either fit all sin parameters or none. If evaluation of a long enugh measurement is unstable we should add the switch feature here.
            // There is one flag per focal-length slot, and all of them take the same value, so the
            // unsorted order of GetEmissionLinesToFitFocalLength doesn't change the mask. Either
            // FocalLengthLUT or FocalLength turns them all on.
            var fLengthParms = GetEmissionLinesToFitFocalLength(emissionLineInfos).Select(_ =>
                 parametersToFit.Contains(FitParameterName.FocalLengthLUT) || parametersToFit.Contains(FitParameterName.FocalLength)).ToArray();
            // A line's pixel shift is fitted only when the table is requested and the line isn't
            // pinned to zero.
            Func<EmissionLineInfoUHTS, bool> fitShiftForLine = emissionLineInfo => !emissionLineInfo.FixPixelShiftToZero && parametersToFit.Contains(FitParameterName.PixelShiftLUT);
            // Sorting by wavelength matches the order the vector constructor uses to read the
            // pixel-shift slots.
            var pixelShiftParms = emissionLineInfos.OrderBy(eli=>eli.Wavelength.Value).Select( fitShiftForLine).ToArray(); //if(fixpixelshift == true) => no fit

            return beforeSineParmFit.Concat(sinParmFit).Concat(fLengthParms).Concat(pixelShiftParms).ToArray();
        }

        /// <summary>
        /// This is the starting set for GetAllowedFitParameter. CenterPixel and FocalLength are
        /// never included, and a new list is built on each access.
        /// </summary>
        private static IEnumerable<FitParameterName> AllUHTSFitParameters => new List<FitParameterName>() {
            FitParameterName.Gamma, 
            FitParameterName.Delta,
            FitParameterName.FieldDistortionSquare,
            FitParameterName.FieldDistortionCubic,
            FitParameterName.GratingOffset,
            FitParameterName.FocalLengthLUT,
            FitParameterName.PixelShiftLUT
        };

        /// <summary>
        /// Starts from the full set and removes each name group whose switch is off.
        /// FitCameraTiltAngle controls Delta, and FitFieldDistortion controls both distortion
        /// factors. For example, if tilt is off and distortion is on, the result is everything
        /// except Delta.
        /// </summary>
        public static IEnumerable<FitParameterName> GetAllowedFitParameter(UHTSInfo parameters)
        {
            // A true flag unions the group into the set, which is a no-op because the seed already
            // contains it. A false flag removes the group.
            Func<IEnumerable<FitParameterName>, (bool, IEnumerable<FitParameterName>), IEnumerable<FitParameterName>> someFunc = (IEnumerable<FitParameterName> aList, (bool, IEnumerable<FitParameterName>) toAdd) =>
                toAdd.Item1 ? aList.Union(toAdd.Item2) : aList.Except(toAdd.Item2);
            // Zip pairs each flag with the name group in the same position, so the two arrays must
            // stay the same length and in the same order.
            return ((IEnumerable<bool>) new bool[] {
                    parameters.FitCameraTiltAngle,
                    parameters.FitFieldDistortion
                })
                 .Zip((IEnumerable<IEnumerable<FitParameterName>>) new FitParameterName[][]{new FitParameterName[]{FitParameterName.Delta},
                    new FitParameterName[]{FitParameterName.FieldDistortionCubic, FitParameterName.FieldDistortionSquare}
                    },
                (doFit, names) => (doFit, names))
             .Aggregate(
                seed: AllUHTSFitParameters,
                func: someFunc).ToHashSet();
        }

        // Setup of Focal Length LUT depending on EmissionLine Selection, in line with Execel Sheet
        public static IEnumerable<EmissionLineInfoUHTS> GetEmissionLinesToFitFocalLength(IEnumerable<EmissionLineInfoUHTS> emissionLineInfos)
        {
            // Keeps each ungrouped line, plus the first line of each group, in input order. For
            // example, lines A(-1), B(2), C(2) and D(5) yield A, B and D.
            var dict = GetFocalLengthGroupsDictionary(emissionLineInfos);
            
            return emissionLineInfos.Where((info) => FitFocalLengthForEmissionLine(info, dict)).ToList();
        }

        /// <summary>
        /// Maps each group index to the first line in the sequence that carries it. Lines with
        /// index -1 are skipped.
        /// </summary>
        private static IDictionary<int, EmissionLineInfoUHTS> GetFocalLengthGroupsDictionary(IEnumerable<EmissionLineInfoUHTS> emissionLineInfos)
        {
            var dict = new Dictionary<int, EmissionLineInfoUHTS>();
            foreach (var emissionLineInfo in emissionLineInfos)
            {
                if (emissionLineInfo.FocalLengthGroupIndex != -1)
                {
                    // Later lines of the same group are ignored, so the input order decides which
                    // line owns the group's slot.
                    if (!dict.ContainsKey(emissionLineInfo.FocalLengthGroupIndex))
                    {
                        dict[emissionLineInfo.FocalLengthGroupIndex] = emissionLineInfo;
                    }
                }
            }
            return dict;
        }

        private static bool FitFocalLengthForEmissionLine(EmissionLineInfoUHTS lineInfo, IDictionary<int, EmissionLineInfoUHTS> focalLengthGroups)
        {

            if (lineInfo.FocalLengthGroupIndex == -1) return true;

            // A grouped line gets a slot only if it equals the line recorded as its group's owner.
            return focalLengthGroups[lineInfo.FocalLengthGroupIndex].Equals(lineInfo);
        }
    }

    /// <summary>
    /// The EEPROM layout is fixed at seven slots: focal length, gamma, center pixel, delta, grating
    /// offset, sine amplitude and sine phase. It has no wavelength tables.
    /// </summary>
    public class UHTSFitParameter_EEPROM : IFitParameterCollection
    {
        private readonly IDictionary<FitParameterName, double> Parameters;
        /// <summary>
        /// Reads slots 0 to 6 in the same order ParameterArray writes them, so a vector and an
        /// instance round-trip.
        /// </summary>
        public UHTSFitParameter_EEPROM(Vector<double> fitParameter)
            : this(fitParameter[0],
                  Angle.FromRad(fitParameter[1]),
                  fitParameter[2],
                  Angle.FromRad(fitParameter[3]),
                  fitParameter[4],
                  new SinusError_EEPROMImplementation(fitParameter[5], fitParameter[6])) { }
        public UHTSFitParameter_EEPROM(double focalLength, Angle gamma, double centerPixel, Angle delta, double gratingOffsetRad, SinusError_EEPROMImplementation sinusError)
        {
            Parameters = new Dictionary<FitParameterName, double>()
            {
                {FitParameterName.FocalLength, focalLength},
                {FitParameterName.Gamma, gamma.Value},
                {FitParameterName.CenterPixel, centerPixel},
                {FitParameterName.Delta, delta},
                {FitParameterName.GratingOffset, gratingOffsetRad}, 
            };
            SinusError = sinusError;
        }

        /// <summary>
        /// Gamma and delta are returned as their stored doubles. The sine term comes last,
        /// amplitude before phase.
        /// </summary>
        double[] IFitParameterCollection.ParameterArray => new double[] { 
            Parameters[FitParameterName.FocalLength], 
            Parameters[FitParameterName.Gamma],
            Parameters[FitParameterName.CenterPixel],
            Parameters[FitParameterName.Delta],
            Parameters[FitParameterName.GratingOffset],
            SinusError.Amplitude_Rad,
            SinusError.Phase_Rad
        };
        /// <summary>
        /// The five leading flags follow the ParameterArray order. Unlike the UHTS variant, the
        /// center pixel can be fitted here if the set asks for it.
        /// </summary>
        public bool[] ParameterFitAllowed(ISet<FitParameterName> parametersToFit, UHTSRotationCorrectionOrder sineCorrectionOrder)
        {
            var nonSineParams = new bool[] {
            parametersToFit.Contains(FitParameterName.FocalLength), 
            parametersToFit.Contains(FitParameterName.Gamma),
            parametersToFit.Contains(FitParameterName.CenterPixel),
            parametersToFit.Contains(FitParameterName.Delta),
            parametersToFit.Contains(FitParameterName.GratingOffset) 
            };
            IEnumerable<bool> sineParms;
            // Both sine slots are fitted together only for first-order correction. Every other
            // order keeps them fixed.
            if (sineCorrectionOrder == UHTSRotationCorrectionOrder.FirstOrder)
            {
                sineParms = Enumerable.Repeat(true, 2); // we should always either fit all sin parameters or none. If evaluation of a long enugh measurement is unstable we should add the switch feature here.
            }
            else 
            {  
                sineParms = Enumerable.Repeat(false, 2); // NO SINE PARAMETERS FITTED FROM OLD EEPROMS
            }
            return nonSineParams.Concat(sineParms).ToArray();
        }
        public double FocalLength => Parameters[FitParameterName.FocalLength];
        public Angle Gamma => Angle.FromRad(Parameters[FitParameterName.Gamma]);
        public double CenterPixel => Parameters[FitParameterName.CenterPixel];
        public Angle Delta => Angle.FromRad(Parameters[FitParameterName.Delta]);
        public double GratingOffsetRad => Parameters[FitParameterName.GratingOffset];
        public SinusError_EEPROMImplementation SinusError { get; private set; }

        /// <summary>
        /// This is the starting set for GetAllowedFitParameter. CenterPixel is left out, so
        /// ParameterFitAllowed never enables that slot for sets built from it.
        /// </summary>
        private static IEnumerable<FitParameterName> AllEEPROMFitParameters => new List<FitParameterName>() {
            FitParameterName.FocalLength,
            FitParameterName.Gamma,
            FitParameterName.Delta,
            FitParameterName.GratingOffset};

        /// <summary>
        /// Uses the same union/except fold as the UHTS variant, with a single switch. If
        /// FitCameraTiltAngle is false, Delta is removed, leaving focal length, gamma and grating
        /// offset.
        /// </summary>
        public static IEnumerable<FitParameterName> GetAllowedFitParameter(UHTSInfo parameters)
        {
            Func<IEnumerable<FitParameterName>, (bool, IEnumerable<FitParameterName>), IEnumerable<FitParameterName>> someFunc = (IEnumerable<FitParameterName> aList, (bool, IEnumerable<FitParameterName>) toAdd) =>
                toAdd.Item1 ? aList.Union(toAdd.Item2) : aList.Except(toAdd.Item2);
            return ((IEnumerable<bool>)new bool[] {
                    parameters.FitCameraTiltAngle
                })
                 .Zip((IEnumerable<IEnumerable<FitParameterName>>)new FitParameterName[][]{
                    new FitParameterName[]{FitParameterName.Delta}
                    },
                (doFit, names) => (doFit, names))
             .Aggregate(
                seed: AllEEPROMFitParameters,
                func: someFunc).ToHashSet();
        }
    }
}
