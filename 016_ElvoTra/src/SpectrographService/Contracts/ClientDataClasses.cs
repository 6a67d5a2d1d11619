/*
 * Declares serializable grating and calibration-parameter types that are passed to clients.
 * Grating fields are readonly. The Acton variant gets a new offset or G-adjust by copying itself
 * through WithOffset or WithGAdjust. The CalibrationRelevantParameters subclasses bundle the
 * per-kind inputs; the Acton one is what CalibrationConfigConverter reads offset and G-adjust
 * from. Grating numbers convert to and from 1 to 9, with ArgumentException outside that range.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ElvoTra.SpectrographMath;

namespace ElvoTra.SpectrographService.Contracts
{
	[Serializable]
	public class ActonGrating : Grating
	{
		public readonly int OffsetValue;
		public readonly int GAdjustValue;

		/// <summary>
		/// The placeholder uses an invalid type, zero grooves and empty blaze text. Zero grooves
		/// passes through the base constructor's try/catch like any other count.
		/// </summary>
		public static ActonGrating NoGrating(TurretNr onTurret, GratingNr aGratingOnTurret)
		{
			return new ActonGrating(GratingType.invalid, onTurret, aGratingOnTurret, 0, "");
		}

		/// <summary>
		/// OffsetValue and GAdjustValue stay at 0 for gratings built with this constructor.
		/// </summary>
		public ActonGrating(GratingType type, TurretNr onTurret, GratingNr GratingNrOnTurret, int grovesPerMM, string blazeInfo)
			: base(type, GratingNrOnTurret, grovesPerMM, blazeInfo, onTurret)
		{
		}

		/// <summary>
		/// The base copy constructor brings over the common grating fields; only the two Acton
		/// values are set here.
		/// </summary>
		public ActonGrating(ActonGrating previous, int aOffset, int aGAdjustValue) : base(previous)
		{
			OffsetValue = aOffset;
			GAdjustValue = aGAdjustValue;
		}

		/// <summary>
		/// Returns a new instance and leaves this one unchanged, keeping the current G-adjust.
		/// </summary>
		public ActonGrating WithOffset(int aOffset)
		{
			return new ActonGrating(this, aOffset, GAdjustValue);
		}

		public ActonGrating WithGAdjust(int aAdjust)
		{
			return new ActonGrating(this, OffsetValue, aAdjust);
		}
	}

	[Serializable]
	public class CalibrationRelevantParametersBase
	{
	}

	[Serializable]
	public class CalibrationRelevantParameters_UHTS : CalibrationRelevantParametersBase
	{
		public readonly UHTSRotationSteps RotationSteps;

		public readonly UHTSDefaults GlobalDefaults;

		public readonly UHTSGratingEEPROMData GratingValues;

		public readonly UHTSRotationCorrectionOrder RotationCorrectionOrder;

		/// <summary>
		/// This is null unless supplied, since the constructor parameter defaults to null.
		/// </summary>
		public readonly HarmonicDriveEncoderDiscProperties? HDDiscProperties_OrNULL;


		public CalibrationRelevantParameters_UHTS(UHTSRotationSteps rotationSteps, UHTSDefaults defaultValues, UHTSGratingEEPROMData gratingValues, UHTSRotationCorrectionOrder rotationCorrectionOrder, HarmonicDriveEncoderDiscProperties? hdDiscProperites = null)
		{
			RotationSteps = rotationSteps;
			GlobalDefaults = defaultValues;
			GratingValues = gratingValues;
			RotationCorrectionOrder = rotationCorrectionOrder;
			HDDiscProperties_OrNULL = hdDiscProperites;
		}
	}

	[Serializable]
	public class CalibrationRelevantParameters_FixedGrating : CalibrationRelevantParametersBase
	{
		public readonly System.Collections.Generic.List<double> PolynomialParameters;

		public readonly int NumberOfCameraPixels;

		public CalibrationRelevantParameters_FixedGrating(System.Collections.Generic.IEnumerable<double> polynomialParameters, int nrOfPixels)
		{
			// ToList copies the sequence, so later changes to the caller's collection do not reach
			// these parameters.
			PolynomialParameters = polynomialParameters.ToList();

			this.NumberOfCameraPixels = nrOfPixels;

		}
	}

	[Serializable]
	public class CalibrationRelevantParameters_Acton : CalibrationRelevantParametersBase
	{
		public readonly int OffsetValue;

		public readonly int GAdjustValue;

		public CalibrationRelevantParameters_Acton(int aOffset, int aGAdjust)
		{
			OffsetValue = aOffset;
			GAdjustValue = aGAdjust;
		}
	}

	[Serializable]
	[ExcludeFromCodeCoverage]
	public class Grating
	{
		public readonly GratingType Type;
		public readonly GratingNr GratingNumber;
		public readonly TurretNr TurretNumber;
		public readonly GratingGroovesPerMM GroovesPerMM;
		public readonly string BlazeInfo;

		public int GratingNumberBased1
		{
			get
			{
				return IntBased1FromGratingNumber(GratingNumber);
			}
		}

		/// <summary>
		/// If GratingGroovesPerMM rejects the count by throwing, an invalid marker is stored
		/// instead, so construction itself never fails on the groove value.
		/// </summary>
		public Grating(GratingType type, GratingNr gratingNr, int grovesPerMM, string blazeInfo, TurretNr turretNumber = TurretNr.One)
		{
			Type = type;
			GratingNumber = gratingNr;
			TurretNumber = turretNumber;
			try
			{
				GroovesPerMM = new GratingGroovesPerMM(grovesPerMM);
			}
			catch
			{
				GroovesPerMM = new GratingGroovesPerMM_Invalid();
			}
			BlazeInfo = blazeInfo;
		}

		protected Grating(Grating previous)
		{
			Type = previous.Type;
			GratingNumber = previous.GratingNumber;
			TurretNumber = previous.TurretNumber;
			GroovesPerMM = previous.GroovesPerMM;
			BlazeInfo = previous.BlazeInfo;
		}

		/// <summary>
		/// Returns NaN instead of throwing when the groove value cannot produce a line distance.
		/// </summary>
		public double LineDistance_nm
		{
			get
			{
				try
				{
					return GroovesPerMM.LineDistance_nm;
				}
				catch
				{
					return double.NaN;
				}

			}
		}

		/// <summary>
		/// Example: grating Two with 1200 g/mm and blaze "BLZ=500NM" gives "G2: 1200 g/mm, BLZ
		/// 500nm". Triple spaces are collapsed before double spaces. Blank blaze text adds nothing.
		/// </summary>
		public string DisplayName
		{
			get
			{
				string blazeString = BlazeInfo;

				if (!string.IsNullOrWhiteSpace(blazeString))
				{
					blazeString = ", " + blazeString;
					blazeString = blazeString.Replace("BLZ=", "BLZ ");
					blazeString = blazeString.Replace("   ", " ");
					blazeString = blazeString.Replace("  ", " ");
					blazeString = blazeString.Replace("NM", "nm");
				}
				return DisplayNameWithoutBlaze + blazeString;
			}
		}
		public string DisplayNameWithoutBlaze
		{
			get
			{
				return string.Format("{0}: {1} g/mm", GratingNrString(GratingNumber), (int)GroovesPerMM.Value);
			}
		}

		/// <summary>
		/// The formatted text is produced only when Type equals the enum's default value. Any other
		/// type gives "invalid Grating".
		/// </summary>
		public override string ToString()
		{
			if (Type == default(GratingType))
				return string.Format("{0}: {1} {2}", GratingNrString(GratingNumber), GroovesPerMM, BlazeInfo);

			return "invalid Grating";
		}

		/// <summary>
		/// Maps 1 to 9 onto GratingNr. Any other integer throws ArgumentException.
		/// </summary>
		public static GratingNr GratingNumberFromIntBased1(int aIntBased1)
		{
			switch (aIntBased1)
			{
				case 1: return GratingNr.One;
				case 2: return GratingNr.Two;
				case 3: return GratingNr.Three;
				case 4: return GratingNr.Four;
				case 5: return GratingNr.Five;
				case 6: return GratingNr.Six;
				case 7: return GratingNr.Seven;
				case 8: return GratingNr.Eigth;
				case 9: return GratingNr.Nine;
				default: throw new ArgumentException();
			}
		}

		public static int IntBased1FromGratingNumber(GratingNr g)
		{
			switch (g)
			{
				case GratingNr.One: return 1;
				case GratingNr.Two: return 2;
				case GratingNr.Three: return 3;
				case GratingNr.Four: return 4;
				case GratingNr.Five: return 5;
				case GratingNr.Six: return 6;
				case GratingNr.Seven: return 7;
				case GratingNr.Eigth: return 8;
				case GratingNr.Nine: return 9;
				default: throw new ArgumentException();
			}
		}

		/// <summary>
		/// Example: GratingNr.Three gives "G3". A GratingNr outside One to Nine throws.
		/// </summary>
		public static string GratingNrString(GratingNr gratingNr)
		{
			return string.Format("G{0}", IntBased1FromGratingNumber(gratingNr));
		}

	}
}
