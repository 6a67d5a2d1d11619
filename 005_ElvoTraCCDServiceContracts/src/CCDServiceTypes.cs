/*
 * Defines the data contracts exchanged with the CCD acquisition service: serializable exceptions
 * for failed acquisition, setting and pipe operations, immutable descriptions of camera sensors,
 * features and readout regions, and a generic spectrum record with its binary framing. A caller
 * builds a CCDRegionDefinition and wraps it in a SpectralDataElementDescriptor, which validates
 * the region and derives the byte size of one element. That descriptor travels, for example inside
 * SpectralDataPipeInfo, to whoever reads the data. SpectralCCDData.GetByteArray writes an 18-byte
 * header followed by the raw points, and FromBytes reads that layout back, using the same
 * descriptor to know how many points to expect.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using ElvoTra.Base;

namespace ElvoTra.CCDService.Contracts
{
	/// <summary>
	/// Exceptions here pair [Serializable] with a SerializationInfo constructor so the runtime
	/// serializer can rebuild them when they cross a process or remoting boundary.
	/// </summary>
	[Serializable()]
	public class PreparationAcquisitionFailedException : Exception
	{
		public PreparationAcquisitionFailedException(string message) : base (message){ }
		public PreparationAcquisitionFailedException(SerializationInfo info, StreamingContext context) : base (info, context) { }
	}

    [Serializable()]
    public class StartAcquisitionFailedException : Exception
    {
        public StartAcquisitionFailedException(string message) : base(message) { }
        public StartAcquisitionFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Pairs a pipe name with the layout of the elements sent through that pipe.
    /// </summary>
    [Serializable()]
    public class SpectralDataPipeInfo
    {
        public readonly string PipeName;
        public readonly SpectralDataElementDescriptor DataElementDescriptor;

        public SpectralDataPipeInfo(string aPipeName, SpectralDataElementDescriptor aDescriptor)
        {
            PipeName = aPipeName;
            // The copy constructor gives this object its own descriptor instance with the same
            // values, while the CCDRegionDefinition reference stays shared; its fields are
            // readonly. A null aDescriptor fails inside the copy constructor with
            // NullReferenceException.
            DataElementDescriptor = new SpectralDataElementDescriptor(aDescriptor);
        }
    }

    [Serializable()]
    [ExcludeFromCodeCoverage]
    public class AcquisitionHardwareNotAvailableException : Exception
    {
        /// <summary>
        /// The message is fixed, and no detail about which hardware is passed in.
        /// </summary>
        public AcquisitionHardwareNotAvailableException() : base("Hardware currently not available") { }
        public AcquisitionHardwareNotAvailableException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    [ExcludeFromCodeCoverage]
    public class UnknownAcquisitionSettingException : Exception
    {
        /// <summary>
        /// The message is the setting name followed by " is not known", e.g. "Gain is not known".
        /// </summary>
        public UnknownAcquisitionSettingException(string unknownSetting) : base(unknownSetting + " is not known") { }
        public UnknownAcquisitionSettingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    [ExcludeFromCodeCoverage]
    public class UndefinedAcquisitionSettingException : Exception
    {
        /// <summary>
        /// Same pattern as above, with " is not yet defined" appended to the setting name.
        /// </summary>
        public UndefinedAcquisitionSettingException(string unknownSetting) : base(unknownSetting + " is not yet defined") { }
        public UndefinedAcquisitionSettingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    [ExcludeFromCodeCoverage]
    public class InvalidAcquisitionSettingTypeException : Exception
    {
        /// <summary>
        /// Builds a message such as "Gain must be of Type Int32" from the setting name and the
        /// expected type name.
        /// </summary>
        public InvalidAcquisitionSettingTypeException(string aSetting, string aExpectedType) : base(aSetting + " must be of Type " + aExpectedType) { }
        public InvalidAcquisitionSettingTypeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    [ExcludeFromCodeCoverage]
    public class ParsingSettingsStreamFailedException : Exception
    {
        public ParsingSettingsStreamFailedException(string message) : base(message) { }
        public ParsingSettingsStreamFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    [ExcludeFromCodeCoverage]
    public class AcquisitionSettingInfo
    {
        /// <summary>
        /// All three fields default to empty strings rather than null, so a fresh instance can be
        /// read without null checks; type and value are both carried as text.
        /// </summary>
        public string SettingName = "";
        public string SettingType = "";
        public string SettingValue = "";
    }

    [Serializable()]
    public class NoSensorInformationException : Exception
    {
        public NoSensorInformationException (string message) : base(message) { }
        public NoSensorInformationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    public class InvalidAcquisitionSettingsKeyException : Exception
    {
        public InvalidAcquisitionSettingsKeyException(string message) : base(message) { }
        public InvalidAcquisitionSettingsKeyException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    public class CameraSensorInformation
    {
        public readonly string CameraBrand;
        public readonly string CameraHeadModel;
        public readonly string CameraSerialNumber;
        public readonly int ElvoTraCCDHardwareNumber;
        public readonly int PixelsX;
        public readonly int PixelsY;
        public readonly float PixelSizeX_um;
        public readonly float PixelSizeY_um;

        /// <summary>
        /// Values are stored exactly as given, without range checks; the parameter aHardwareType
        /// ends up in ElvoTraCCDHardwareNumber.
        /// </summary>
        public CameraSensorInformation(string aBrand, string aHeadModel, string aSerialNumber, int aHardwareType, int nrOfXPixels, int nrOfYPixels, float pixelSizeX_um, float pixelSizeY_um)
        {
            CameraBrand = aBrand;
            CameraHeadModel = aHeadModel;
            CameraSerialNumber = aSerialNumber;
            ElvoTraCCDHardwareNumber = aHardwareType;
            PixelsX = nrOfXPixels;
            PixelsY = nrOfYPixels;
            PixelSizeX_um = pixelSizeX_um;
            PixelSizeY_um = pixelSizeY_um;
        }

        /// <summary>
        /// Brand and serial number are joined with no separator, e.g. brand "Cam" and serial "0042"
        /// give "Cam0042".
        /// </summary>
        public string CameraIdentifier
        {
            get { return CameraBrand + CameraSerialNumber; }
        }
    }

    [Serializable()]
    public class CameraFeatures
    {
        public readonly bool HasEMGain;
        public readonly Tuple<int,int> EMGainRange;
        public readonly bool TemperatureIsContollable;
        public readonly Tuple<int, int> TemperatureRange;
        public readonly bool CanSetBaselineClamp;

        /// <summary>
        /// A null range means the camera lacks that feature: the matching flag becomes false and
        /// the range is set to (0, 0), so the range fields are never null. Non-null ranges are
        /// copied into new tuples with Item1 and Item2 as given, without checking their order.
        /// </summary>
        public CameraFeatures(Tuple<int, int> aEMGainRange, Tuple<int, int> aTemperatureRange, bool baselineClampAvailable)
        {
            if(aEMGainRange != null)
            {
                HasEMGain = true;
                EMGainRange = new Tuple<int, int>(aEMGainRange.Item1, aEMGainRange.Item2);
            }
            else
            {
                HasEMGain = false;
                EMGainRange = new Tuple<int, int>(0, 0);
            }

            if(aTemperatureRange != null)
            {
                TemperatureIsContollable = true;
                TemperatureRange = new Tuple<int, int>(aTemperatureRange.Item1, aTemperatureRange.Item2);
            }
            else
            {
                TemperatureIsContollable = false;
                TemperatureRange = new Tuple<int, int>(0, 0);
            }

            CanSetBaselineClamp = baselineClampAvailable;
        }
    }

    /// <summary>
    /// One line of an acquisition settings protocol: the key, a readable label derived from it, and
    /// the value already formatted as text.
    /// </summary>
    [Serializable()]
    public class AcquisitionSettingProtocolElement
    {
        public readonly AcquisitionSettingProtocolKey Key;
        public readonly string SettingDescription;
        public readonly string SettingValue;

        public AcquisitionSettingProtocolElement(AcquisitionSettingProtocolKey key, string Value)
        {
            Key = key;
            // The label is resolved once, at construction. A key with no case in
            // GetProtocolKeyDescription makes the constructor throw, so each
            // AcquisitionSettingProtocolKey member used here needs a matching case.
            SettingDescription = GetProtocolKeyDescription(key);
            SettingValue = Value;
        }

        private string GetProtocolKeyDescription(AcquisitionSettingProtocolKey key)
        {
            switch (key)
            {
                case  AcquisitionSettingProtocolKey.CameraSerialNumber:
                    return "Serial Number";
                case  AcquisitionSettingProtocolKey.EMCCDGain:
                    return "EMCCD-Gain";
                case  AcquisitionSettingProtocolKey.HorizontalShiftSpeed:
                    return "Horizontal Shift Speed [MHz]";
                case  AcquisitionSettingProtocolKey.OutputAmplifier:
                    return "Output Amplifier";
                case  AcquisitionSettingProtocolKey.PreamplifierGain:
                    return "Preamplifier Gain";
                case  AcquisitionSettingProtocolKey.ReadoutCycleTime:
                    return "Cycle Time [sec]";
                case  AcquisitionSettingProtocolKey.ReadoutMode:
                    return "Readout Mode";
                case  AcquisitionSettingProtocolKey.SensorTemperature:
                    return "Sensor Temperature [°C]";
                case  AcquisitionSettingProtocolKey.VerticalShiftSpeed:
                    return "Vertical Shift Speed [µs]";
                case  AcquisitionSettingProtocolKey.IntegrationTimeInSeonds:
                    return "Integration Time [sec]";
                // Reached for any enum value not listed above, including integers cast to the enum
                // that have no named member.
                default:
                    throw new InvalidAcquisitionSettingsKeyException("No Description for " + key.ToString());
            }
        }
    }

    /// <summary>
    /// A rectangle of sensor rows and pixels with binning factors. SpectralDataElementDescriptor
    /// requires End &gt; Start and each span to be a multiple of its binning.
    /// </summary>
    [Serializable()]
    [ExcludeFromCodeCoverage]
    public class CCDRegionDefinition
    {
        public readonly UInt32 StartRow;
        public readonly UInt32 EndRow;
        public readonly UInt32 StartPixel;
        public readonly UInt32 EndPixel;
        public readonly UInt32 VerticalBinning;
        public readonly UInt32 HorizontalBinning;

        /// <summary>
        /// Argument order puts the rows and vertical binning first, then the pixels and horizontal
        /// binning, unlike the field declaration order.
        /// </summary>
        public CCDRegionDefinition(UInt32 startRow, UInt32 endRow, UInt32 verticalBinning, UInt32 startPixel, UInt32 endPixel, UInt32 horizontalBinning)
        {
            StartRow = startRow;
            EndRow = endRow;
            VerticalBinning = verticalBinning;

            StartPixel = startPixel;
            EndPixel = endPixel;
            HorizontalBinning = horizontalBinning;
        }
    }

    [Serializable()]
    [ExcludeFromCodeCoverage]
    public class SpectralDataElementDescriptor
    {
        public readonly CCDRegionDefinition SensorRegionDefinition;
        public readonly int DataPointsX;
        public readonly int DataPointsY;
        public readonly int SingleDataPointSize;
        public readonly bool XAxisReadoutIsFlipped;
        public readonly float TimePerDataElement;

        /// <summary>
        /// aSpectralDataPointType must be primitive so that Marshal.SizeOf gives its byte size, and
        /// aTimePerElement defaults to 0. XAxisReadoutIsFlipped stays false here and is set only
        /// through IsFlipped.
        /// </summary>
        public SpectralDataElementDescriptor(CCDRegionDefinition aSensorRegionDefinitions, Type aSpectralDataPointType, float aTimePerElement = 0)
        {
            if (aSensorRegionDefinitions == null)
               throw new ArgumentNullException();

            if (aSpectralDataPointType == null)
                throw new ArgumentNullException();

            if (!aSpectralDataPointType.IsPrimitive)
                throw new ArgumentException("aSpectralDataPointType must be a Primitive Type" );

            // Rejects empty or inverted spans, zero binning (which also keeps the divisions below
            // from dividing by zero), and spans that binning does not divide evenly. For example,
            // rows 0 to 10 with vertical binning 3 leave a remainder of 1 and throw.
            if(   (aSensorRegionDefinitions.EndRow <= aSensorRegionDefinitions.StartRow)
               || (aSensorRegionDefinitions.EndPixel <= aSensorRegionDefinitions.StartPixel)
               || (0 == aSensorRegionDefinitions.HorizontalBinning)
               || (0 == aSensorRegionDefinitions.VerticalBinning)
               || ((aSensorRegionDefinitions.EndRow - aSensorRegionDefinitions.StartRow) % aSensorRegionDefinitions.VerticalBinning != 0)
               || ((aSensorRegionDefinitions.EndPixel - aSensorRegionDefinitions.StartPixel) % aSensorRegionDefinitions.HorizontalBinning != 0))
            {
                throw new ArgumentException("aSensorRegionDefinition is illegal");
            }

            int startX = (int)aSensorRegionDefinitions.StartPixel;
            int endX = (int)aSensorRegionDefinitions.EndPixel;
            int xBin = (int)aSensorRegionDefinitions.HorizontalBinning;
            // Number of binned columns: pixels 0 to 1024 with horizontal binning 2 give 512. The
            // checks above guarantee at least 1.
            DataPointsX = ((endX) - (startX)) / xBin;

            // Number of binned rows, computed in unsigned arithmetic before the cast; rows 0 to
            // 100 with binning 100 give 1.
            DataPointsY = (int)((aSensorRegionDefinitions.EndRow - aSensorRegionDefinitions.StartRow) / aSensorRegionDefinitions.VerticalBinning);

            if (DataPointsY != (int)((aSensorRegionDefinitions.EndRow - aSensorRegionDefinitions.StartRow) / aSensorRegionDefinitions.VerticalBinning))
               throw new ArgumentException("aSensorRegionDefinition is illegal");

            SensorRegionDefinition = aSensorRegionDefinitions;
            // E.g. typeof(float) gives 4, typeof(ushort) 2 and typeof(double) 8.
            SingleDataPointSize = Marshal.SizeOf(aSpectralDataPointType);
            TimePerDataElement = aTimePerElement;
        }

        /// <summary>
        /// Copies every field and shares the region definition reference. The private constructors
        /// below chain to it and then replace a single field.
        /// </summary>
        public SpectralDataElementDescriptor(SpectralDataElementDescriptor previous)
        {
            SensorRegionDefinition = previous.SensorRegionDefinition;
            DataPointsX = previous.DataPointsX;
            DataPointsY = previous.DataPointsY;
            SingleDataPointSize = previous.SingleDataPointSize;
            XAxisReadoutIsFlipped = previous.XAxisReadoutIsFlipped;
            TimePerDataElement = previous.TimePerDataElement;
        }
        private SpectralDataElementDescriptor(SpectralDataElementDescriptor previous, float aTimePerElement) : this (previous)
        {
            TimePerDataElement = aTimePerElement;
        }

        private SpectralDataElementDescriptor(SpectralDataElementDescriptor previous, bool isFlipped) : this(previous)
        {
            XAxisReadoutIsFlipped = isFlipped;
        }

        /// <summary>
        /// Descriptor fields are readonly, so these methods return a modified copy and leave this
        /// instance unchanged; calls chain, e.g. d.WithTimePerElement(0.1f).IsFlipped(true).
        /// </summary>
        public SpectralDataElementDescriptor WithTimePerElement(float aTimePerElement)
        {
            return new SpectralDataElementDescriptor(this, aTimePerElement);
        }
        public SpectralDataElementDescriptor IsFlipped(bool isFlipped)
        {
            return new SpectralDataElementDescriptor(this, isFlipped);
        }

        /// <summary>
        /// The 18 bytes are the header written by SpectralCCDData.GetByteArray: 8 for the UInt64
        /// data number, 2 for the UInt16 channel and 8 for the Int64 timestamp. For example, 512 x
        /// 1 float points give 18 + 512 * 4 = 2066 bytes.
        /// </summary>
        public int GetDataElementSize() {
            return 18 + DataPointsX * (DataPointsY * SingleDataPointSize);
        }
    }

    [Serializable()]
    [ExcludeFromCodeCoverage]
    public class AcquisitionNotActiveException : Exception
    {
        public AcquisitionNotActiveException() { }
        public AcquisitionNotActiveException(string message) : base(message) { }
        public AcquisitionNotActiveException(SerializationInfo info, StreamingContext context) : base (info,context) { }
    }

    /// <summary>
    /// One spectrum record holding a sequence number, a channel, a timestamp and the data points.
    /// Byte conversion handles float, ushort and double points only; other struct types compile but
    /// throw when converted.
    /// </summary>
    [Serializable()]
    [ExcludeFromCodeCoverage]
    public class SpectralCCDData<DataPointType> where DataPointType : struct
    {
        public UInt64 DataNr;
        public UInt16 ChannelNr;
        public DateTime Timestamp;
        public DataPointType[] SpectralDataPoints;

        /// <summary>
        /// Allocates a zeroed array of NrOfDataPoints elements. A count of zero or less throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public SpectralCCDData(UInt64 aDataNr, UInt16 aChannelNr, DateTime aTimestamp, int NrOfDataPoints)
        {
            if (NrOfDataPoints <= 0)
                throw new ArgumentOutOfRangeException("NrOfDataPoints must be >= 0");

            DataNr = aDataNr;
            ChannelNr = aChannelNr;
            Timestamp = aTimestamp;

            SpectralDataPoints = new DataPointType[NrOfDataPoints];
        }

        /// <summary>
        /// Reverses GetByteArray. The descriptor's point size must equal the size of DataPointType,
        /// and SrcBytes must hold at least GetDataElementSize() bytes; any trailing bytes are
        /// ignored. The point count is DataPointsX * DataPointsY.
        /// </summary>
        public static SpectralCCDData<DataPointType> FromBytes(byte[] SrcBytes, SpectralDataElementDescriptor aElementDescriptor)
        {
            if (SrcBytes == null)
                throw new ArgumentNullException();

            // This size check runs before the type branch, so an unsupported type of matching size
            // fails later with "Type not supported".
            if (Marshal.SizeOf(typeof(DataPointType)) != aElementDescriptor.SingleDataPointSize)
                throw new System.Exception("Type Mismatch");

            if (SrcBytes.Length < aElementDescriptor.GetDataElementSize())
                throw new System.ArgumentOutOfRangeException("Too little Data in SrcBytes");

            // The header values passed here are placeholders that are overwritten from the buffer
            // below.
            SpectralCCDData<DataPointType> result = new SpectralCCDData<DataPointType>(0, 0, DateTime.MinValue, aElementDescriptor.DataPointsX*aElementDescriptor.DataPointsY);

            // The array is pinned because Marshal.ReadInt64 reads the timestamp through a raw
            // address. The finally block releases the pin on every path, including exceptions.
            var handle = GCHandle.Alloc(SrcBytes, GCHandleType.Pinned);
            try
            {
                int ByteArrayPos = 0;

                result.DataNr = BitConverter.ToUInt64(SrcBytes, ByteArrayPos);
                ByteArrayPos += Marshal.SizeOf(typeof(UInt64));

                result.ChannelNr = BitConverter.ToUInt16(SrcBytes, ByteArrayPos);
                ByteArrayPos += Marshal.SizeOf(typeof(UInt16));

                // Reads at offset 10, right after the 8-byte data number and the 2-byte channel.
                // FromBinary restores the DateTime, including its Kind, from the value written by
                // ToBinary.
                result.Timestamp = DateTime.FromBinary(Marshal.ReadInt64(handle.AddrOfPinnedObject(), ByteArrayPos));
                ByteArrayPos += Marshal.SizeOf(typeof(Int64));

                // The runtime type test picks the matching BitConverter reader. Casting through
                // object views the generic array as the concrete array type it already is.
                if (typeof(DataPointType) == typeof(float))
                {
                    for (int i = 0; i < result.SpectralDataPoints.Length; ++i)
                    {
                        ((float[])(object)result.SpectralDataPoints)[i] = BitConverter.ToSingle(SrcBytes, ByteArrayPos);
                        ByteArrayPos += Marshal.SizeOf(typeof(float));
                    }
                }
                else if (typeof(DataPointType) == typeof(ushort))
                {
                    for (int i = 0; i < result.SpectralDataPoints.Length; ++i)
                    {
                        ((ushort[])(object)result.SpectralDataPoints)[i] = BitConverter.ToUInt16(SrcBytes, ByteArrayPos);
                        ByteArrayPos += Marshal.SizeOf(typeof(ushort));
                    }
                }
                else if (typeof(DataPointType) == typeof(double))
                {
                    for (int i = 0; i < result.SpectralDataPoints.Length; ++i)
                    {
                        ((double[])(object)result.SpectralDataPoints)[i] = BitConverter.ToDouble(SrcBytes, ByteArrayPos);
                        ByteArrayPos += Marshal.SizeOf(typeof(double));
                    }
                }
                else
                {
                    throw new System.Exception("Type not supported");
                }
            }
            finally { handle.Free(); }

            return result;
        }

        /// <summary>
        /// Writes the layout FromBytes expects: UInt64 DataNr, UInt16 ChannelNr and Int64
        /// Timestamp.ToBinary(), then each point in array order, all in machine byte order via
        /// BitConverter. For example, 100 ushort points give 18 + 100 * 2 = 218 bytes.
        /// </summary>
        public byte[] GetByteArray()
        {
            // The buffer is sized exactly, with no padding between fields.
            byte[] result = new byte[Marshal.SizeOf(typeof(UInt64)) + Marshal.SizeOf(typeof(UInt16)) + Marshal.SizeOf(typeof(Int64)) + Marshal.SizeOf(typeof(DataPointType)) * this.SpectralDataPoints.Length];

            int ByteArrayPos = 0;

            Array.ConstrainedCopy(BitConverter.GetBytes(this.DataNr), 0, result, ByteArrayPos, Marshal.SizeOf(typeof(UInt64)));
            ByteArrayPos += Marshal.SizeOf(typeof(UInt64));

            Array.ConstrainedCopy(BitConverter.GetBytes(this.ChannelNr), 0, result, ByteArrayPos, Marshal.SizeOf(typeof(UInt16)));
            ByteArrayPos += Marshal.SizeOf(typeof(UInt16));

            Array.ConstrainedCopy(BitConverter.GetBytes(this.Timestamp.ToBinary()), 0, result, ByteArrayPos, Marshal.SizeOf(typeof(Int64)));
            ByteArrayPos += Marshal.SizeOf(typeof(Int64));

            if (typeof(DataPointType) == typeof(float))
            {
                for (int i = 0; i < SpectralDataPoints.Length; ++i)
                {
                    Array.ConstrainedCopy(BitConverter.GetBytes(((float[])(object)SpectralDataPoints)[i]), 0, result, ByteArrayPos, Marshal.SizeOf(typeof(float)));
                    ByteArrayPos += Marshal.SizeOf(typeof(float));
                }
            }
            else if (typeof(DataPointType) == typeof(ushort))
            {
                for (int i = 0; i < SpectralDataPoints.Length; ++i)
                {
                    Array.ConstrainedCopy(BitConverter.GetBytes(((ushort[])(object)SpectralDataPoints)[i]), 0, result, ByteArrayPos, Marshal.SizeOf(typeof(ushort)));
                    ByteArrayPos += Marshal.SizeOf(typeof(ushort));
                }
            }
            else if (typeof(DataPointType) == typeof(double))
            {
                for (int i = 0; i < SpectralDataPoints.Length; ++i)
                {
                    Array.ConstrainedCopy(BitConverter.GetBytes(((double[])(object)SpectralDataPoints)[i]), 0, result, ByteArrayPos, Marshal.SizeOf(typeof(double)));
                    ByteArrayPos += Marshal.SizeOf(typeof(double));
                }
            }
            else
            {
                // Thrown after the header has been written into the buffer, for any DataPointType
                // other than float, ushort or double.
                throw new System.Exception("Type not supported");
            }

            return result;
        }


    }

	[ExcludeFromCodeCoverage]
	[Serializable]
	public class PipeCreationOnServerFailedException : Exception
	{
		public PipeCreationOnServerFailedException() { }
		public PipeCreationOnServerFailedException(string message) : base(message) { }
		public PipeCreationOnServerFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

}
