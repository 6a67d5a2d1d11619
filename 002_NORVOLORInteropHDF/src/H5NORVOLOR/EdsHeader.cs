using NORVOLOR.Interop.HDF.HDF5;
using System;
using System.Linq;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
    /// <summary>
    /// This class represents the EDS Header group for a given NORVOLOR HDF5 file, and all of its datasets.
    /// </summary>
    public class EdsHeader : Header
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xcells">number of horizontal data points</param>
        /// <param name="ycells">number of vertical data points</param>
        /// <param name="xstep">horizontal step size</param>
        /// <param name="ystep">vertical step size</param>
        /// <param name="projectLabel">A string representation of the scan</param>
        /// <param name="channelWidth">Channel width</param>
        /// <param name="startChannel">starting channel</param>
        public EdsHeader(int xcells, int ycells, float xstep, float ystep, String projectLabel, float channelWidth, float startChannel)
            : base(xcells, ycells, xstep, ystep, projectLabel)
        {
            // ChannelWidth and StartChannel are get-only, so they can be set only through the
            // constructor; Copy passes them along this way.
            this.ChannelWidth = channelWidth;
            this.StartChannel = startChannel;
        }


        // ------------------------------------------------------------------------------------------
        // NORVOLOR EDS_HEADER datasets
        // ------------------------------------------------------------------------------------------

        /// <summary>
        /// required
        /// </summary>
        public Single ChannelWidth { get; }

        /// <summary>
        /// required
        /// </summary>
        public Single StartChannel { get; }


        // ------------------------------------------------------------------------------------------
        // NORVOLOR EDS_HEADER optional datasets
        // ------------------------------------------------------------------------------------------

        /// <summary>
        /// optional
        /// </summary>
        public Int32? ProcessTime { get; set; }

        /// <summary>
        /// optional
        /// </summary>
        public Int32? NumberFrames { get; set; }

        /// <summary>
        /// optional
        /// </summary>
        public Single? EnergyRange { get; set; }

        /// <summary>
        /// optional
        /// </summary>
        public Int32? NumberChannels { get; set; }

        /// <summary>
        /// optional
        /// </summary>
        public Single? DetectorElevation { get; set; }

        /// <summary>
        /// optional
        /// </summary>
        public Single? DetectorAzimuth { get; set; }

        /// <summary>
        /// optional
        /// </summary>
        public String DetectorSerialNumber { get; set; }

        // DetectorTypeId has an attribute "Name"
        /// <summary>
        /// optional
        /// </summary>
        public Int32? DetectorTypeId { get; set; }

        /// <summary>
        /// this property is tied to the DetectorTypeId for the "Name" attribute
        /// </summary>
        public String DetectorName { get; set; }

        /// <summary>
        /// optional
        /// </summary>
        public String ProcessorType { get; set; }

        /// <summary>
        /// optional
        /// </summary>
        public String WindowType { get; set; }

        /// <summary>
        /// optional
        /// </summary>
        public Single? StrobeFWHM { get; set; }

        /// <summary>
        /// optional
        /// </summary>
        public Int32? StrobeArea { get; set; }

        /// <summary>
        /// optional
        /// </summary>
        public Int32? Binning { get; set; }



        // populate from HDF5

        /// <summary>
        /// Updates this EdsHeader class instance from the given HDF5 file
        /// </summary>
        /// <param name="hdf5FileId">HDF5 File handle</param>
        /// <param name="parentGroupName">The name of the parent group that contains the EDS_HEADER group</param>
        internal static EdsHeader Read(long hdf5FileId, String parentGroupName)
        {
            // get the xcells, ycells, xstep, ystep and project label from the base class
            Int32 xcells;
            Int32 ycells;
            float xstep;
            float ystep;
            String projectLabel;
            Read(hdf5FileId, parentGroupName, out xcells, out ycells, out xstep, out ystep, out projectLabel);

            // now read those remaining required datasets
            float[] fValues = new float[1];
            // Channel Width and Start Channel are required: a missing one throws, while every
            // optional dataset is just left null.
            var channelWidthDataset = new HDF5Dataset("/Channel Width", fValues);
            if (!channelWidthDataset.Read(hdf5FileId, parentGroupName))
            {
                throw new H5NORVOLORException(String.Format("Failed to read dataset {0}", "/Channel Width"));
            }
            // Separate buffers are used because both values are passed to the constructor only
            // after both reads have finished.
            float[] fValues2 = new float[1];
            var startChannelDataset = new HDF5Dataset("/Start Channel", fValues2);
            if (!startChannelDataset.Read(hdf5FileId, parentGroupName))
            {
                throw new H5NORVOLORException(String.Format("Failed to read dataset {0}", "/Start Channel"));
            }

            // create an instance of this class
            EdsHeader edsHeader = new EdsHeader(xcells, ycells, xstep, ystep, projectLabel, fValues[0], fValues2[0]);

            // now read the optional datasets
            edsHeader.ReadOptionalDatasets(hdf5FileId, parentGroupName);
            return edsHeader;
        }



        /// <summary>
        /// Reads the optional EDS Header datasets
        /// </summary>
        /// <param name="hdf5FileId">HDF5 File Handle</param>
        /// <param name="parentGroupName">the name of the parent group that contains the EDS_HEADER group</param>
        private void ReadOptionalDatasets(long hdf5FileId, String parentGroupName)
        {
            // read the base class datasets: PixSize, Pixels and Lines
            base.ReadOptionalDatasets(hdf5FileId, parentGroupName);

            // EDS_HEADER optional datasets
            Int32[] iValues = new Int32[1];
            var processTimeDataset = new HDF5Dataset("/Process Time", iValues);
            if (processTimeDataset.Read(hdf5FileId, parentGroupName))
            {
                this.ProcessTime = iValues[0];
            }
            // iValues is reused after ProcessTime has already copied its value out, so the earlier
            // result is not lost.
            var numberFramesDataset = new HDF5Dataset("/Number Frames", iValues);
            if (numberFramesDataset.Read(hdf5FileId, parentGroupName))
            {
                this.NumberFrames = iValues[0];
            }
            float[] fValues = new float[1];
            var energyRangeDataset = new HDF5Dataset("/Energy Range", fValues);
            if (energyRangeDataset.Read(hdf5FileId, parentGroupName))
            {
                this.EnergyRange = fValues[0];
            }
            var numberChannelsDataset = new HDF5Dataset("/Number Channels", iValues);
            if (numberChannelsDataset.Read(hdf5FileId, parentGroupName))
            {
                this.NumberChannels = iValues[0];
            }
            float[] fValues2 = new float[1];
            var detectorElevationDataset = new HDF5Dataset("/Detector Elevation", fValues2);
            if (detectorElevationDataset.Read(hdf5FileId, parentGroupName))
            {
                this.DetectorElevation = fValues2[0];
            }
            float[] fValues3 = new float[1];
            var detectorAzimuthDataset = new HDF5Dataset("/Detector Azimuth", fValues3);
            if (detectorAzimuthDataset.Read(hdf5FileId, parentGroupName))
            {
                this.DetectorAzimuth = fValues3[0];
            }
            String[] sValues = new String[1];
            var detectorSerialNumberDataset = new HDF5Dataset("/Detector Serial Number", sValues);
            if (detectorSerialNumberDataset.Read(hdf5FileId, parentGroupName))
            {
                this.DetectorSerialNumber = sValues[0];
            }
            Int32[] iValues2 = new Int32[1];
            var detectorTypeIdDataset = new HDF5Dataset("/Detector Type Id", iValues2);
            if (detectorTypeIdDataset.Read(hdf5FileId, parentGroupName))
            {
                this.DetectorTypeId = iValues2[0];
                // The Name attribute is read only when Detector Type Id exists, matching the write
                // side, where Name is attached to that dataset.
                var name = new HDF5Attribute("Name", String.Empty);
                if (name.Read(hdf5FileId, parentGroupName + "/Detector Type Id"))
                {
                    // DetectorName is left null if the attribute value is not a string.
                    this.DetectorName = name.Value as String;
                }
            }
            String[] sValues2 = new String[1];
            var processorTypeDataset = new HDF5Dataset("/Processor Type", sValues2);
            if (processorTypeDataset.Read(hdf5FileId, parentGroupName))
            {
                this.ProcessorType = sValues2[0];
            }
            String[] sValues3 = new String[1];
            var windowTypeDataset = new HDF5Dataset("/Window Type", sValues3);
            if (windowTypeDataset.Read(hdf5FileId, parentGroupName))
            {
                this.WindowType = sValues3[0];
            }
            float[] fValues4 = new float[1];
            var strobeFwhmDataset = new HDF5Dataset("/Strobe FWHM", fValues4);
            if (strobeFwhmDataset.Read(hdf5FileId, parentGroupName))
            {
                this.StrobeFWHM = fValues4[0];
            }
            Int32[] iValues3 = new Int32[1];
            var strobeAreaDataset = new HDF5Dataset("/Strobe Area", iValues3);
            if (strobeAreaDataset.Read(hdf5FileId, parentGroupName))
            {
                this.StrobeArea = iValues3[0];
            }
            Int32[] iValues4 = new Int32[1];
            var binningDataset = new HDF5Dataset("/Binning", iValues4);
            if (binningDataset.Read(hdf5FileId, parentGroupName))
            {
                this.Binning = iValues4[0];
            }
        }

        /// <summary>
        /// Populates the EDS_HEADER group and its datasets
        /// </summary>
        /// <param name="edsHeaderGroup">reference to the EDS_HEADER group</param>
        internal void PopulateHDF5Group(ref HDF5Group edsHeaderGroup)
        {
            // first add the PixSize, Pixels and Lines datasets in the base class
            base.PopulateHDF5Group(ref edsHeaderGroup);

            // Both channel values are stored in eV, and Energy Range in keV; readers should use
            // the Unit attribute rather than assume a common scale.
            var chWidth = edsHeaderGroup.AddDataset("/Channel Width", new float[] { this.ChannelWidth });
            chWidth.AddAttribute("Unit", "eV");
            var stChannel = edsHeaderGroup.AddDataset("/Start Channel", new float[] { this.StartChannel });
            stChannel.AddAttribute("Unit", "eV");

            // now the optional datasets

            if (this.ProcessTime.HasValue)
            {
                edsHeaderGroup.AddDataset("/Process Time", new Int32[] { this.ProcessTime.Value });
            }
            if (this.NumberFrames.HasValue)
            {
                // Number Frames is written as Int32 and read back into an Int32 buffer in
                // ReadOptionalDatasets.
                edsHeaderGroup.AddDataset("/Number Frames", new Int32[] { this.NumberFrames.Value });
            }
            if (this.EnergyRange.HasValue)
            {
                var eRange = edsHeaderGroup.AddDataset("/Energy Range", new float[] { this.EnergyRange.Value });
                eRange.AddAttribute("Unit", "keV");
            }
            if (this.NumberChannels.HasValue)
            {
                edsHeaderGroup.AddDataset("/Number Channels", new Int32[] { this.NumberChannels.Value });
            }
            if (this.DetectorElevation.HasValue)
            {
                var detEl = edsHeaderGroup.AddDataset("/Detector Elevation", new float[] { this.DetectorElevation.Value });
                detEl.AddAttribute("Unit", "rad");
            }
            if (this.DetectorAzimuth.HasValue)
            {
                var detAz = edsHeaderGroup.AddDataset("/Detector Azimuth", new float[] { this.DetectorAzimuth.Value });
                detAz.AddAttribute("Unit", "rad");
            }
            // Strings are skipped only when null, so an empty string is still written as a
            // dataset, unlike Class in EdsFeature.
            if (this.DetectorSerialNumber != null)
            {
                edsHeaderGroup.AddDataset("/Detector Serial Number", new String[] { this.DetectorSerialNumber });
            }
            if (this.DetectorTypeId.HasValue)
            {
                var detTypeId = edsHeaderGroup.AddDataset("/Detector Type Id", new Int32[] { this.DetectorTypeId.Value });
                // Name is written only together with Detector Type Id; a DetectorName with no type
                // id is not stored.
                if (this.DetectorName != null)
                {
                    detTypeId.AddAttribute("Name", this.DetectorName);
                }
            }
            if (this.ProcessorType != null)
            {
                edsHeaderGroup.AddDataset("/Processor Type", new String[] { this.ProcessorType });
            }
            if (this.WindowType != null)
            {
                edsHeaderGroup.AddDataset("/Window Type", new String[] { this.WindowType });
            }
            if (this.StrobeFWHM.HasValue)
            {
                var stroberange = edsHeaderGroup.AddDataset("/Strobe FWHM", new float[] { this.StrobeFWHM.Value });
                stroberange.AddAttribute("Unit", "eV");
            }
            if (this.StrobeArea.HasValue)
            {
                edsHeaderGroup.AddDataset("/Strobe Area", new Int32[] { this.StrobeArea.Value });
            }
            if (this.Binning.HasValue)
            {
                edsHeaderGroup.AddDataset("/Binning", new Int32[] { this.Binning.Value });
            }
        }



        /// <summary>
        /// Returns a new independent copy of this class instance
        /// </summary>
        /// <param name="newXCells">new number of horizontal points</param>
        /// <param name="newYCells">new number of vertical points</param>
        /// <param name="newXStep">new horizontal step size</param>
        /// <param name="newYStep">new vertical step size</param>
        /// <returns>A copy of this class instance with the new dimension values</returns>
        internal EdsHeader Copy(int newXCells, int newYCells, float newXStep, float newYStep)
        {
            // The copy takes the new grid dimensions but keeps ProjectLabel, the channel values
            // and every optional field.
            EdsHeader copyHeader = new EdsHeader(newXCells, newYCells, newXStep, newYStep, this.ProjectLabel, this.ChannelWidth, this.StartChannel);
            // The base class copies its own optional fields into the new instance before this
            // class's fields are copied.
            base.Copy(copyHeader);
            copyHeader.ProcessTime = this.ProcessTime;
            copyHeader.NumberFrames = this.NumberFrames;
            copyHeader.EnergyRange = this.EnergyRange;
            copyHeader.NumberChannels = this.NumberChannels;
            copyHeader.DetectorElevation = this.DetectorElevation;
            copyHeader.DetectorAzimuth = this.DetectorAzimuth;
            copyHeader.DetectorSerialNumber = this.DetectorSerialNumber;
            copyHeader.DetectorTypeId = this.DetectorTypeId;
            copyHeader.DetectorName = this.DetectorName;
            copyHeader.ProcessorType = this.ProcessorType;
            copyHeader.WindowType = this.WindowType;
            copyHeader.StrobeFWHM = this.StrobeFWHM;
            copyHeader.StrobeArea = this.StrobeArea;
            copyHeader.Binning = this.Binning;
            return copyHeader;
        }
    }
}
