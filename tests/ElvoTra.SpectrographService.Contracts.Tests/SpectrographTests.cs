/*
 * Exercises the spectrograph calibration pipeline from end to end with small inline tables and
 * synthetic data. Several tests read emission-line and calibration-definition CSV text into
 * calibration groups, check how rows merge, and check that malformed input raises errors. Several
 * build a known optical model, such as Czerny-Turner, UHTS or a fixed-grating polynomial, compute
 * the exact peak pixels it predicts, and expect the calibration calculator to recover that model
 * from a wrong first guess. The remaining tests cover the constraint check on results, the
 * add/replace/remove cycle of the stored current-calibration file, synthetic spectrum generation
 * and the rotation corrections. The tests that use ElvoTraDirectories write to or delete the real
 * configured paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;
using ElvoTra.SpectrumGeneration;
using Xunit;

public class SpectrographTests
{
    /// <summary>
    /// Two neon lines: Ne1 at 520 nm with strength 500 and Ne2 at 550 nm with strength 300, both
    /// usable for calibration in order 1.
    /// </summary>
    const string EmissionLines = "EmissionLineID;AtomName;LevelOfIonization;WavelengthNM;SignalStrengthNIST;SearchRangeNM;Usage;Order\n" +
                                 "Ne1;Ne;I;520;500;2;Cal;1\nNe2;Ne;I;550;300;2;Cal;1\n";
    /// <summary>
    /// One silicon Raman peak at a shift of 520.7, which the Fixed785 group refers to by id.
    /// </summary>
    const string RamanPeaks = "RamanPeakID;Material;RamanShift;SignalStrength;Usage\nSi520;Silicon;520.7;1000;Cal\n";
    const string CalDefHeader = "SpectrometerTypeList;GratingGroovesList;CalibrationGroupName;EmissionLineID;UseForCalibration;UseForVerification";
    /// <summary>
    /// Row one names two spectrograph types and two gratings (600 and 1800), with one peak width
    /// per grating, "40 -1"; it yields four type-by-grating groups. Row two adds Ne2 to the 600
    /// groups only, with a width of 35. The tests below show that -1 loads as a null width.
    /// </summary>
    const string UHTSCalDef = CalDefHeader + ";FixPixelShiftToZero;FocalLengthGroupIndex;TypicalPeakWidthUMList\n" +
                              "UHTS300S_VIS UHTS600S_VIS;600 1800;Neon;Ne1;True;True;False;-1;40 -1\n" +
                              "UHTS300S_VIS UHTS600S_VIS;600;Neon;Ne2;True;False;True;1;35\n";

    static void Write(string aFile, string aContent)
    {
        // Backslashes are turned into the platform separator so Windows-style paths also work
        // elsewhere, and the parent folder is created before writing.
        Directory.CreateDirectory(Path.GetDirectoryName(aFile.Replace('\\', Path.DirectorySeparatorChar)));
        File.WriteAllText(aFile, aContent);
    }

    /// <summary>
    /// Builds one ActonInfo by parsing a one-row CSV; the invariant culture keeps a decimal point
    /// in values such as 30.3, whatever the current culture is.
    /// </summary>
    static ActonInfo Acton(float focalLength, float gammaGrad, float deltaGrad) => CSVLoader.LoadCSV<ActonInfo>(
        "SpectrometerType;DisplayName;CalibrationStrategy;OrderOfPolynomial;NumberOfPositionsOnCCDChip;UnusedBorderPercent0To1;AutoIntensityMaxCCDCts;AutoIntensityOptimalCCDCts;ModelName;FocalLengthMM;GammaGrad;DeltaGrad\n" +
        FormattableString.Invariant($"SP2300;Acton;Acton;1;3;0.1;60000;30000;SP2300;{focalLength};{gammaGrad};{deltaGrad}\n")).Single();

    [Fact]
    public void CalibrationGroupLoader_ReadsTheTablesWhereElvoTraDirectoriesPoints()
    {
        // All five tables are written to the paths ElvoTraDirectories reports, because the loader
        // takes no paths and reads from those locations.
        var dirs = ElvoTraDirectories.Instance.Service.Spectroscopy;
        Write(dirs.AtomEmissionLinesFile, EmissionLines);
        Write(dirs.RamanPeaksFile, RamanPeaks);
        Write(dirs.UHTSCalDefFile, UHTSCalDef);
        Write(dirs.ActonCalDefFile, CalDefHeader + "\nSP2300;300;Neon;Ne1;True;True\n");
        Write(dirs.FixedCalDefFile, CalDefHeader + ";PixelPosition;PixelRange\nFixed785;1200;Raman;Si520;True;True;300;20\n");

        var groups = CalibrationGroupLoader.LoadCalibrationGroupFromCSVFiles().ToList();

        // Six groups: four UHTS groups (two types times two gratings), one Acton group and one
        // Fixed group.
        Assert.Equal(6, groups.Count);
        var uhts600 = groups.Single(g => g.SpectrographType == "UHTS600S_VIS" && g.GratingGrooves.Value == 600);
        // The 600-groove group merges both rows: Ne1 takes 40, the first width of "40 -1", and Ne2
        // takes 35.
        Assert.Equal(new float?[] { 40, 35 }, uhts600.LineInfos.Cast<EmissionLineInfoUHTS>().Select(l => l.TypicalPeakWidthUM));
        // The 1800 group comes only from row one, whose second width, -1, becomes null.
        Assert.Null(groups.Single(g => g.SpectrographType == "UHTS300S_VIS" && g.GratingGrooves.Value == 1800).LineInfos.Cast<EmissionLineInfoUHTS>().Single().TypicalPeakWidthUM);
        Assert.IsType<EmissionLineInfoActon>(groups.Single(g => g.SpectrographType == "SP2300").LineInfos.Single());
        Assert.Equal(520.7, ((EmissionLineInfoFixedRaman)groups.Single(g => g.SpectrographType == "Fixed785").LineInfos.Single()).RamanShift);
    }

    [Fact]
    public void CalibrationGroupParser_ReportsMalformedDefinitions()
    {
        // Dropping "-1" leaves two gratings but only one width, so the parser rejects the row.
        var widths = Assert.Throws<ElvoTraParseException>(() => CalibrationGroupParser.Parse<CalDefUHTSCSV>(UHTSCalDef.Replace("40 -1", "40"), EmissionLines, RamanPeaks).ToList());
        Assert.StartsWith("Number of Gratings does not match number of Typical Peak Widths", widths.Message);
        // An emission line id that is missing from the line table is reported by name.
        var unknownLine = Assert.Throws<ElvoTraParseException>(() => CalibrationGroupParser.Parse<CalDefUHTSCSV>(UHTSCalDef.Replace(";Ne2;", ";Xe9;"), EmissionLines, RamanPeaks).ToList());
        Assert.Contains("\"Xe9\" not found", unknownLine.Message);
        // A row with only two columns must also raise a parse exception.
        Assert.Throws<ElvoTraParseException>(() => CalibrationGroupParser.Parse<CalDefUHTSCSV>(UHTSCalDef + "UHTS300S_VIS;600\n", EmissionLines, RamanPeaks).ToList());
    }

    [Fact]
    public void CalibrationGroupParser_MergesRowsOfOneGroupWhoseTypeListsDiffer()
    {
        // Row two now names only UHTS600S_VIS, so the UHTS300S_VIS 600 group gets nothing from it.
        var calDef = UHTSCalDef.Replace("UHTS300S_VIS UHTS600S_VIS;600;", "UHTS600S_VIS;600;");

        var groups = CalibrationGroupParser.Parse<CalDefUHTSCSV>(calDef, EmissionLines, RamanPeaks).ToList();

        // Still four groups, because row one alone creates every type-and-grating pair.
        Assert.Equal(4, groups.Count);
        var uhts600 = groups.Single(g => g.SpectrographType == "UHTS600S_VIS" && g.GratingGrooves.Value == 600);
        // Lines are merged in row order, so Ne1 comes before Ne2.
        Assert.Equal(new[] { "Ne1", "Ne2" }, uhts600.LineInfos.Select(l => l.EmissionLineID));
        Assert.Equal("Ne1", groups.Single(g => g.SpectrographType == "UHTS300S_VIS" && g.GratingGrooves.Value == 600).LineInfos.Single().EmissionLineID);
    }

    [Fact]
    public void CzernyTurnerModel_PixelAtCurrentPositionIsMeasuredFromTheSetCenterWavelength()
    {
        var converter = new CCDChip_PixelToDistanceConverter(new CCDPixelsInfos(1024, 1, 26, 26));
        var grating = new Grating(GratingType.Grating, GratingNr.One, 300, "BLZ 500 nm");
        // The assertions in the next test show that 303, 31° and 2° are the focal length, gamma
        // and delta this model is built from.
        var model = CzernyTurnerSpectrographModel.CzernyTurnerSpectrograph(grating.GroovesPerMM,
            new CzernyTurnerSpectrographOpticalProperties(303, Angle.FromDegrees(31), Angle.FromDegrees(2), grating.GroovesPerMM), converter);

        // Setting the position stores it in the model, so the no-position overload must match the
        // explicit-position overload to six digits.
        var position = model.SetSpectrographPosition(new Wavelength(500));

        Assert.Equal(500, position.CenterWavelength.Value);
        foreach (var wavelength in new[] { 480.0, 500.0, 520.0 })
            Assert.Equal(model.GetPixelOfWavelengthForPosition(new Wavelength(wavelength), position, converter), model.GetPixelOfWavelengthAtCurrentPosition(new Wavelength(wavelength), converter), 6);
        // A 40 nm span around the 500 nm centre covers more than 100 pixels, and pixel numbers
        // grow with wavelength.
        Assert.True(model.GetPixelOfWavelengthAtCurrentPosition(new Wavelength(520), converter) - model.GetPixelOfWavelengthAtCurrentPosition(new Wavelength(480), converter) > 100);
    }

    [Fact]
    public void CalibrationCalculator_RecoversActonOpticsFromPeaksOfAKnownCzernyTurnerModel()
    {
        var pixels = new CCDPixelsInfos(1024, 1, 26, 26);
        var converter = new CCDChip_PixelToDistanceConverter(pixels);
        var grating = new Grating(GratingType.Grating, GratingNr.One, 300, "BLZ 500 nm");
        var truth = new CzernyTurnerSpectrographOpticalProperties(303, Angle.FromDegrees(31), Angle.FromDegrees(2), grating.GroovesPerMM);
        var model = CzernyTurnerSpectrographModel.CzernyTurnerSpectrograph(grating.GroovesPerMM, truth, converter);

        var spectra = new List<CalibrationSpectrumBase>();
        // Each of the four lines is recorded at three centre wavelengths (30 nm below, at and
        // above the line), giving 12 spectra that put the line at different chip positions so the
        // optics can be separated.
        foreach (var line in new[] { 420.0, 500.0, 580.0, 660.0 })
            foreach (var center in new[] { line - 30, line, line + 30 })
            {
                var position = new SpectrographPosition(new Wavelength(center));
                // The peak pixel is taken from the true model, so the detected peak below is exact
                // and the fit has no noise to absorb.
                var pixel = model.GetPixelOfWavelengthForPosition(new Wavelength(line), position, converter);
                var wavelengths = model.GetPixelWavelengthsForPosition(position, converter).Select(wl => wl.Value);
                var lineInfo = new EmissionLineInfoActon("L" + line, new Wavelength(line), 2, true, true);
                // The intensities are all zero because the detected peak is supplied directly; the
                // search window is 10 pixels either side of the true pixel.
                spectra.Add(new CalibrationSpectrumActon(new CCDSpectrumWithWavelengths(wavelengths, new float[1024]), TimeSpan.FromSeconds(1), position,
                    EmissionLineForCalibration.EmissionLineForActonCalibration(lineInfo, pixel, new DoubleRange(pixel - 10, pixel + 10)), new DetectedPeakInfo(pixel, 3, 1000, 300)));
            }

        // The Acton info supplies the first guess (300 mm, 30.3, 1.38), which the fit must move to
        // the true 303 mm, 31° and 2°.
        var result = Spectrograph_Calibration_Calculator.GetCalibrationAndPeakDeviations(new CalibrationRelevantParameters_Acton(0, 0), null, grating, pixels, Acton(300, 30.3f, 1.38f), spectra);

        var optics = Assert.IsType<CzernyTurnerSpectrograph_CalibrationResult>(result.NewCalibrationResult);
        Assert.Equal(303, optics.FocalLength, 1);
        // Gamma and delta come back in radians, so they are converted to degrees before comparing.
        Assert.Equal(31, optics.Gamma.Value * 180 / Math.PI, 2);
        Assert.Equal(2, optics.Delta.Value * 180 / Math.PI, 2);
        // Every peak must land within 0.05 pixel of where the new calibration puts it.
        Assert.All(result.DeviationsWithNewCalibration, d => Assert.True(Math.Abs(d.PixelDeviation) < 0.05));
    }

    [Fact]
    public void CalculateUHTSCalibration_RecoversGammaFocalLengthAndOffsetOfAKnownUHTSModel()
    {
        var pixels = new CCDPixelsInfos(1024, 1, 26, 26);
        var converter = new CCDChip_PixelToDistanceConverter(pixels);
        var grating = new Grating(GratingType.Grating, GratingNr.One, 600, "BLZ 500 nm");
        var steps = new UHTSRotationSteps(4000, 100);
        // The ground-truth UHTS model; the assertions below identify 1500 as its grating step
        // offset, 303 as its focal length and 26° as its gamma.
        ISpectrographPositioning truth = new UHTS_With_Errors_Model(grating.GroovesPerMM, 1500, 303, Angle.FromDegrees(26), steps);
        var peaks = new List<PeakInfoFromCalibSpectrumBase>();
        foreach (var line in new[] { 420.0, 500.0, 580.0, 660.0 })
            foreach (var center in new[] { line - 30, line, line + 30 })
            {
                // The position comes from the true model, so it carries that model's own step
                // value for the centre wavelength.
                var position = (UHTSSpectrographPosition)truth.SetSpectrographPosition(new Wavelength(center));
                var pixel = truth.GetPixelOfWavelengthForPosition(new Wavelength(line), position, converter);
                peaks.Add(new PeakInfoFromCalibSpectrumUHTS(new EmissionLineInfoUHTS("L" + line, new Wavelength(line), 2, true, true, true, 1, null), position, new DetectedPeakInfo(pixel, 3, 1000, 300), pixel));
            }
        // All the Fit… flags are False, so only the basic parameters are fitted.
        var info = CSVLoader.LoadCSV<UHTSInfo>("SpectrometerType;DisplayName;CalibrationStrategy;OrderOfPolynomial;NumberOfPositionsOnCCDChip;UnusedBorderPercent0To1;AutoIntensityMaxCCDCts;AutoIntensityOptimalCCDCts;HardwareID;FitFieldDistortion;FitFirstOrderSineCorrection;FitSecondOrderSineCorrection;FitCameraTiltAngle\n" +
                                               "UHTS300S_VIS;UHTS 300;UHTS_SingleMode;1;3;0.1;60000;30000;3;False;False;False;False\n").Single();
        // The defaults start from a 300 mm focal length and a gamma of 25°, away from the truth,
        // so a correct result proves that the fit moved them.
        var defaults = new CalibrationRelevantParameters_UHTS(steps, new UHTSDefaults(UHTSHardwareIdForEEPROM.UHTS300S_VIS, 1, 300, (float)(25 * Math.PI / 180), 0, 500, null),
            new UHTSGratingEEPROMData(0, true, 600, 500, (float)(1450 * 2 * Math.PI / 400000), (float)UHTSGratingEEPROMData.AdjustValueFromGamma(25 * Math.PI / 180), 0, 0, 0, 300, 0), UHTSRotationCorrectionOrder.None);

        // The starting model is built from the defaults alone, because no current calibration is
        // passed.
        var result = Spectrograph_Calibration_Calculator.CalculateUHTSCalibration(new DataForCalibration(grating, info, peaks).AsUHTSCalibrationData(),
            UHTS_With_Errors_Model.FromCurrentCalibrationOrFromDefaults(grating, null, defaults), pixels, defaults);

        Assert.Equal(26, result.CTCalibration.Gamma.Value * 180 / Math.PI, 2);
        Assert.Equal(303, result.CTCalibration.FocalLength, 1);
        Assert.Equal(1500, result.GratingStepOffset, 0);
        // With no rotation correction chosen, every pixel-shift table entry must stay at zero.
        Assert.All(result.PixelShiftLUT, shift => Assert.Equal(0, shift.Value));

        // With no focal length option to fit, the result reports the first guess of 300 mm that the model used.
        var current = UHTS_With_Errors_Model.FromCurrentCalibrationOrFromDefaults(grating, null, defaults);
        // Only Gamma and GratingOffset are listed as free parameters, so the focal length is held
        // at its starting value.
        var constraints = FitParameterConstraints.UHTSFitParameterConstraints_FromCurrentCalibration_AndDefaults(current.GetCurrentFitParameter(512), CzernyTurnerSpectrographOpticalProperties.FromUHTSCalibrationRelevantData(defaults, grating.GroovesPerMM),
            peaks.Cast<PeakInfoFromCalibSpectrumUHTS>().Select(p => p.EmissionLineUHTS).Distinct().ToList(), new[] { FitParameterName.Gamma, FitParameterName.GratingOffset }, UHTSRotationCorrectionOrder.None);
        ISpectrographParameterFitAlgorithm fit = new UHTSParameter_FitAlgorithm(grating.GroovesPerMM, steps, UHTSRotationCorrectionOrder.None, null, pixels, peaks.Cast<PeakInfoFromCalibSpectrumUHTS>());
        var unfitted = (UHTSSpectrograph_CalibrationResult)fit.GetSpectrographParameterFit(constraints);
        // Both the Czerny-Turner result and every focal length table entry keep the starting 300
        // mm.
        Assert.Equal(300, unfitted.CTCalibration.FocalLength, 3);
        Assert.All(unfitted.FocalLengthLUT, f => Assert.Equal(300, f.Value, 3));
    }

    [Fact]
    public void CalibrationCalculator_RecoversTheFixedGratingPolynomial()
    {
        var pixels = new CCDPixelsInfos(1024, 1, 26, 26);
        // The dispersion is 500 + 0.1·p + 1e-5·p² nm at pixel p.
        ISpectrographPositioning model = new Fixed_Grating_Model(new PolynomialParameter(new[] { 500.0, 0.1, 1e-5 }), 1024);
        // At pixel 512 this is 500 + 51.2 + 2.62144 = 553.82144 nm, which rounds to 554.
        var position = new SpectrographPosition(new Wavelength(Math.Round(500 + 0.1 * 512 + 1e-5 * 512 * 512))); // the model's own center
        var converter = new CCDChip_PixelToDistanceConverter(pixels);
        // Five lines between 505 and 600 nm, each placed at the pixel the model predicts; the
        // whole-pixel value and 20 describe the fixed line's expected position and range.
        var peaks = new[] { 505.0, 530.0, 560.0, 590.0, 600.0 }.Select(wl =>
        {
            var pixel = model.GetPixelOfWavelengthForPosition(new Wavelength(wl), position, converter);
            return new PeakInfoFromCalibSpectrumFixed(new EmissionLineInfoFixed("L" + wl, new Wavelength(wl), 2, true, true, (int)pixel, 20), position, new DetectedPeakInfo(pixel, 3, 1000, 300), pixel);
        }).ToList();
        var spectrum = new CalibrationSpectrumFixedGrating(new CCDSpectrumWithWavelengths(model.GetPixelWavelengthsForPosition(position, converter).Select(wl => wl.Value), new float[1024]), TimeSpan.FromSeconds(1), peaks);
        var info = CSVLoader.LoadCSV<FixedInfo>("SpectrometerType;DisplayName;CalibrationStrategy;OrderOfPolynomial;GratingName;GroovesPerMM;AutoIntensityMaxCCDCts;NumberOfAccumulations;MinimumIntensityforPeakFind;NumberOfCCDPixels;SizeOfCCDPixels\nFixed785;Fixed;Polynom_Fitting;2;G1200;1200;60000;1;100;1024;26\n").Single();

        // The fit starts from a linear guess, [499, 0.1], while the info asks for an order-2
        // polynomial, so three coefficients come back and must match the true ones.
        var result = Spectrograph_Calibration_Calculator.GetCalibrationAndPeakDeviations(new CalibrationRelevantParameters_FixedGrating(new[] { 499.0, 0.1 }, 1024), null,
            new Grating(GratingType.Grating, GratingNr.One, 1200, ""), pixels, info, new List<CalibrationSpectrumBase> { spectrum });

        var polynomial = Assert.IsType<FixedGratingSpectrograph_CalibrationResult>(result.NewCalibrationResult).PolynomialParameters;
        Assert.Equal(500.0, polynomial[0], 6);
        Assert.Equal(0.1, polynomial[1], 8);
        Assert.Equal(1e-5, polynomial[2], 10);
    }

    [Fact]
    public void CalibrationConstraints_RejectAResultOutsideTheDefaults()
    {
        var parameters = new CalibrationRelevantParameters_UHTS(new UHTSRotationSteps(4000, 100), new UHTSDefaults(UHTSHardwareIdForEEPROM.UHTS300S_VIS, 1, 300, (float)(25 * Math.PI / 180), 0, 500, null), null, UHTSRotationCorrectionOrder.None);
        // The given focal length fills both the Czerny-Turner result and the first LUT entry; lut2
        // sets only the 600 nm LUT entry, so the last case tests that entry alone.
        UHTSSpectrograph_CalibrationResult Result(double focalLength, double gammaDeg, double lut2) => new UHTSSpectrograph_CalibrationResult(
            new CzernyTurnerSpectrograph_CalibrationResult(Angle.FromDegrees(gammaDeg), 512, Angle.Zero, focalLength), new FieldDistortionError(0, 0), 0, null,
            new[] { new WavelengthDependentValue(new Wavelength(500), focalLength), new WavelengthDependentValue(new Wavelength(600), lut2) }, new[] { new WavelengthDependentValue(new Wavelength(500), 0) });

        // Defaults are 300 mm and 25°: a result at 305 mm, 27° and a LUT entry of 303 passes.
        Spectrograph_Calibration_Calculator.ThrowIfCalibrationResultDoesNotMatchCalibrationConstraints(CalibrationStrategy.UHTS_SingleMode, Result(305, 27, 303), parameters);
        // A focal length of 311 mm fails while the other values stay at their defaults.
        Assert.Throws<SpectrographCalibrationException>(() => Spectrograph_Calibration_Calculator.ThrowIfCalibrationResultDoesNotMatchCalibrationConstraints(CalibrationStrategy.UHTS_SingleMode, Result(311, 25, 300), parameters));
        // A gamma of 31° fails.
        Assert.Throws<SpectrographCalibrationException>(() => Spectrograph_Calibration_Calculator.ThrowIfCalibrationResultDoesNotMatchCalibrationConstraints(CalibrationStrategy.UHTS_SingleMode, Result(300, 31, 300), parameters));
        // A second LUT entry of 307 fails even though the main focal length is 300.
        Assert.Throws<SpectrographCalibrationException>(() => Spectrograph_Calibration_Calculator.ThrowIfCalibrationResultDoesNotMatchCalibrationConstraints(CalibrationStrategy.UHTS_SingleMode, Result(300, 25, 307), parameters));
    }

    [Fact]
    public void CurrentCalibrationConfig_AddsReplacesLoadsAndRemovesEntries()
    {
        // Removes any stored file so the test starts with no entries.
        File.Delete(ElvoTraDirectories.Instance.Service.Spectroscopy.CurrentSpectrographCalibrationFile);
        // Entries differ only in grating number; the first polynomial value tells the stored
        // versions apart.
        CurrentCalibrationEntryConfig Entry(int grating, double offset) => new CurrentCalibrationEntryConfig
        {
            Identifier = new CalibrationIdentifierConfig("Spec1", "CCD1", grating, 600),
            CalibrationResult = new FixedGratingCalibrationResultConfig { PolynomValues = new List<double> { offset, 0.1 } }
        };

        CurrentCalibrationConfigLoaderSaver.AddOrReplaceEntryAndSave(Entry(1, 500));
        CurrentCalibrationConfigLoaderSaver.AddOrReplaceEntryAndSave(Entry(2, 600));
        // Same identifier as the first call, so it replaces that entry instead of adding a third.
        CurrentCalibrationConfigLoaderSaver.AddOrReplaceEntryAndSave(Entry(1, 501));
        var loaded = CurrentCalibrationConfigLoaderSaver.LoadFromFile();

        Assert.Equal(2, loaded.Entries.Count);
        // The replaced grating-1 entry now comes after the grating-2 entry, so a replacement ends
        // up at the end of the list.
        Assert.Equal(new[] { 600.0, 501.0 }, loaded.Entries.Select(e => ((FixedGratingCalibrationResultConfig)e.CalibrationResult).PolynomValues[0]));
        CurrentCalibrationConfigLoaderSaver.RemoveEntryAndSave(new CalibrationIdentifierConfig("Spec1", "CCD1", 2, 600));
        Assert.Equal(1, CurrentCalibrationConfigLoaderSaver.LoadFromFile().Entries.Single().Identifier.GratingNumberBased1);
    }

    [Fact]
    public void SpectrumGeneration_PutsThePeaksOfSpectralLinesAtThePixelsOfTheDispersion()
    {
        // A linear dispersion of 500 + 0.1·p nm puts Ne1 (520 nm) at pixel 200 and Ne2 (550 nm) at
        // pixel 500.
        ISpectralDispersion dispersion = new FixedGrating_Dispersion(new PolynomialParameter(new[] { 500.0, 0.1 }), 1024);
        var converter = new CCDChip_PixelToDistanceConverter(new CCDPixelsInfos(1024, 1, 26, 26));
        var lines = SpectralLine.SpectralLinesFromEmissionLinesCSV(CSVLoader.LoadCSV<EmissionLineCSV>(EmissionLines), new[] { 1 }, TimeSpan.FromSeconds(1));

        // Each line is projected with the centre at 550 nm and turned into a Gauss peak with a 2 s
        // exposure and a fixed width of 3.
        var peaks = lines.Select(line => ProjectedSpectralLine.ProjectLineWithSpectrographToCamera(line, dispersion, new SpectrographPosition(new Wavelength(550)), converter))
                         .Select(projected => new GaussFunctionObject(GaussPeakParameter.MakeGaussPeakParameter(projected, TimeSpan.FromSeconds(2), new SpectralPeakWidthProvider_FixedPeakWidth(3))))
                         .ToList();
        // Each pixel's value is the sum of both peaks at that pixel.
        var spectrum = Enumerable.Range(0, 1024).Select(px => peaks.Sum(p => p.CalculateFunctionValue(px))).ToCCDSpectrum(new CCDProperties(2, 1, 100), false).ToList();

        // Returns the pixel with the highest value in [from, to).
        int PeakIn(int from, int to) => Enumerable.Range(from, to - from).OrderByDescending(px => spectrum[px]).First();
        Assert.Equal(200, PeakIn(100, 300));
        Assert.Equal(500, PeakIn(400, 600));
        // Far from both peaks, pixel 0 reads exactly 100.
        Assert.Equal(100, spectrum[0]);
        // Ne1 has strength 500 against Ne2's 300, so its peak is the higher one.
        Assert.True(spectrum[200] > spectrum[500]);

        // Between the first two VIS table rows (24.7 and 5 µm, spherical range 9 µm) the spot at the
        // optical centre stays below the 40 µm minimum widened by a defocus of 30 µm.
        ISpectralPeakWidthProvider distortion = SpectralPeakWidthProvider_WithOpticalDistortion.UHTS300S_VIS_SpectralPeakWidthProvider(converter);
        Assert.InRange(distortion.GetPeakWidth_Pixels_For_WavelengthAtPixel(new Wavelength(410), 512).Value, 40 / 26.0, 50 / 26.0);
    }

    [Fact]
    public void HarmonicDriveAndSineCorrections_ComputeTheirCorrectedSteps()
    {
        // The checks below pair each forward conversion with its inverse at the same values.
        var disc = new HarmonicDriveEncoderDiscProperties(50000, 0.01, 400000, 0, uint.MaxValue, 1000);
        var hd = new UHTS_GratingRotation_Correction_HarmonicDrive(new HarmonicDriveCorrectionParameter(1000, 0.01, new RotationSensorParameters(HarmonicDriveEncoderInfo.RSF_32Bit_50nm(), disc)));

        // 101000 motor steps give π/2·1.01 rad, and the reverse call maps that angle back to
        // 101000 steps.
        Assert.Equal(Math.PI / 2 * 1.01, hd.GetGratingRotation_FromStepperMotorPosition(101000).Value, 9);
        Assert.Equal(101000, hd.GetStepperMotorPosition_FromActualGratingRotation(Angle.FromRad(Math.PI / 2 * 1.01)), 6);
        // A harmonic drive position of 1001000 corresponds to 400000/(2π) steps, and the reverse
        // call maps it back.
        Assert.Equal(400000 / (2 * Math.PI), hd.CalculateStepPositionFromHDPosition(1001000), 6);
        Assert.Equal(1001000, hd.CalculateHarmonicDrivePosition(400000 / (2 * Math.PI)), 4);

        IUHTSRotationCorrectionCalculator sine = new UHTS_GratingRotation_Correction(new UHTSRotationCorrectionParameters(1000, new[] { new SineParameter(0.001, 0) }), new UHTSRotationSteps(4000, 100));
        // The single sine term adds 0.001 rad at 101000 steps, and the inverse removes it again to
        // four digits.
        Assert.Equal(Math.PI / 2 + 0.001, sine.GetGratingRotation_FromStepperMotorPosition(101000).Value, 9);
        Assert.Equal(101000, sine.GetStepperMotorPosition_FromActualGratingRotation(Angle.FromRad(Math.PI / 2 + 0.001)), 4);
    }
}
