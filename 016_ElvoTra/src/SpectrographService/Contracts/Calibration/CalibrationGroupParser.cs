/*
 * Turns three CSV texts (calibration definitions, emission lines and Raman peaks) into
 * CalibrationGroup objects for calibration. Parse loads and validates the rows and merges lines
 * and peaks into one lookup list. It then builds one group per spectrograph type, group name and
 * grating. Each definition row's EmissionLineID is resolved against the merged list and converted
 * into a line-info object whose concrete type depends on the row type (UHTS, fixed or Acton). Any
 * malformed or unresolved input raises ElvoTraParseException, except an unknown row/line
 * combination, which raises a plain Exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.SpectrographService.Contracts.Calibration
{
	public class CalibrationGroupParser
	{
		/// <summary>
		/// T selects which CalDefBaseCSV row type the definitions text is read as; the emission and
		/// Raman texts always use their fixed row types.
		/// </summary>
		public static IEnumerable<CalibrationGroup> Parse<T>(string aCalibrationDefinitionsCSVText, string aEmissionLinesCSVText, string aRamanPeaksCSVText) where T : CalDefBaseCSV
		{
			var calibrationDefinitionsCSV = CSVLoader.LoadCSV<T>(aCalibrationDefinitionsCSVText);
			var emissionLinesCSV = CSVLoader.LoadCSV<EmissionLineCSV>(aEmissionLinesCSVText);
			var ramanPeaksCSV = CSVLoader.LoadCSV<RamanPeaksCSV>(aRamanPeaksCSVText);

			// Validation runs before any group is built, so a blank name or ID anywhere fails the
			// whole parse.
			throwIfEmptyIDStringsOrGroupNames(calibrationDefinitionsCSV, emissionLinesCSV, ramanPeaksCSV);

			// Raman peaks and emission lines go into one list of the common base type, so a
			// definition's EmissionLineID may name either kind; the list is materialised once and
			// then searched per definition.
			var emissionLinesAndRamanPeaks = ramanPeaksCSV.Select(x => new RamanInfo(x.RamanPeakID, x.RamanShift, x.SignalStrength)).Cast<EmissionLineOrRamanInfo>().
				Concat(emissionLinesCSV.Select(x => new EmissionInfo(x.EmissionLineID, x.WavelengthNM, x.SearchRangeNM))).ToList();

			return createAllCalibrationGroups(calibrationDefinitionsCSV, emissionLinesAndRamanPeaks);
		}

		/// <summary>
		/// The checks run in a fixed order, so only the first kind of blank field found is
		/// reported.
		/// </summary>
		private static void throwIfEmptyIDStringsOrGroupNames(IEnumerable<CalDefBaseCSV> aCalibDefinitionsCSV, IEnumerable<EmissionLineCSV> aEmissionLinesCSV, IEnumerable<RamanPeaksCSV> aRamanPeaksCSV)
		{
			if (aCalibDefinitionsCSV.Any(x => string.IsNullOrWhiteSpace(x.CalibrationGroupName)))
			{
				throw new ElvoTraParseException("Empty Calibration Group Names not allowed");
			}
			if (aCalibDefinitionsCSV.Any(x => string.IsNullOrWhiteSpace(x.EmissionLineID)))
			{
				throw new ElvoTraParseException("Empty EmissionLineIDs not allowed in Calibration Definitions");
			}
			if (aEmissionLinesCSV.Any(x => string.IsNullOrWhiteSpace(x.EmissionLineID)))
			{
				throw new ElvoTraParseException("Empty EmissionLineIDs not allowed in Emission Line Definitions");
			}
			if (aRamanPeaksCSV.Any(x => string.IsNullOrWhiteSpace(x.RamanPeakID)))
			{
				throw new ElvoTraParseException("Empty RamanPeakIDs not allowed in Emission Line Definitions");
			}
		}

		/// <summary>
		/// Example: a row with SpectrometerTypeList "A B", GratingGroovesList "600 1200" and group
		/// "Hg" yields four groups: A/600, A/1200, B/600 and B/1200.
		/// </summary>
		private static IEnumerable<CalibrationGroup> createAllCalibrationGroups(IEnumerable<CalDefBaseCSV> aCalibDefinitionsCSV, IEnumerable<EmissionLineOrRamanInfo> aLinesAndPeaks)
		{
			var definitionsList = new List<CalibrationGroup>();

			// Each row is fanned out once per distinct space-separated type and then regrouped by
			// type, so a row listing several types lands in each type's group.
			foreach (var spectrometer in aCalibDefinitionsCSV.SelectMany(x => x.SpectrometerTypeList.Split(' ').Select(t => t.Trim()).Distinct().Select(t => new { Type = t, Def = x })).GroupBy(x => x.Type, x => x.Def).ToList())
			{
				// The key already came from a split on spaces, so this split yields just the key
				// itself.
				var spectrographTypeList = spectrometer.Key.Split(' ').Select(x => x.Trim()).ToList();
				foreach (var spectrographType in spectrographTypeList)
				{
					foreach (var nameGroup in spectrometer.GroupBy(x => x.CalibrationGroupName).ToList())
					{
						// getGratingToDefinitionDict splits the rows of one name group by grating,
						// and each grating becomes its own CalibrationGroup.
						var calibrationGroup = getGratingToDefinitionDict(nameGroup).Select(aGrating => createCalibrationGroup(aLinesAndPeaks, spectrographType, nameGroup.Key, aGrating.Key, aGrating.Value)).ToList();
						definitionsList.AddRange(calibrationGroup);
					}
				}
			}

			return definitionsList;
		}

		/// <summary>
		/// Maps each grating groove number to every row that lists it, each paired with that row's
		/// typical peak width for the grating.
		/// </summary>
		private static Dictionary<int, List<DefinitionsAndTypicalPeakWidth>> getGratingToDefinitionDict(IEnumerable<CalDefBaseCSV> aDefinitions)
		{
			var dict = new Dictionary<int, List<DefinitionsAndTypicalPeakWidth>>();

			foreach (var def in aDefinitions)
			{
				// Stays null for non-UHTS rows, which carry no peak widths, so their entries get a
				// null width.
				var typicalPeakWidthUMArray = (float?[])null;
				var gratingNrArray = parseGratingNumbers(def);

				if (def is CalDefUHTSCSV uhtsDef)
				{
					typicalPeakWidthUMArray = parseTypicalPeakWidths(uhtsDef);
					// UHTS rows give one width per grating, matched by position in the two lists.
					if (gratingNrArray.Length != typicalPeakWidthUMArray.Length)
					{
						throw new ElvoTraParseException("Number of Gratings does not match number of Typical Peak Widths: " + getCalibrationDefinitionErrorInfo(def));
					}
				}

				foreach (var gratingNr in gratingNrArray)
				{
					var definitionsList = new List<DefinitionsAndTypicalPeakWidth>();
					// Rows sharing a grating are appended to the same list, which is stored in the
					// dictionary the first time that grating is seen.
					if (dict.ContainsKey(gratingNr))
					{
						definitionsList = dict[gratingNr];
					}
					else
					{
						dict[gratingNr] = definitionsList;
					}

					var typicalPeakWidthUM = (float?)null;
					if (typicalPeakWidthUMArray != null)
					{
						// IndexOf finds the first occurrence, so a grating repeated within one row
						// takes the first width each time.
						var gratingNrIndex = gratingNrArray.ToList().IndexOf(gratingNr);
						typicalPeakWidthUM = typicalPeakWidthUMArray[gratingNrIndex];
					}
					var definitionsAndTypicalPeakWidth = new DefinitionsAndTypicalPeakWidth(def, typicalPeakWidthUM);

					definitionsList.Add(definitionsAndTypicalPeakWidth);
				}
			}

			return dict;
		}

		private static int[] parseGratingNumbers(CalDefBaseCSV aData)
		{
			// The Select runs lazily inside ToArray, where any token that int.Parse rejects is
			// rethrown with the token and the row info; a blank list or doubled spaces produce
			// empty tokens that fail here.
			var parsedGratings = aData.GratingGroovesList.Trim().Split(' ').ToArray().Select(s =>
			{
				try
				{
					return int.Parse(s);
				}
				catch
				{
					throw new ElvoTraParseException("Could not parse Grating grooves: \"" + s + "\" for " + getCalibrationDefinitionErrorInfo(aData));
				}
			}).ToArray();

			if (!parsedGratings.Any())
			{
				throw new ElvoTraParseException("No gratings defined for " + getCalibrationDefinitionErrorInfo(aData));
			}

			return parsedGratings;
		}

		private static float?[] parseTypicalPeakWidths(CalDefUHTSCSV aData)
		{
			var peakWidths = aData.TypicalPeakWidthUMList.Trim().Split(' ').ToArray().Select(s =>
			{
				try
				{
					var parsedPeakwidth = s.ParseFloatInvariant();
					// A negative width is kept as null rather than rejected.
					return parsedPeakwidth < 0 ? (float?)null : parsedPeakwidth;
				}
				catch
				{
					throw new ElvoTraParseException("Could not parse Typical Peak Widths: \"" + s + "\" for " + getCalibrationDefinitionErrorInfo(aData));
				}
			}).ToArray();

			if (!peakWidths.Any())
			{
				throw new ElvoTraParseException("No Typical Peak Widths defined for " + getCalibrationDefinitionErrorInfo(aData));
			}

			return peakWidths;
		}

		/// <summary>
		/// Identifies a definition row in error messages by its type list, grating list and line
		/// ID.
		/// </summary>
		private static string getCalibrationDefinitionErrorInfo(CalDefBaseCSV aData)
		{
			return aData.SpectrometerTypeList + " | " + aData.GratingGroovesList + " | " + aData.EmissionLineID;
		}

		private static CalibrationGroup createCalibrationGroup(IEnumerable<EmissionLineOrRamanInfo> aPeaksAndLines, string aSpectrographType, string aGroupName, int aGratingGrooves, IEnumerable<DefinitionsAndTypicalPeakWidth> aDefinitions)
		{
			// Every row of the group is resolved into its line info before the type check, so a
			// missing ID is reported first.
			var lineInfos = aDefinitions.Select(x => createLineInfos(aPeaksAndLines, x)).ToArray();
			throwIfNotAllLineTypesAreEqual(lineInfos);

			return new CalibrationGroup(aGroupName, aSpectrographType, new SpectrographMath.GratingGroovesPerMM(aGratingGrooves), lineInfos);
		}

		private static void throwIfNotAllLineTypesAreEqual(IEnumerable<EmissionLineInfoBase> aLineInfos)
		{
			// An empty group passes; otherwise every line info must share the first one's concrete
			// type.
			var firstLineInfo = aLineInfos.FirstOrNull();
			if (firstLineInfo != null)
			{
				if (aLineInfos.Any(x => x.GetType() != firstLineInfo.GetType()))
				{
					throw new ElvoTraParseException("Calibration Group mixes different Emission Line Info Types");
				}
			}
		}

		private static EmissionLineInfoBase createLineInfos(IEnumerable<EmissionLineOrRamanInfo> aPeaksAndLines, DefinitionsAndTypicalPeakWidth aDef)
		{
			// The ID is searched in the merged emission and Raman list; an ID in neither table
			// throws.
			var line = aPeaksAndLines.SingleOrNull(y => y.ID == aDef.CalDef.EmissionLineID);
			if (line == null)
			{
				throw new ElvoTraParseException("Emission Line ID \"" + aDef.CalDef.EmissionLineID + "\" not found in Emission or Raman Peak Table");
			}
			return convertEmissionLineCSV(aDef, line);
		}

		private static EmissionLineInfoBase convertEmissionLineCSV(DefinitionsAndTypicalPeakWidth aDefWithTypical, EmissionLineOrRamanInfo aLine)
		{
			var def = aDefWithTypical.CalDef;

			// UHTS and Acton rows accept only emission lines, while fixed rows accept either kind.
			if (def is CalDefUHTSCSV uhtsDef)
			{
				if (!(aLine is EmissionInfo emissionInfo))
				{
					throw new ElvoTraParseException("Expecting Emission Line but got Raman Peak for UHTS");
				}
				return new EmissionLineInfoUHTS(aLine.ID, new SpectrographMath.Wavelength(emissionInfo.WavelengthNM), emissionInfo.SearchRangeNM, def.UseForCalibration, def.UseForVerification, uhtsDef.FixPixelShiftToZero, uhtsDef.FocalLengthGroupIndex, aDefWithTypical.TypicalPeakWidthUM);
			}
			else if (def is CalDefFixedCSV fixedDef)
			{
				if (aLine is RamanInfo ramanInfo)
				{
					// A Raman peak has no wavelength of its own, so wavelength and search range
					// are set to 0 and the Raman shift and signal strength are passed instead.
					return new EmissionLineInfoFixedRaman(aLine.ID, new SpectrographMath.Wavelength(0), 0, def.UseForCalibration, def.UseForVerification, fixedDef.PixelPosition, fixedDef.PixelRange, ramanInfo.RamanShift, ramanInfo.SignalStrength);
				}
				else if (aLine is EmissionInfo emissionInfo)
				{
					return new EmissionLineInfoFixed(aLine.ID, new SpectrographMath.Wavelength(emissionInfo.WavelengthNM), emissionInfo.SearchRangeNM, def.UseForCalibration, def.UseForVerification, fixedDef.PixelPosition, fixedDef.PixelRange);
				}
			}
			else if (def is CalDefActonCSV actonDef)
			{
				if (!(aLine is EmissionInfo emissionInfo))
				{
					throw new ElvoTraParseException("Expecting Emission Line but got Raman Peak for Acton");
				}
				return new EmissionLineInfoActon(aLine.ID, new SpectrographMath.Wavelength(emissionInfo.WavelengthNM), emissionInfo.SearchRangeNM, def.UseForCalibration, def.UseForVerification);
			}

			// Reached for any other row type, or a fixed row whose line is neither emission nor
			// Raman.
			throw new Exception("Spectrograph Type not implemented");
		}

		/// <summary>
		/// Pairs one definition row with its typical peak width for a single grating; the width is
		/// null for non-UHTS rows or a negative entry.
		/// </summary>
		private class DefinitionsAndTypicalPeakWidth
		{
			public readonly CalDefBaseCSV CalDef;
			public readonly float? TypicalPeakWidthUM;

			public DefinitionsAndTypicalPeakWidth(CalDefBaseCSV calDef, float? typicalPeakWidthUM)
			{
				CalDef = calDef;
				TypicalPeakWidthUM = typicalPeakWidthUM;
			}
		}
	}
}
