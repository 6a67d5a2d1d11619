/*
 * Holds the per-camera settings tree with its defaults, grouped into pixel correction, cooling,
 * binning and readout sections. Each class and field carries an ElvoTraSave identifier from
 * ElvoTra.Base.Persistence. Field initializers create every nested object, so a new instance is
 * fully populated with defaults and has no null sections.
 */
using ElvoTra.Base.Persistence;
using System.Collections.Generic;
using System;

namespace ElvoTra.CCDService.Contracts.Configuration
{
	/// <summary>
	/// The root is marked Version = 3, and ReadoutConfig is tagged FirstVersion = 3, matching that
	/// version.
	/// </summary>
	[ElvoTraSave("320FB03A-0FFD-4F82-B7A3-5A6CC62ED388", Version = 3)]
	public class CCDCameraSettingsConfiguration
	{
		[ElvoTraSave("B8CC4482-4155-42C9-9E1C-BCA95B354D7A")]
		public PixelCorrectionConfiguration PixelCorrectionConfig = new PixelCorrectionConfiguration();

		[ElvoTraSave("706E025C-649E-4FE7-AD77-7A625539FBBD")]
		public CoolerConfiguration CoolerConfig = new CoolerConfiguration();

        [ElvoTraSave("F4BE5503-5C98-4CA6-8D49-85E1A9CC3379")]
		public BinningConfiguration CameraBinningConfiguration = new BinningConfiguration();

		[ElvoTraSave("D0DCD200-991D-4DB2-BDE5-49B9EAF93A09", FirstVersion = 3)]
        public ReadoutConfiguration ReadoutConfig = new ReadoutConfiguration();
    }

	[ElvoTraSave("B8CC4482-4155-42C9-9E1C-BCA95B354D7A")]
	public class PixelCorrectionConfiguration
	{
		/// <summary>
		/// Horizontal flipping is on by default.
		/// </summary>
		[ElvoTraSave("76075107-4E5F-4C7C-BA42-908062A1E764")]
		public bool FlipHorizontal = true;

		/// <summary>
		/// Starts empty, so by default no pixels are listed for interpolation.
		/// </summary>
		[ElvoTraSave("A60ACF50-DBF3-4FD6-A0E9-2CC758A2D04D")]
		public List<int> PixelsToInterpolate = new List<int>();
	}

	[ElvoTraSave("0C6A6665-2CC6-46C1-83A9-33BE78723D05")]
	public class CoolerConfiguration
	{
		/// <summary>
		/// By default the cooler and fan are both on, the target is -60 degrees, and the cooler is
		/// set to switch off on shutdown.
		/// </summary>
		[ElvoTraSave("E715A3BA-0609-4D3B-A7B4-F26042988A0E")]
		public bool SwitchCoolerOffOnShutdown = true;

		[ElvoTraSave("351741FD-F353-4AC1-9C24-430CAF9D2EEA")]
		public bool CoolerOn = true;

        [ElvoTraSave("FF5CE07D-6BD4-4E64-B84B-F22EB4F01E1F")]
		public float TemperatureDegrees = -60;

        [ElvoTraSave("EA3524A4-91B4-4919-BD97-C6CAE0B0E310")]
		public bool FanOn = true;
	}

	[ElvoTraSave("13616960-3504-4301-8F25-5241F6B88A86")]
	public class BinningConfiguration
	{
		[ElvoTraSave("85EFDEDF-3DDD-4BED-9A73-9CCA13B3A89C")]
		public CropConfiguration CropConfig = new CropConfiguration();

		[ElvoTraSave("10D0EE7E-467D-40C0-98CA-FC99016B024C")]
		public SingleTrackConfiguration SingleTrackConfig = new SingleTrackConfiguration();
	}

	[ElvoTraSave("94AF0A68-11BB-4F6D-872B-3E6ACF7EFA2C")]
	public class CropConfiguration
	{
		/// <summary>
		/// Defaults to 20.
		/// </summary>
		[ElvoTraSave("E94F5F08-C558-444C-9E1B-B089EF9B7E93")]
		public int CropLine = 20;
	}

	[ElvoTraSave("A057D75A-9963-4E06-8693-B3800EBCC655")]
	public class SingleTrackConfiguration
	{
		[ElvoTraSave("1F7A6E79-D59E-4236-BC84-97EC4E6E59CF")]
		public int FirstLine = 1;

		[ElvoTraSave("E150CFED-E5FA-45F4-BC7A-4598B4E2E35D")]
		public int LastLine = 20;
	}

    [ElvoTraSave("A26A575C-63B3-4263-8107-D4147932F2C4")]
    public class ReadoutConfiguration
    {
        /// <summary>
        /// By default the baseline clamp is off and the EMCCD gain is 230.
        /// </summary>
        [ElvoTraSave("71EAC3E7-20D4-4CC1-9A55-911113ED8266")]
        public bool UseBaselineClamp = false;

        [ElvoTraSave("2F8436E9-6E47-4F24-BCFA-F718F749DA74")]
	    public int EMCCDGain = 230;
    }

}
