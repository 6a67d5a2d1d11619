/*
 * Defines the persisted index. A manager holds a list of entries, and each entry summarises one
 * calibration run: identifier, data file name, type, success flag and timestamp. This lets callers
 * filter and sort runs without opening data files. ElvoTraSave attributes with fixed ids mark the
 * types and fields that are saved.
 */
using System;
using System.Collections.Generic;
using ElvoTra.Base.Persistence;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
	/// <summary>
	/// This class is used to save and load multiple calibration data. It keeps track of file names (hashed).
	/// </summary>
	[ElvoTraSave("26B09127-2694-4AAF-A131-0FEA351070EE")]
	public class CalibrationManagerConfig
	{
		[ElvoTraSave("3C2A550E-A9F0-486C-BAB3-42B71E6BCAFF")]
		public List<CalibrationManagerEntryConfig> Entries = new List<CalibrationManagerEntryConfig>();
	}

	[ElvoTraSave("9C33C5FB-1A26-43A4-879F-B089EDBEAC89")]
	public class CalibrationManagerEntryConfig
	{
		/// <summary>
		/// Builds a one-line label: short date, spectrograph, grating as "G" plus its number,
		/// grooves per mm, then type.
		/// </summary>
		public string ToDisplayString()
		{
			return DateTimeConfig.DateTime.ToShortDateString() + " - " + Identifier.SpectrographIdentifier + " - G" + Identifier.GratingNumberBased1 + " - " + Identifier.GratingGroovesPerMM +" g/mm - "+ Type;
		}

		[ElvoTraSave("3448E626-E889-4C3A-8152-8B39C8F3C1B4")]
		public CalibrationIdentifierConfig Identifier = new CalibrationIdentifierConfig();

		/// <summary>
		/// The name of the data file, relative to ConfigPath or to an extraction folder.
		/// </summary>
		[ElvoTraSave("62FCFD8F-DD59-46D1-B5B1-DDE7661E387E")]
		public string FileNameHash = "";

		[ElvoTraSave("CE20B37C-A88B-4C3F-9A3C-05640466AF5F")]
		public CalibrationType Type;

		[ElvoTraSave("D1CE7DCC-C940-485D-8603-34BF03C69424")]
		public bool CalibrationSuccessful;

		[ElvoTraSave("CCC218A9-5552-4BA1-9913-97A74A261902")]
		public ElvoTraDateTimeConfig DateTimeConfig = new ElvoTraDateTimeConfig();
	}
}
