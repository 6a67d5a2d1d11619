/*
 * Holds a snapshot of a UHTS EEPROM image and exposes it to Json.NET as flat properties. The image
 * has three parts: the defaults record, optional encoder-disc properties and per-grating records.
 * On save, the public getters unpack UHTSDefaults and wrap each grating record. On load, the
 * [JsonConstructor] overloads rebuild those objects from the flat values. The other constructors
 * take the objects as read from a device, and the [JsonIgnore] accessors hand them back for
 * writing. Json.NET pairs constructor parameters with properties by name, ignoring case, so
 * renaming only one side loses that value on load.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectroscopyClient
{
    [Serializable]
    public class UHTSEEPROMContents
    {
        /// <summary>
        /// Every scalar header getter below reads from this one record.
        /// </summary>
        readonly UHTSDefaults uhtsDefaults;
        readonly HarmonicDriveEncoderDiscProperties RotationEncoderDiscProperties;
        /// <summary>
        /// Private list, exposed as-is through GratingData and wrapped per item by Gratings.
        /// </summary>
        readonly List<UHTSGratingEEPROMData> gratingData;

        /// <summary>
        /// Empty instance with UHTSDefaults.EmptyDefaults, no disc properties and no gratings;
        /// IsValid then reports EmptyDefaults.isFilled.
        /// </summary>
        public UHTSEEPROMContents()
        {
            uhtsDefaults = UHTSDefaults.EmptyDefaults;
            RotationEncoderDiscProperties = null;
            gratingData = new List<UHTSGratingEEPROMData>();
        }

        public UHTSEEPROMContents(UHTSDefaults defaults, HarmonicDriveEncoderDiscProperties encoderDiscProperties, IEnumerable<UHTSGratingEEPROMData> gratingDatas)
        {
            uhtsDefaults = defaults;
            RotationEncoderDiscProperties = encoderDiscProperties;
            // ToList copies the sequence, so later changes to the caller's collection are not
            // seen; a null sequence throws ArgumentNullException.
            gratingData = gratingDatas.ToList();
        }

        [JsonConstructor]
        public UHTSEEPROMContents(
            UHTSHardwareIdForEEPROM hardwareID,
            int serialNumber,
            float focalLength,
            float gammaRad,
            float deltaRad,
            float startupWavelength,
            uint? encoderBitLength,
            uint? encoderResolutionNM,
            HarmonicDriveEncoderDiscProperties encoderDiscProperties,
            IEnumerable<UHTSEEPROMGratingContents> gratings)
        {
            HarmonicDriveEncoderInfo rotationEncoderInfo = null;
            // Encoder info is rebuilt only when both values are present; if the JSON holds just
            // one of them, the result has no encoder info, and both getters return null on the
            // next save.
            if(encoderBitLength != null && encoderResolutionNM != null)
            {
                rotationEncoderInfo = new HarmonicDriveEncoderInfo(encoderBitLength.Value, encoderResolutionNM.Value);
            }

            RotationEncoderDiscProperties = encoderDiscProperties;

            uhtsDefaults = new UHTSDefaults(hardwareID, serialNumber, focalLength, gammaRad, deltaRad, startupWavelength, rotationEncoderInfo);
            // Each wrapper already holds its rebuilt UHTSGratingEEPROMData, so only the inner
            // records are kept; a null gratings argument makes Select throw ArgumentNullException.
            gratingData = gratings.Select(gratingContent => gratingContent.gratingData).ToList();
        }

        public UHTSHardwareIdForEEPROM HardwareID => uhtsDefaults.HardwareID;

        public int SerialNumber => uhtsDefaults.SerialNumber;

        public float FocalLength => uhtsDefaults.FocalLength;

        public float GammaRad => uhtsDefaults.GammaRad;

        public float DeltaRad => uhtsDefaults.DeltaRad;

        public float StartupWavelength => uhtsDefaults.StartupWavelength;

        /// <summary>
        /// Null when the defaults carry no rotation encoder info, which the JSON constructor turns
        /// back into no encoder info.
        /// </summary>
        public uint? EncoderBitLength => uhtsDefaults.RotationEncoderInfo_OrNULL?.EncoderBits;

        public uint? EncoderResolutionNM => uhtsDefaults.RotationEncoderInfo_OrNULL?.EncoderResolution_nm;

        public HarmonicDriveEncoderDiscProperties EncoderDiscProperties => RotationEncoderDiscProperties;

        /// <summary>
        /// Builds new wrappers on every enumeration; this is the grating array the serializer
        /// writes.
        /// </summary>
        public IEnumerable<UHTSEEPROMGratingContents> Gratings => gratingData.Select(grating => new UHTSEEPROMGratingContents(grating));

        /// <summary>
        /// The ignored accessors stay out of the file because their data is already written through
        /// the flat properties.
        /// </summary>
        [JsonIgnore]
        public bool IsValid => uhtsDefaults.isFilled; 

        [JsonIgnore]
        public IEnumerable<UHTSGratingEEPROMData> GratingData => gratingData;

        [JsonIgnore]
        public UHTSDefaults UhtsDefaults => uhtsDefaults;
    }

    [Serializable]
    public class UHTSEEPROMGratingContents
    {
        /// <summary>
        /// Ignored so that the record is written as the flat properties below instead of as a
        /// nested object.
        /// </summary>
        [JsonIgnore]
        public readonly UHTSGratingEEPROMData gratingData;

        public UHTSEEPROMGratingContents(UHTSGratingEEPROMData gratingData)
        {
            this.gratingData = gratingData;
        }

        [JsonConstructor]
        public UHTSEEPROMGratingContents(
            Int32 gratingIndex0Based,
            uint type,
            float gratingConstant,
            float blazeWavelength,
            float offset_AngleRad,
            float adjust,
            float sineAmplitude_1stOrder,
            float sinePhase_1stOrder,
            float delta,
            float focalLength,
            float harmonicDriveCorrectionFactor)
        {
            // The stored uint type becomes a bool for the record: true only when type is 0, so 1
            // or 7 both give false.
            gratingData = new UHTSGratingEEPROMData(gratingIndex0Based,
                type == 0,
                gratingConstant,
                blazeWavelength,
                offset_AngleRad,
                adjust,
                sineAmplitude_1stOrder,
                sinePhase_1stOrder,
                delta,
                focalLength,
                harmonicDriveCorrectionFactor);
        }

        public Int32 GratingIndex0Based => gratingData.GratingIndex0Based;

        public float GratingConstant => gratingData.GratingConstant;

        public float BlazeWavelength => gratingData.BlazeWavelength;

        public uint Type => gratingData.Type;

        public float Offset_AngleRad => gratingData.Offset_AngleRad;

        public float Adjust => gratingData.Adjust;

        public float SineAmplitude_1stOrder => gratingData.SineAmplitude_1stOrder;

        public float SinePhase_1stOrder => gratingData.SinePhase_1stOrder;

        public float Delta => gratingData.Delta;

        public float FocalLength => gratingData.FocalLength;

        public float HarmonicDriveCorrectionFactor => gratingData.HarmonicDriveCorrectionFactor;
    }
}
