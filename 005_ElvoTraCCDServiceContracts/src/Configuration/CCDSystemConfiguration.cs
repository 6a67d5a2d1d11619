/*
 * Describes up to three camera hardware slots plus a switch for dummy hardware, and checks that no
 * two slots name the same hardware identifier. GetAllCCDConfigs and the validation extension both
 * read CCD1, CCD2 and CCD3 in that order.
 */
using System;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.CCDService.Contracts.Configuration
{
	[ElvoTraSave("B7D73AB8-623A-426E-89EA-4D7AD3B90957")]
	public class CCDSystemConfiguration
	{
		[ElvoTraSave("C6E78EE1-C703-46A1-901D-41274E8D2680")]
		public bool UseDummies;

		[ElvoTraSave("2BEFE314-8561-4051-BE7F-BF32F744D3C7")]
		public CCDCameraHardwareConfiguration CCD1 = new CCDCameraHardwareConfiguration();

		[ElvoTraSave("0E2F0D7F-0683-4322-9825-FF9374097F11")]
		public CCDCameraHardwareConfiguration CCD2 = new CCDCameraHardwareConfiguration();

		[ElvoTraSave("10C8AA0A-7C24-40EC-965C-F275EE80B062")]
		public CCDCameraHardwareConfiguration CCD3 = new CCDCameraHardwareConfiguration();

		/// <summary>
		/// Returns a new list in the fixed order CCD1, CCD2, CCD3 on each call. The entries are the
		/// same objects, so editing them changes this configuration, and a slot set to null appears
		/// as null.
		/// </summary>
		public System.Collections.Generic.List<CCDCameraHardwareConfiguration> GetAllCCDConfigs()
		{
			return new System.Collections.Generic.List<CCDCameraHardwareConfiguration> { CCD1, CCD2, CCD3 };
		}
	}

	[ElvoTraSave("6B1417CB-7819-482C-BE0D-C7D2A20EEC6A")]
	public class CCDCameraHardwareConfiguration
	{
		/// <summary>
		/// Validation treats a null or whitespace value as absent and skips the slot.
		/// </summary>
		[ElvoTraSave("67E59484-E766-4249-9F3D-2B275DD40E86")]
		public string HardwareIdentifierOrNull;

		[ElvoTraSave("48BC3F91-74C7-454A-BAEC-0858F16DF572")]
		public int? ElvoTraCCDTypeNumberOrNull;
	}

	public static class CCDSystemConfigurationExtensions
	{
		/// <summary>
		/// A null configuration throws ArgumentNullException. Slots that are null or have a blank
		/// identifier are ignored, and the remaining identifiers must differ under case-sensitive
		/// string equality: "A", "a", "" passes, while "A", "A", null throws ArgumentException.
		/// </summary>
		public static void ThrowWhenSystemConfigurationIsInvalid(this CCDSystemConfiguration aConfiguration)
		{
			if(aConfiguration == null)
			{
				throw new ArgumentNullException("CCD System Configuration is Null");
			}

			var identifiers = (new CCDCameraHardwareConfiguration[] { aConfiguration.CCD1, aConfiguration.CCD2, aConfiguration.CCD3 }).Where(aConfig => aConfig != null && !String.IsNullOrWhiteSpace(aConfig.HardwareIdentifierOrNull)).Select(aConfig => aConfig.HardwareIdentifierOrNull).NotNull();

			// Comparing the counts detects duplicates; three identifiers with two distinct values
			// give 3 != 2.
			if(identifiers.Count() != identifiers.Distinct().Count())
			{
				throw new ArgumentException("Each instance must have a unique Identifyer");
			}
		}
	}
}
