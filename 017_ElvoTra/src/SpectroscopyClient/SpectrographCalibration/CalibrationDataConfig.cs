/*
 * Defines the persisted form of one spectrograph calibration. CalibrationDataConfig holds the
 * identifier, CCD and spectrograph descriptions, the measured spectra, and the calculated result
 * or error text. Each CalibrationSpectrumConfig carries XY data, peak fit values, its emission
 * line and two deviation records, one before and one after. Type-specific details sit in
 * SpecialInfo fields typed as base classes, with subclasses for UHTS, Acton and Fixed. Every class
 * and field here carries an ElvoTraSave attribute with an id string, and the XY arrays are kept as
 * space-separated text.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
    [ElvoTraSave(idString:"8F535CBC-617C-4E9D-AF46-7FE7FE318CC2")]
    public class CalibrationDataConfig
    {
        [ElvoTraSaveAttribute(idString: "D03262C6-1BAB-4E3A-8DFB-9A57D666FE4E")]
        public CalibrationIdentifierConfig Identifier;

        [ElvoTraSaveAttribute(idString: "536927E7-C3B2-4188-9C99-9D7BFB7C0A04")]
        public CalibrationType Type;
        
        [ElvoTraSave(idString: "CD2EDF20-5239-4BFD-886C-635AEBEFE316")]
        public string CCDModelName;

        [ElvoTraSave(idString: "5E669596-1FE8-411D-BACD-C7E3683C307E")]
        public double CCDPixelSizeXMicrons;

        [ElvoTraSave(idString: "9E481D6D-9F45-4D28-9601-FFF7C59CBFBE")]
        public int CCDNumPixelsX;

        [ElvoTraSave(idString: "F773A2B7-4FE1-4B9A-821D-81794D2C0E4F")]
        public string SpectrographType;

        [ElvoTraSave(idString: "F48863B2-9310-4A46-9706-5514B3477C86")]
        public string SpectrographDisplayName;

        [ElvoTraSave(idString: "90AA090A-7D63-4DBA-9C8A-B85C07E6895C")]
        public string GratingDisplayName;

        /// <summary>
        /// This field and Spectra are created by field initializers, which run before either
        /// constructor body. Both are therefore non-null after construction, whichever constructor
        /// is used.
        /// </summary>
        [ElvoTraSave(idString: "C428E047-96BE-4DAE-98F5-760682067E93")]
        public ElvoTraDateTimeConfig DateTimeConfig = new ElvoTraDateTimeConfig();

        [ElvoTraSave(idString: "9F8CE89B-1366-4EDA-9D9B-6A0A02323997")]
        public List<CalibrationSpectrumConfig> Spectra = new List<CalibrationSpectrumConfig>();

        /// <summary>
        /// Typed as the base class so that the one field can hold the UHTS, Acton or Fixed subclass
        /// defined below.
        /// </summary>
        [ElvoTraSave(idString: "5D4E2385-B938-42BB-8272-958A5DD76943")]
        public CalibrationDataSpecialInfoBaseConfig SpecialInfo;
        
        [ElvoTraSave(idString: "40658BF9-A5DF-431C-BDEB-65C4B073CF10")]
        public string CalibrationCalculationError;

        [ElvoTraSave(idString: "0E73EEC1-58A4-454F-961E-83D35919277C")]
        public CalibrationResultConfigBase CalibrationResult;


        /// <summary>
        /// Cannot be called from outside the class. It nulls the same reference fields the public
        /// constructor sets and leaves the numeric fields and Type at their defaults.
        /// </summary>
        private CalibrationDataConfig()
        {
            Identifier = null;
            CCDModelName = null;
            SpectrographType = null;
            SpectrographDisplayName = null;
            GratingDisplayName = null;
            SpecialInfo = null;
        }

        /// <summary>
        /// Sets only the identifier, the descriptive names and SpecialInfo. Type, the CCD numbers,
        /// the calculation error and CalibrationResult keep their defaults until assigned through
        /// the public fields.
        /// </summary>
        public CalibrationDataConfig(CalibrationIdentifierConfig aIdentifier, string aCCDModelName, string aSpectrographType, string aSpectrographDisplayName, string aGratingDisplayName, CalibrationDataSpecialInfoBaseConfig aSpecialInfo)
        {
            Identifier = aIdentifier;
            CCDModelName = aCCDModelName;
            SpectrographType = aSpectrographType;
            SpectrographDisplayName = aSpectrographDisplayName;
            GratingDisplayName = aGratingDisplayName;
            SpecialInfo = aSpecialInfo;
        }

    }

    /// <summary>
    /// Carries no data itself. The Acton and Fixed subclasses add nothing either, so of these
    /// subclasses only the UHTS one stores values.
    /// </summary>
    [ElvoTraSave(idString: "B1C8CFF2-0E53-4315-89FA-FCE69B8C6CA6")]
    public class CalibrationDataSpecialInfoBaseConfig
    {
        public CalibrationDataSpecialInfoBaseConfig()
        {
        }
    }

    [ElvoTraSave(idString: "36697DF1-AE28-4987-A361-20D29A2DACBF", Version = 2)]
    public class CalibrationDataSpecialInfoUHTSConfig : CalibrationDataSpecialInfoBaseConfig
    {
        [ElvoTraSave(idString: "4F6DFF64-FFC9-487B-B535-7D98DFD6D9AE")]
        public int StepsPerFullStepperMotorTurn;
        /// <summary>
        /// The only field here marked FirstVersion = 2, matching Version = 2 on its class.
        /// </summary>
        [ElvoTraSave(idString: "4F3FE15D-B0D3-4DF6-9315-C2AA31E53299", FirstVersion = 2)]
        public HarmonicDriveUHTSInfoConfig HarmonicDriveInfos;

        public CalibrationDataSpecialInfoUHTSConfig()
        {
        }
    }

    [ElvoTraSave(idString: "8B8CD1FC-BF18-4802-A95A-B6F3B5F1B480")]
    public class CalibrationDataSpecialInfoActonConfig : CalibrationDataSpecialInfoBaseConfig
    {
        public CalibrationDataSpecialInfoActonConfig()
        {
        }
    }

    [ElvoTraSave(idString: "EE33EE5C-9D4B-40CF-BC4D-981CE2CC24EA")]
    public class CalibrationDataSpecialInfoFixedConfig : CalibrationDataSpecialInfoBaseConfig
    {
        public CalibrationDataSpecialInfoFixedConfig()
        {
        }
    }


    /// <summary>
    /// Both constructors leave the numeric peak, search range and deviation fields at their
    /// defaults. These are set through the public fields.
    /// </summary>
    [ElvoTraSave(idString: "2ADA23B4-67B2-48B8-9E28-98E992D04733")]
    public class CalibrationSpectrumConfig
    {
        [ElvoTraSave(idString: "835A65AD-3BCB-4689-A6F0-B44EEE845003")]
        public CalibrationSpectrumXYDataConfig Spectrum;

        [ElvoTraSave(idString: "918C7220-2EF4-4908-9E22-FB792475213B")]
        public double PeakArea;

        [ElvoTraSave(idString: "817D0E2F-529E-4338-B824-495D74D96DB2")]
        public double PeakPixelPosition;

        [ElvoTraSave(idString: "2F2D1F58-7F3A-4F0C-9E07-61FEF7F7FD4B")]
        public double PeakWidthPX;

        [ElvoTraSave(idString: "3F137FBB-9738-4289-AC5D-4AF1CF0E51E3")]
        public string EmissionLineID;

        [ElvoTraSave(idString: "490C7455-BF9C-4DD9-96AD-7A806B5E2D95")]
        public double EmissionLineNM;

        [ElvoTraSave(idString: "7B49081B-41DD-4184-BE7C-107D67014A8C")]
        public string Error;

        [ElvoTraSave(idString: "86F06E73-1D3A-403A-ACDC-0F2ED4AD30D9")]
        public int PeakSearchRangeStartPixel;

        [ElvoTraSave(idString: "D8082224-CA17-4100-92F8-341EC31BD3F4")]
        public int PeakSearchRangeEndPixel;

        [ElvoTraSave(idString: "2DCA9647-1B3E-478E-8CF3-A6489C251405")]
        public double IntegrationTimeSeconds;

        /// <summary>
        /// DeviationBefore and DeviationAfter share one record type, so their values can be
        /// compared unit by unit.
        /// </summary>
        [ElvoTraSave(idString: "E4C30E2E-0B68-442F-9454-B584B03D9626")]
        public CalibrationDeviationConfig DeviationBefore;

        [ElvoTraSave(idString: "D04C8A83-FA79-4B78-8182-14EBF3E437EE")]
        public CalibrationDeviationConfig DeviationAfter;

        [ElvoTraSave(idString: "AB171EF6-D462-44CF-8156-232752AF81BB")]
        public CalibrationSpectrumSpecialInfoBaseConfig SpecialInfo;

        /// <summary>
        /// Cannot be called from outside the class. It leaves Spectrum and SpecialInfo null and
        /// every other field at its default.
        /// </summary>
        private CalibrationSpectrumConfig()
        {
            Spectrum = null;
            SpecialInfo = null;
        }

        public CalibrationSpectrumConfig(CalibrationSpectrumXYDataConfig aSpectrum, CalibrationSpectrumSpecialInfoBaseConfig aSpecialInfo)
        {
            Spectrum = aSpectrum;
            SpecialInfo = aSpecialInfo;
        }
    }

    /// <summary>
    /// XData holds doubles and YData holds floats, each kept as text through its own wrapper.
    /// </summary>
    [ElvoTraSave(idString:"36A56482-0D93-4CC5-8FDF-AB9D28E6B05E")]
    public class CalibrationSpectrumXYDataConfig
    {
        [ElvoTraSave(idString:"8765E23F-410D-4135-A470-C6069D86E2AF")]
        public DoubleArrayWrapperConfig XData;
        [ElvoTraSave(idString:"97D2E802-768A-4203-A3F8-1D36817E84C0")] 
        public FloatArrayWrapperConfig YData;

        private CalibrationSpectrumXYDataConfig()
        {
            XData = null;
            YData = null;
        }

        public CalibrationSpectrumXYDataConfig(DoubleArrayWrapperConfig aXData, FloatArrayWrapperConfig aYData)
        {
            XData = aXData;
            YData = aYData;
        }
    }

    [ElvoTraSave(idString: "06306252-64D4-408B-8CC4-6E3F04DD382A")]
    public class FloatArrayWrapperConfig
    {
        /// <summary>
        /// The only stored member of the wrapper. Data is computed from it on every access.
        /// </summary>
        [ElvoTraSave(idString: "9DE767ED-7BD0-4A64-AFE0-ED37431CCC26")]
        private string DataAsString;

        private FloatArrayWrapperConfig()
        {
            DataAsString = null;
        }
        public FloatArrayWrapperConfig(float[] aData)
        {
            DataAsString = convertToString(aData);
        }

        public float[] Data
        {
            // Each read splits and parses the whole string into a new array, so changing elements
            // of the returned array does not change the stored data. Assign the array back to keep
            // changes. Indexing Data[i] inside a loop re-parses the string every time.
            get { return DataAsString.Split(' ').Select(x => x.ParseFloatInvariant()).ToArray(); }
            set { DataAsString = convertToString(value); }
        }

        private static string convertToString(float[] aArray)
        {
            // Joins the values with single spaces in invariant culture, so {1.5f, -2f} becomes
            // "1.5 -2" regardless of the machine's culture.
            return string.Join(" ", aArray.Select(x => x.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToList());
        }
    }

    /// <summary>
    /// Same space-separated text storage as FloatArrayWrapperConfig, but for double values.
    /// </summary>
    [ElvoTraSave(idString: "C23B604D-F535-4F0D-BCD2-DC8454305CC9")]
    public class DoubleArrayWrapperConfig
    {
        [ElvoTraSave(idString: "98BEC2D8-BE0B-4E3D-A49B-0023CF50A723")]
        private string DataAsString;

        private DoubleArrayWrapperConfig()
        {
            DataAsString = null;
        }
        public DoubleArrayWrapperConfig(double[] aData)
        {
            DataAsString = convertToString(aData);
        }

        public double[] Data
        {
            // Like the float wrapper, every get builds a fresh double array from the stored text.
            get { return DataAsString.Split(' ').Select(x => x.ParseDoubleInvariant()).ToArray(); }
            set { DataAsString = convertToString(value); }
        }

        private static string convertToString(double[] aArray)
        {
            return string.Join(" ", aArray.Select(x => x.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToList());
        }
    }

    /// <summary>
    /// One deviation given in three units: nanometres, CCD pixels and micrometres on the chip.
    /// </summary>
    [ElvoTraSave(idString: "0F4CC050-5F2E-4CA6-BE32-04EAF4B9F03C")]
    public class CalibrationDeviationConfig
    {
        [ElvoTraSave(idString: "C8F64FA6-1F40-4D1A-A02B-FA9027A58A47")]
        public double DeviationNM;
        [ElvoTraSave(idString: "1941CA99-311D-4290-84FB-623585EB9487")]
        public double DeviationCCDPixels;
        [ElvoTraSave(idString: "EFDCE807-E65A-406B-A8B6-7ACF3866A398")]
        public double DeviationCCDChipMicrons;
    }

    [ElvoTraSave(idString: "DA487E0C-C93D-4EE5-A34A-71B3F436FE03")]
    public class CalibrationSpectrumSpecialInfoBaseConfig
    {
    }

    /// <summary>
    /// Adds two values to each UHTS spectrum: the stepper motor position in steps and a center
    /// wavelength.
    /// </summary>
    [ElvoTraSave(idString: "B2147DA2-C41F-413D-A43B-08EF80A5F5A3")]
    public class CalibrationSpectrumSpecialInfoUHTSConfig : CalibrationSpectrumSpecialInfoBaseConfig
    {
        [ElvoTraSave(idString: "B7391FF5-4DB3-4DB2-8CAB-B0C77E136BE0")]
        public int StepperMotorPositionSteps;

        [ElvoTraSave(idString: "5F14A16C-69AF-4D72-80AC-074592D6FF2D")]
        public double CenterWavelength;
    }
}
