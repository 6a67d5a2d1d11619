// Stand-in for the Zeiss.Micro CZI image SDK (not served): the document metadata that the suite
// writes and reads back, kept as plain serializable objects.
using System;
using System.Collections.Generic;
using Zeiss.Micro.Imaging;
using Zeiss.Micro.Imaging.View;

namespace Zeiss.Micro.Metadata
{
    [Serializable]
    public class ImageMetadata
    {
        public InformationMetadata Information { get; } = new InformationMetadata();
        public DisplaySettingMetadata DisplaySetting { get; } = new DisplaySettingMetadata();
        public ScalingMetadata Scaling { get; } = new ScalingMetadata();
        public ApplianceCollection Appliances { get; } = new ApplianceCollection();
    }

    [Serializable]
    public class InformationMetadata
    {
        public ImageInformationMetadata Image { get; } = new ImageInformationMetadata();
    }

    [Serializable]
    public class ImageInformationMetadata
    {
        public DimensionsMetadata Dimensions { get; } = new DimensionsMetadata();
        public ImageSessionMetadata Session { get; set; }
    }

    [Serializable]
    public class DimensionsMetadata
    {
        public DimensionMetadata X { get; } = new DimensionMetadata();
        public DimensionMetadata Y { get; } = new DimensionMetadata();
    }

    [Serializable]
    public class DimensionMetadata
    {
        public int AxisOrientation { get; set; } = 1;
    }

    public enum SessionCreationMode { Created, OpenedExisting }

    [Serializable]
    public class ImageSessionMetadata
    {
        public Guid? SessionId { get; set; }
        public string SessionName { get; set; }
        public SessionCreationMode SessionCreation { get; set; }
    }

    [Serializable]
    public class DisplaySettingMetadata
    {
        public ChannelSettingCollection Channels { get; } = new ChannelSettingCollection();
    }

    [Serializable]
    public class ChannelSettingCollection : List<ChannelSetting>
    {
    }

    [Serializable]
    public class ChannelSetting
    {
        public string Name { get; set; }
        public ChannelColorModes ColorMode { get; set; }
    }

    [Serializable]
    public class UnitItem
    {
    }

    [Serializable]
    public class DistanceUnitItem : UnitItem
    {
        private DistanceUnitItem(double micrometers) { TotalMicrometers = micrometers; }
        public static DistanceUnitItem FromMicrometers(double micrometers) => new DistanceUnitItem(micrometers);
        public double TotalMicrometers { get; }
    }

    [Serializable]
    public class ScalingMetadata
    {
        private readonly Dictionary<ImageDimension, UnitItem> scales = new Dictionary<ImageDimension, UnitItem>();
        [NonSerialized] private System.Windows.Size cameraPixelDistance;

        public UnitItem this[ImageDimension dimension]
        {
            get => scales.TryGetValue(dimension, out var item) ? item : null;
            set => scales[dimension] = value;
        }

        public System.Windows.Size CameraPixelDistance { get => cameraPixelDistance; set => cameraPixelDistance = value; }
    }

    [Serializable]
    public class ApplianceCollection
    {
        private readonly Dictionary<string, Appliance> appliances = new Dictionary<string, Appliance>();

        /// <summary>Returns the appliance with this id, adding it when missing.</summary>
        public Appliance Open(string id)
        {
            if (!appliances.TryGetValue(id, out var appliance))
                appliances[id] = appliance = new Appliance();
            return appliance;
        }

        public Appliance Find(string id) => appliances.TryGetValue(id, out var appliance) ? appliance : null;
    }

    [Serializable]
    public class Appliance
    {
        public ApplianceData Data { get; } = new ApplianceData();
    }

    [Serializable]
    public class ApplianceData
    {
        public AppliancesShuttleAndFindMetadata ShuttleAndFindData { get; set; }
    }

    [Serializable]
    public class AppliancesShuttleAndFindMetadata
    {
        public ShuttleAndFindCalibrationMetadata Calibration { get; set; }
    }

    [Serializable]
    public class ShuttleAndFindCalibrationMetadata
    {
        public string MicroscopeType { get; set; }
        public CalibrationStageOrientationMetadata StageOrientation { get; set; }
        public CorrelativeSessionMetadata CorrelativeSession { get; set; }
        public List<CalibrationMarkerMetadata> Markers { get; } = new List<CalibrationMarkerMetadata>();
    }

    [Serializable]
    public class CalibrationStageOrientationMetadata
    {
        public int X { get; set; }
        public int Y { get; set; }
    }

    [Serializable]
    public class CorrelativeSessionMetadata
    {
        public Guid CorrelativeSessionId { get; set; }
    }

    [Serializable]
    public class CalibrationMarkerMetadata
    {
        public string Id { get; set; }
        public double StageXPosition { get; set; }
        public double StageYPosition { get; set; }
        public double FocusPosition { get; set; }
    }
}
