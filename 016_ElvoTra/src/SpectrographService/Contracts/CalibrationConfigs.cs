/*
 * Converts spectrograph calibration results into persistable config objects and back, and declares
 * those config classes with their ElvoTraSave identifiers. ResultToConfig and ConfigToResult each
 * test the runtime type and hand off to a private helper for that kind, throwing for any type they
 * do not handle. The UHTS kind carries an optional EEPROM section that is converted only when
 * present. The Czerny-Turner kind takes grating offset and G-adjust from a
 * CalibrationRelevantParameters_Acton argument; ConfigToResult does not restore them.
 * CalibrationIdentifierConfig keys stored calibrations by spectrograph, CCD, 1-based grating
 * number and whole grooves per mm.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel;
using ElvoTra.Base.Persistence;

namespace ElvoTra.SpectrographService.Contracts
{
	static public class CalibrationConfigConverter
	{
		/// <summary>
		/// The parameter argument is used only in the Czerny-Turner branch, where it is cast to
		/// CalibrationRelevantParameters_Acton. Any other parameter type makes that cast throw
		/// InvalidCastException. A null argument passes the cast and then fails inside
		/// toActonConfig when its fields are read.
		/// </summary>
		static public CalibrationResultConfigBase ResultToConfig(SpectrographMath.SpectrographCalibration_Result result, CalibrationRelevantParametersBase CalibrationRelevantParameter)
		{
			if (result is SpectrographMath.UHTSSpectrograph_CalibrationResult aUHTSResult)
				return toUHTSConfig(aUHTSResult);

			if (result is SpectrographMath.FixedGratingSpectrograph_CalibrationResult aFixedGratingResult)
				return toFixedGratingConfig(aFixedGratingResult);

			// Czerny-Turner results are stored as the Acton config kind, so ConfigToResult gives
			// back a CzernyTurnerSpectrograph_CalibrationResult for them.
			if (result is SpectrographMath.CzernyTurnerSpectrograph_CalibrationResult aActonResult)
				return toActonConfig(aActonResult, (CalibrationRelevantParameters_Acton)CalibrationRelevantParameter);

			// A null result also ends up here, because an `is` test against null is false.
			throw new Exception("Unknown Type.");
		}

		/// <summary>
		/// Every collection is rebuilt with Select(...).ToList(), so the config holds its own lists
		/// rather than sharing them with the result. Sine terms and LUT entries keep their order.
		/// </summary>
		static private UHTSSpectrographCalibrationResultConfig toUHTSConfig(SpectrographMath.UHTSSpectrograph_CalibrationResult aResult)
		{
			var config = new UHTSSpectrographCalibrationResultConfig
			{
				CzernyTurnerResult = new CzernyTurnerCalibrationResultConfig
				{
					CenterPixel = aResult.CTCalibration.CenterPixel,
					DeltaRad = aResult.CTCalibration.Delta,
					FocalLengthMM = aResult.CTCalibration.FocalLength,
					GammaRad = aResult.CTCalibration.Gamma
				},
				GratingStepOffset = aResult.GratingStepOffset,
				SineParameters = aResult.SineErrorCorrection.Select(x => new SineParameterConfig { AmplitudeRad = x.Amplitude_Rad, PhaseSteps = x.Phase_Steps }).ToList(),
				FieldDistortionCorrectionCubicFactor = aResult.FieldDistortionCorrection.CubicFactor,
				FieldDistortionCorrectionSquareFactor = aResult.FieldDistortionCorrection.SquareFactor,
				FocalLengthLUT = aResult.FocalLengthLUT.Select(x => new WavelengthDependentValueConfig { WavelengthNM = x.Wavelength, Value = x.Value }).ToList(),
				PixelShiftLUT = aResult.PixelShiftLUT.Select(x => new WavelengthDependentValueConfig { WavelengthNM = x.Wavelength, Value = x.Value }).ToList()
			};

			// If the result has no EEPROM values, EEPROMValuesOrNull keeps its default of null in
			// the config.
			if (aResult.EEPROMValuesOrNull != null)
			{
				var eepromConfig = new UHTSSpectrographEEPROMCalibrationResultConfig
				{
					CzernyTurnerResult = new CzernyTurnerCalibrationResultConfig
					{
						CenterPixel = aResult.EEPROMValuesOrNull.CTCalibration.CenterPixel,
						DeltaRad = aResult.EEPROMValuesOrNull.CTCalibration.Delta,
						FocalLengthMM = aResult.EEPROMValuesOrNull.CTCalibration.FocalLength,
						GammaRad = aResult.EEPROMValuesOrNull.CTCalibration.Gamma
					},
					GratingOffsetRad = aResult.EEPROMValuesOrNull.GratingOffsetRad,
					SinusCorrectionAmplitudeRad = aResult.EEPROMValuesOrNull.SinusCorrection.Amplitude_Rad,
					SinusCorrectionPhaseRad = aResult.EEPROMValuesOrNull.SinusCorrection.Phase_Rad
				};

				config.EEPROMValuesOrNull = eepromConfig;
			}

			return config;
		}

		/// <summary>
		/// ToList copies the polynomial parameters, so the config's list is separate from the
		/// result's sequence.
		/// </summary>
		static private FixedGratingCalibrationResultConfig toFixedGratingConfig(SpectrographMath.FixedGratingSpectrograph_CalibrationResult aResult)
		{
			return new FixedGratingCalibrationResultConfig
			{
				PolynomValues = aResult.PolynomialParameters.ToList(),
			};
		}

		/// <summary>
		/// Gamma and Delta are stored through their Value properties. Offset and G-adjust come from
		/// the relevant-parameters object, not from the result.
		/// </summary>
		static private ActonSpectrographCalibrationResultConfig toActonConfig(SpectrographMath.CzernyTurnerSpectrograph_CalibrationResult aResult, CalibrationRelevantParameters_Acton actonRelevantData)
		{
			return new ActonSpectrographCalibrationResultConfig
			{
				CzernyTurnerResult = new CzernyTurnerCalibrationResultConfig
				{
					GammaRad = aResult.Gamma.Value,
					CenterPixel = aResult.CenterPixel,
					DeltaRad = aResult.Delta.Value,
					FocalLengthMM = aResult.FocalLength
				},
				GratingOffset = actonRelevantData.OffsetValue,
				GratingGAdjust = actonRelevantData.GAdjustValue
			};
		}

		/// <summary>
		/// This is the inverse dispatch. Null, and any other subtype, throw. That includes
		/// UHTSSpectrographEEPROMCalibrationResultConfig, which is only read here as the nested
		/// EEPROMValuesOrNull of a UHTS config.
		/// </summary>
		static public SpectrographMath.SpectrographCalibration_Result ConfigToResult(CalibrationResultConfigBase aConfig)
		{
			if (aConfig is UHTSSpectrographCalibrationResultConfig aUHTSConfig)
				return toResult(aUHTSConfig);

			if (aConfig is FixedGratingCalibrationResultConfig aFixedGratingConfig)
				return toResult(aFixedGratingConfig);

			if (aConfig is ActonSpectrographCalibrationResultConfig aActonConfig)
				return toResult(aActonConfig);

			throw new Exception("Unknown Type.");
		}
		/// <summary>
		/// Angles stored in radians are wrapped back with Angle.FromRad. The two LUTs are
		/// materialised with ToList.
		/// </summary>
		static private SpectrographMath.UHTSSpectrograph_CalibrationResult toResult(UHTSSpectrographCalibrationResultConfig aConfig)
		{
			var CTCalibration = new SpectrographMath.CzernyTurnerSpectrograph_CalibrationResult(
				SpectrographMath.Angle.FromRad(aConfig.CzernyTurnerResult.GammaRad),
				aConfig.CzernyTurnerResult.CenterPixel,
				SpectrographMath.Angle.FromRad(aConfig.CzernyTurnerResult.DeltaRad),
				aConfig.CzernyTurnerResult.FocalLengthMM);

			// Unlike the LUTs, this projection is passed on as a deferred sequence and is not
			// turned into a list here.
			var sineParameters = aConfig.SineParameters.Select(x => new SpectrographMath.SineParameter(x.AmplitudeRad, x.PhaseSteps));
			var fieldDistortionCorrection = new SpectrographMath.FieldDistortionError(aConfig.FieldDistortionCorrectionSquareFactor, aConfig.FieldDistortionCorrectionCubicFactor);
			var focalLengthLUT = aConfig.FocalLengthLUT.Select(x => new SpectrographMath.WavelengthDependentValue(new SpectrographMath.Wavelength(x.WavelengthNM), x.Value)).ToList();
			var pixelShiftLUT = aConfig.PixelShiftLUT.Select(x => new SpectrographMath.WavelengthDependentValue(new SpectrographMath.Wavelength(x.WavelengthNM), x.Value)).ToList();

			// This stays null when the config has no EEPROM section, and the result then receives
			// null for it.
			SpectrographMath.UHTSSpectrograph_EEPROM_CalibrationResult? eepromResult = null;
			if (aConfig.EEPROMValuesOrNull != null)
			{
				var CTCalibrationEEPROM = new SpectrographMath.CzernyTurnerSpectrograph_CalibrationResult(
					SpectrographMath.Angle.FromRad(aConfig.EEPROMValuesOrNull.CzernyTurnerResult.GammaRad),
					aConfig.EEPROMValuesOrNull.CzernyTurnerResult.CenterPixel,
					SpectrographMath.Angle.FromRad(aConfig.EEPROMValuesOrNull.CzernyTurnerResult.DeltaRad),
					aConfig.EEPROMValuesOrNull.CzernyTurnerResult.FocalLengthMM);

				// The EEPROM section holds a single sine term with its phase in radians, while the
				// main SineParameters list stores phase in steps.
				var sineParametersEEPROM = new SpectrographMath.SinusError_EEPROMImplementation(aConfig.EEPROMValuesOrNull.SinusCorrectionAmplitudeRad, aConfig.EEPROMValuesOrNull.SinusCorrectionPhaseRad);

				eepromResult = new SpectrographMath.UHTSSpectrograph_EEPROM_CalibrationResult(CTCalibrationEEPROM,
					aConfig.EEPROMValuesOrNull.GratingOffsetRad,
					sineParametersEEPROM);
			}

			return new SpectrographMath.UHTSSpectrograph_CalibrationResult(
				CTCalibration,
				fieldDistortionCorrection,
				aConfig.GratingStepOffset,
				sineParameters,
				focalLengthLUT,
				pixelShiftLUT,
				eepromResult
				);
		}

		static private SpectrographMath.FixedGratingSpectrograph_CalibrationResult toResult(FixedGratingCalibrationResultConfig aConfig)
		{
			return new SpectrographMath.FixedGratingSpectrograph_CalibrationResult(aConfig.PolynomValues);
		}

		/// <summary>
		/// Only the Czerny-Turner values are rebuilt. GratingOffset and GratingGAdjust in the
		/// config are not part of the returned result.
		/// </summary>
		static private SpectrographMath.CzernyTurnerSpectrograph_CalibrationResult toResult(ActonSpectrographCalibrationResultConfig aConfig)
		{
			var CTCalibration = new SpectrographMath.CzernyTurnerSpectrograph_CalibrationResult(
				SpectrographMath.Angle.FromRad(aConfig.CzernyTurnerResult.GammaRad),
				aConfig.CzernyTurnerResult.CenterPixel,
				SpectrographMath.Angle.FromRad(aConfig.CzernyTurnerResult.DeltaRad),
				aConfig.CzernyTurnerResult.FocalLengthMM);

			return CTCalibration;
		}
	}

	/// <summary>
	/// The GUIDs in ElvoTraSave identify types and fields in stored data. Changing one makes
	/// earlier saved data unreadable under that name.
	/// </summary>
	[ElvoTraSave("FABDB92C-D2C2-490D-87B8-4617804E20E8")]
	abstract public class CalibrationResultConfigBase
	{
		protected CalibrationResultConfigBase()
		{
		}
	}

	/// <summary>
	/// This is version 2 of the stored layout. Data saved under an earlier version is adapted by
	/// LoadCompatible.
	/// </summary>
	[ElvoTraSave("DBB71B35-B9D5-41D9-9544-8FD20DCB446F", Version = 2)]
	public class UHTSSpectrographCalibrationResultConfig : CalibrationResultConfigBase, ILoadCompatible
	{
		[ElvoTraSave("D3C0AFE6-A29E-4A6C-844D-5A37B1B8321E")]
		public double GratingStepOffset;

		[ElvoTraSave("2D863A4C-56B7-446B-A271-F86347EF6C8E")]
		public double FieldDistortionCorrectionSquareFactor;
		[ElvoTraSave("8D446755-5445-4640-B5B1-49FDA1E171FB")]
		public double FieldDistortionCorrectionCubicFactor;
		[ElvoTraSave("E191957E-B0D6-45EC-ADC0-53725411CB21")]
		public UHTSSpectrographEEPROMCalibrationResultConfig? EEPROMValuesOrNull;

		/// <summary>
		/// Data older than version 2 held exactly two sine corrections as four separate doubles.
		/// These are read by their former GUIDs and names and turned into a two-entry
		/// SineParameters list, first order then second. For version 2 data this does nothing,
		/// because SineParameters is loaded directly.
		/// </summary>
		public void LoadCompatible(LoadCompatibleContent aDescription)
		{
			if (aDescription.GetVersion<UHTSSpectrographCalibrationResultConfig>() < 2)
			{
				// The old phase fields go into PhaseSteps unchanged, with no unit conversion.
				var FirstOrderSinusCorrection_Amplitude_Rad = aDescription.GetPropertyObject<double>("7308DAD8-AAD7-46B1-9D14-0EBD6BF161FD", "FirstOrderSinusCorrectionAmplitudeRad");
				var FirstOrderSinusCorrection_Phase_StepsRad = aDescription.GetPropertyObject<double>("65186470-2EBB-44F0-800C-B16FD3BAD658", "FirstOrderSinusCorrectionPhaseSteps");

				var SecondOrderSinusCorrection_Amplitude_Rad = aDescription.GetPropertyObject<double>("13D2A6E8-CBF3-4DC9-9B2F-D66C1F29FC82", "SecondOrderSinusCorrectionAmplitudeRad");
				var SecondOrderSinusCorrection_Phase_StepsRad = aDescription.GetPropertyObject<double>("6C4687EE-1425-4079-A910-0CFE346CA189", "SecondOrderSinusCorrectionPhaseSteps");

				SineParameters = new List<SineParameterConfig>
				{
					new SineParameterConfig { AmplitudeRad = FirstOrderSinusCorrection_Amplitude_Rad, PhaseSteps = FirstOrderSinusCorrection_Phase_StepsRad },
					new SineParameterConfig { AmplitudeRad = SecondOrderSinusCorrection_Amplitude_Rad, PhaseSteps = SecondOrderSinusCorrection_Phase_StepsRad }
				};
			}
		}

		[ElvoTraSave("32898E5D-AAFD-44B5-8CBA-FF40FD934B4C")]
		public CzernyTurnerCalibrationResultConfig CzernyTurnerResult = new CzernyTurnerCalibrationResultConfig();
		/// <summary>
		/// FirstVersion = 2 marks this field as present only in version 2 data and later. Older
		/// data gets it from LoadCompatible.
		/// </summary>
		[ElvoTraSave("DA2DEA3F-2641-4EC3-98D0-0F96DB7EAAE3", FirstVersion = 2)]
		public List<SineParameterConfig> SineParameters = new List<SineParameterConfig>();
		[ElvoTraSave("5879AA24-11AC-47B2-96F2-AC68BAC501D1")]
		public List<WavelengthDependentValueConfig> FocalLengthLUT = new List<WavelengthDependentValueConfig>();
		[ElvoTraSave("D6DA53BF-681F-4715-9340-F1BD7AEF2BE7")]
		public List<WavelengthDependentValueConfig> PixelShiftLUT = new List<WavelengthDependentValueConfig>();

	}
	[ElvoTraSave("02C64B48-3070-4C98-BD21-A0CB39B0DEF3")]
	public class SineParameterConfig
	{
		[ElvoTraSave("EAB5EC24-62A4-4B2A-B759-C9BCE20FB32B")]
		public double AmplitudeRad;
		[ElvoTraSave("438A9AAF-9C65-4EA7-A93B-4174FE00DAFF")]
		public double PhaseSteps;

	}

	[ElvoTraSave("4F449C51-863A-4C59-A40C-46B23A68AC1E")]
	public class WavelengthDependentValueConfig
	{
		[ElvoTraSave("E252CC5B-C21A-41D7-A0A4-FCF1423A305A")]
		public double WavelengthNM;
		[ElvoTraSave("525C7976-0888-4464-AAEC-9F0DB70BA626")]
		public double Value;
	}

	[ElvoTraSave("84577459-BEFD-4142-92F3-F4C12A019AD0")]
	public class ActonSpectrographCalibrationResultConfig : CalibrationResultConfigBase
	{
		[ElvoTraSave("A5959918-B404-44FB-A45F-0AF2218C4145")]
		public int GratingOffset;
		[ElvoTraSave("DD2C6A53-5A4E-4989-B2C9-8401ED7B4468")]
		public int GratingGAdjust;

		[ElvoTraSave("B2A7DDCE-86FA-4F30-A2A3-4341448E1691")]
		public CzernyTurnerCalibrationResultConfig CzernyTurnerResult = new CzernyTurnerCalibrationResultConfig();
	}



	[ElvoTraSave("F1F2827D-67C8-4862-963C-C0DF82E93927")]
	public class CzernyTurnerCalibrationResultConfig
	{
		[ElvoTraSave("6F05C67C-CD90-4EBB-9FBB-ADF51DF846EB")]
		public double GammaRad;
		[ElvoTraSave("6554A8A7-F903-47D4-BD58-B2A1114AAD8A")]
		public double CenterPixel;
		[ElvoTraSave("F12B2994-5A43-409B-8AB3-FDC34FA94DD7")]
		public double DeltaRad;
		[ElvoTraSave("49C3D116-C6A7-4F50-AE6F-C69AFC80F70A")]
		public double FocalLengthMM;
	}

	[ElvoTraSave("20893481-08A4-4042-A98F-AC76651F251D")]
	public class FixedGratingCalibrationResultConfig : CalibrationResultConfigBase
	{
		[ElvoTraSave("85EFCE9D-51F8-47C1-8E52-B3688830ECCE")]
		public List<double> PolynomValues = new List<double>();
	}

	/// <summary>
	/// This derives from CalibrationResultConfigBase, but ConfigToResult does not accept it on its
	/// own. It is converted only as part of a UHTS config.
	/// </summary>
	[ElvoTraSave("9CC50553-4F5D-4CB1-94C1-4E7916FADBC8")]
	public class UHTSSpectrographEEPROMCalibrationResultConfig : CalibrationResultConfigBase
	{
		[ElvoTraSave("C7371B78-CCAA-46C5-8FFA-AAA7C9C5A2BB")]
		public double GratingOffsetRad;
		[ElvoTraSave("79991F69-AEAE-43C9-B7E9-6983640D380E")]
		public double SinusCorrectionAmplitudeRad;
		[ElvoTraSave("984917C9-CF04-4209-A779-75C2AC7CB26E")]
		public double SinusCorrectionPhaseRad;
		[ElvoTraSave("E661CCEC-9193-41E7-870C-F9696DBD72AD")]
		public CzernyTurnerCalibrationResultConfig CzernyTurnerResult = new CzernyTurnerCalibrationResultConfig();
	}

	/// <summary>
	/// Holds the list of stored calibrations, one entry per identifier and result with its
	/// timestamp.
	/// </summary>
	[ElvoTraSave("E7189305-FFDC-4CB8-8C80-B2337CBC757E")]
	public class CurrentCalibrationConfig
	{
		[ElvoTraSave("AB3DDC34-B2C3-4D11-9A2F-61337CDA72B1")]
		public List<CurrentCalibrationEntryConfig> Entries = new List<CurrentCalibrationEntryConfig>();
	}

	[ElvoTraSave("8FC51C75-5AA9-4F67-8412-BD97A5F9C2E4")]
	public class CurrentCalibrationEntryConfig
	{
		/// <summary>
		/// Identifier and CalibrationResult start as null (null! only silences the nullable
		/// warning), so both must be assigned before the entry is used.
		/// </summary>
		[ElvoTraSave("3565F201-D67F-4E47-BDDA-23436FDA097B")]
		public CalibrationIdentifierConfig Identifier = null!;
		[ElvoTraSave("C7E9680D-7241-4404-B158-4676EB799F1D")]
		public CalibrationResultConfigBase CalibrationResult = null!;
		[ElvoTraSave("2585BB5A-7E32-4B67-828F-33CAAA73C180")]
		public ElvoTraDateTimeConfig DateTime = new ElvoTraDateTimeConfig();
	}
	[ElvoTraSave("F49B765D-10F1-4A3D-8EEF-FD970AA9F688")]
	public class CalibrationIdentifierConfig
	{
		/// <summary>
		/// Sets the identifiers to empty strings so that instances built this way have non-null
		/// strings. IsEqualTo needs this because it calls Equals on them.
		/// </summary>
		public CalibrationIdentifierConfig()
		{
			SpectrographIdentifier = "";
			CCDIdentifier = "";
		}

		/// <summary>
		/// The grating number is expected 1-based, matching Grating.IntBased1FromGratingNumber,
		/// which yields 1 to 9.
		/// </summary>
		public CalibrationIdentifierConfig(string aSpectrographIdentifier, string aCCDIdentifier, int aGratingNumberBased1, int aGratingGroovesPerMM)
		{
			SpectrographIdentifier = aSpectrographIdentifier;
			CCDIdentifier = aCCDIdentifier;
			GratingNumberBased1 = aGratingNumberBased1;
			GratingGroovesPerMM = aGratingGroovesPerMM;
		}

		[ElvoTraSave("56D0E101-4F45-4475-A1C9-1B7B7F7D163B")]
		public readonly string SpectrographIdentifier;
		[ElvoTraSave("A6936C46-186A-45A7-BCE8-CF3F1DF37E4B")]
		public readonly string CCDIdentifier;
		[ElvoTraSave("8587D14D-9F2B-4841-9CB8-3338A9FAD971")]
		public readonly int GratingNumberBased1;
		[ElvoTraSave("51E1B64E-FEB1-4731-9EE8-2A2FE8B2E540")]
		public readonly int GratingGroovesPerMM;

		/// <summary>
		/// string.Equals(string) compares ordinally and is case-sensitive, so "SpecA" and "speca"
		/// do not match. A null argument throws NullReferenceException.
		/// </summary>
		public bool IsEqualTo(CalibrationIdentifierConfig aConfig)
		{
			return
				   aConfig.SpectrographIdentifier.Equals(SpectrographIdentifier)
				&& aConfig.CCDIdentifier.Equals(CCDIdentifier)
				&& aConfig.GratingNumberBased1 == GratingNumberBased1
				&& aConfig.GratingGroovesPerMM == GratingGroovesPerMM;
		}

		/// <summary>
		/// This is a shared comparer instance for dictionaries and sets keyed by identifier.
		/// </summary>
		public static MyEqualityComparer Comparer { get; } = new MyEqualityComparer();

		public class MyEqualityComparer : IEqualityComparer<CalibrationIdentifierConfig>
		{
			/// <summary>
			/// If either side is null the result is false, so even two nulls are not equal.
			/// </summary>
			public bool Equals(CalibrationIdentifierConfig? x, CalibrationIdentifierConfig? y)
			{
				return x != null && y != null && x.IsEqualTo(y);
			}

			/// <summary>
			/// The constant hash is consistent with Equals for any pair. It places every identifier
			/// in the same bucket, so hashed lookups compare against each stored key through
			/// Equals.
			/// </summary>
			public int GetHashCode(CalibrationIdentifierConfig obj)
			{
				return 0;
			}
		}

		/// <summary>
		/// The grating number is converted to 1 to 9, with an ArgumentException for any other
		/// GratingNr. The groove density is cast to int, which truncates toward zero: 1199.7
		/// becomes 1199.
		/// </summary>
		public static CalibrationIdentifierConfig Create(Grating aGrating, string aSpectrographIdentifier, string aCCDIdentifier)
		{
			int GratingNumberBased1 = Grating.IntBased1FromGratingNumber(aGrating.GratingNumber);
			int GratingGroovesPerMM = (int)aGrating.GroovesPerMM.Value;
			return new CalibrationIdentifierConfig(aSpectrographIdentifier, aCCDIdentifier, GratingNumberBased1, GratingGroovesPerMM);
		}
	}
}
