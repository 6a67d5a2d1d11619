/*
 * Extension and static helpers for ArbitrarySpacedRamanSpectrumDB, whose X axis is stored in
 * nanometres at arbitrary spacing. They convert it into a wavenumber-based SpectrumWithCaption, a
 * non-DB spectrum or an equidistant spectrum, and compare X axes. They also clone, build random
 * test spectra and create new entries from imported spectra. Every new DB spectrum built here gets
 * a fresh DatabaseIdentifier, except the clone, which reuses the source's identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.TrueMatch.Contracts
{
	public static class ArbitrarySpacedHelper
	{
		public static SpectrumWithCaption ToSpectrumWithCaption(this ArbitrarySpacedRamanSpectrumDB aData)
		{
			// The converter returns Y and wavenumber X together, so the caption is paired with
			// both arrays taken from that one result rather than from aData.
			WavenumberConverter.YDataAndXDataWavenumber tmp = WavenumberConverter.NanometerToWavenumberTakeOnlyCorrectWavenumbers(aData.YData, aData.XDataNanometer, aData.ExcitationWavelength);
			return new SpectrumWithCaption(aData.Caption, tmp.YData, tmp.XDataWavenumber);
		}

		public static ArbitrarySpacedRamanSpectrum ToArbitrarySpacedNonDB(this ArbitrarySpacedRamanSpectrumDB aData)
		{
			return new ArbitrarySpacedRamanSpectrum(aData.Caption, aData.ExcitationWavelength, aData.XDataNanometer, aData.YData) { MetaData = aData.MetaData };
		}

		public static EquidistantRamanSpectrum CreateEquidistantRamanSpectrum(this ArbitrarySpacedRamanSpectrumDB aData)
		{
			EquidistantDataHelper.EquidistantInfo tmp = EquidistantDataHelper.CreateEquidistantInfo(aData.YData, aData.XDataNanometer, aData.ExcitationWavelength);
			// SpectrumID, DatabaseID and SampleID are copied onto the new identifier.
			DatabaseIdentifier identifier = DatabaseIdentifier.CreateNew();
		    identifier.SpectrumID = aData.Identifier.SpectrumID;
		    identifier.DatabaseID = aData.Identifier.DatabaseID;
		    identifier.SampleID = aData.Identifier.SampleID;
            return new EquidistantRamanSpectrum(identifier, aData.Caption, aData.ExcitationWavelength, tmp.YData, tmp.Trans);
		}

		public static bool HasEqualXTransformation(ArbitrarySpacedRamanSpectrumDB s1, ArbitrarySpacedRamanSpectrumDB s2)
		{
			// A tolerance of 1e-30 acts as exact equality for wavelength-sized values. The
			// wavelength is checked first, then the count, so the loop below never indexes past a
			// shorter array.
			if (Math.Abs(s2.ExcitationWavelength - s1.ExcitationWavelength) > 1e-30)
				return false;
			if (s2.NumValues != s1.NumValues)
				return false;
			for (int i = 0; i < s1.NumValues; i++)
			{
				if (Math.Abs(s1.XDataNanometer[i] - s2.XDataNanometer[i]) > 1e-30)
					return false;
			}
			return true;
		}

		/// <summary>
		/// X data is always copied. Y data is copied when null is passed, and otherwise the given
		/// array is used as passed. MetaData is not carried over, and the same Identifier reference
		/// is handed to the new spectrum.
		/// </summary>
		public static ArbitrarySpacedRamanSpectrumDB CloneWithoutMetaData(ArbitrarySpacedRamanSpectrumDB aSpectrum, float[] aNewYDataOrNull = null)
		{
			if (aNewYDataOrNull == null)
				aNewYDataOrNull = aSpectrum.YData.ToArray();
			else if (aNewYDataOrNull.Length != aSpectrum.YData.Length)
				throw new ArgumentException("aNewYDataOrNull has wrong array size");
			return new ArbitrarySpacedRamanSpectrumDB(aSpectrum.Identifier, aSpectrum.Caption, aSpectrum.ExcitationWavelength, aSpectrum.XDataNanometer.ToArray(), aNewYDataOrNull);
		}

		#region private
		/// <summary>
		/// A single generator is shared by both dummy factories.
		/// </summary>
		private static readonly Random r = new Random();
		#endregion private

		public static ArbitrarySpacedRamanSpectrumDB CreateDummy(int aNumPixels, string aName = "Dummy")
		{
			double[] xData = new double[aNumPixels];
			float[] yData = new float[aNumPixels];
			for (int i = 0; i < aNumPixels; i++)
			{
				// For example, aNumPixels = 3 gives X values of 532.0, 532.1 and 532.2 nm,
				// starting at the 532.0 excitation wavelength. Y values are random in [0, 1).
				xData[i] = 532.0 + 0.1 * i;
				yData[i] = (float)r.NextDouble();
			}
			return new ArbitrarySpacedRamanSpectrumDB(DatabaseIdentifier.CreateNew(), aName, 532.0, xData, yData);
		}

		public static ArbitrarySpacedRamanSpectrumDB CreateDummyBadXAxis(int aNumPixels, string aName = "Dummy")
		{
			double[] xData = new double[aNumPixels];
			float[] yData = new float[aNumPixels];
			for (int i = 0; i < aNumPixels; i++)
			{
				// X runs 0, 1, 2, … nm, all below the 532.0 excitation wavelength passed to the
				// constructor.
				xData[i] = 0.0 + 1.0 * i;
				yData[i] = (float)r.NextDouble();
			}
			return new ArbitrarySpacedRamanSpectrumDB(DatabaseIdentifier.CreateNew(), aName, 532.0, xData, yData);
		}

		public static ArbitrarySpacedRamanSpectrumDB FromImportedSpectrum(Base.Persistence.SpectrumImporter.ImportedSpectrum i, string aCaptionOverride = null)
		{
			string caption = i.Caption;
			// Only null keeps the imported caption; an empty string still replaces it.
			if (aCaptionOverride != null)
				caption = aCaptionOverride;
			// If MetaData is non-null and not a Dictionary<string, object>, the cast throws
			// InvalidCastException. A null MetaData passes through as null.
			return new ArbitrarySpacedRamanSpectrumDB(DatabaseIdentifier.CreateNew(), caption, i.ExcitationWavelength, i.XDataNanometer, i.YData) { MetaData = (Dictionary<string, object>)i.MetaData };
		}
	}
}
