/*
 * Holds the persisted settings that tie a numbered spectrograph to its communication settings,
 * plus a UHTS-specific flag and simulated dummy settings with a default grating list. Each
 * persisted class and field carries an ElvoTraSave identifier. The parameterless constructors set
 * fallback values that the field initializers and constructors leave in place when no other data
 * is given.
 */
using System.Collections.Generic;
using ElvoTra.Base.Persistence;

namespace ElvoTra.SpectrographService.Contracts.Configuration
{
	[ElvoTraSave("46F1A3A8-9A5F-473E-B113-431555F475F4")]
	public class SpectrographConfiguration
	{
		[ElvoTraSave("{1DD1E186-903D-439A-B17F-335DF187419D}")]
		public readonly int SpectrographNumber;

		[ElvoTraSave("73924F24-39F8-4A68-9C98-7E964F033FE9")]
		public readonly HardwareCommunicationSettingsBase CommunicationSettings;

		/// <summary>
		/// Fallback state: number -1 and no communication settings.
		/// </summary>
		public SpectrographConfiguration()
		{
			SpectrographNumber = -1;
			CommunicationSettings = HardwareCommunicationSettingsBase.None;
		}

		/// <summary>
		/// Factories for spectrograph numbers 1, 2 and 3.
		/// </summary>
		public static SpectrographConfiguration Spectrograph1(HardwareCommunicationSettingsBase communicationSettings) => new SpectrographConfiguration(1, communicationSettings);
		public static SpectrographConfiguration Spectrograph2(HardwareCommunicationSettingsBase communicationSettings) => new SpectrographConfiguration(2, communicationSettings);
		public static SpectrographConfiguration Spectrograph3(HardwareCommunicationSettingsBase communicationSettings) => new SpectrographConfiguration(3, communicationSettings);

		/// <summary>
		/// Wraps the identifier and grating type in FixedGratingSettings, so the configuration is
		/// bound to a fixed grating type.
		/// </summary>
		public static SpectrographConfiguration CreateFixedGrating(int aSpectrographNumber, string spectrographIdentifier, string aFixedGratingType) => new SpectrographConfiguration(aSpectrographNumber, new FixedGratingSettings(spectrographIdentifier, aFixedGratingType));

		public static SpectrographConfiguration CreateUHTSDummy(int aSpectrographNumber, string spectrographIdentifier) => new SpectrographConfiguration(aSpectrographNumber, new UHTSSimulationDummySettings(spectrographIdentifier));

		public SpectrographConfiguration(int aSpectrographNumber, HardwareCommunicationSettingsBase communicationSettings)
		{
			SpectrographNumber = aSpectrographNumber;
			CommunicationSettings = communicationSettings;
		}
	}


	[ElvoTraSave("{4C5A8839-B7FB-4742-B11F-7CC43A98E1F5}")]
	public class UHTSSpectrographConfiguration : SpectrographConfiguration
	{
		[ElvoTraSave("{B18D6D7D-86C1-456E-9BD5-6096FBC8AC58}")]
		public readonly bool CalibrateHigherOrderSineCorrection;

		/// <summary>
		/// Chains implicitly to the base parameterless constructor, giving number -1, no
		/// communication settings and the flag false.
		/// </summary>
		public UHTSSpectrographConfiguration()
		{
		}

		public UHTSSpectrographConfiguration(
			int aSpectrographNumber,
			HardwareCommunicationSettingsBase communicationSettings,
			bool calibrateHigherOrderSineCorrection = false) : 
				base(aSpectrographNumber, communicationSettings)
		{
			CalibrateHigherOrderSineCorrection = calibrateHigherOrderSineCorrection;
		}
	}

	[ElvoTraSave("455D102F-384E-4C69-8241-F9AC2F4C95FC", Version = 2)]
	public class UHTSSimulationDummySettings : HardwareCommunicationSettingsBase
	{
		[ElvoTraSave("14EB387F-77DA-4A91-AB3A-CCC29637151B")]
		public readonly string Identifier;

		/// <summary>
		/// The initializer runs in every constructor, so each instance starts with its own list of
		/// three gratings: numbers 1 to 3 with 300, 600 and 2400 grooves per mm.
		/// </summary>
		[ElvoTraSave("F8961BC9-CE78-4655-A5E0-29AAFA47CB2C", FirstVersion = 2)]
		public readonly List<DummyGrating> GratingList = new List<DummyGrating> {
			new DummyGrating(1, 300),
			new DummyGrating(2, 600),
			new DummyGrating(3, 2400)
		};

		/// <summary>
		/// Sets the UHTSDummy protocol on the base and an empty identifier.
		/// </summary>
		public UHTSSimulationDummySettings() : base(CommunicationProtocol.UHTSDummy)
		{
			Identifier = "";
		}

		/// <summary>
		/// Chains to this() so the protocol and default grating list are set before the identifier
		/// is replaced.
		/// </summary>
		public UHTSSimulationDummySettings(string aIdentifier) : this()
		{
			Identifier = aIdentifier;
		}
	}

	[ElvoTraSave("BACC42C1-B012-4081-99CB-3665ECEF2954")]
	public class DummyGrating
	{
		[ElvoTraSave("822F12B3-0DB2-4851-8DCB-742FA5197BAF")]
		public readonly int GratingNr;

		[ElvoTraSave("7C4ACD39-1E95-4293-936F-650DB2C83F7B")]
		public readonly int GroovesPerMM;

		/// <summary>
		/// Leaves GratingNr and GroovesPerMM at 0.
		/// </summary>
		public DummyGrating()
		{
		}

		public DummyGrating(int aGratingNr, int aGratingGrooves)
		{
			GratingNr = aGratingNr;
			GroovesPerMM = aGratingGrooves;
		}
	}
}
