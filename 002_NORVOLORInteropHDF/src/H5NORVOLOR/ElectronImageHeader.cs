using NORVOLOR.HDF5;
using NORVOLOR.Interop.HDF.HDF5;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
    /// <summary>
    /// Represents the header of a TSC-EDS ElectronImage.
    /// </summary>
    public class ElectronImageHeader : Header
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ElectronImageHeader"/> class.
        /// </summary>
        /// <param name="xcells">The x cells.</param>
        /// <param name="ycells">The y cells.</param>
        /// <param name="xstep">The step in x axis.</param>
        /// <param name="ystep">The step in y axis.</param>
        /// <param name="projectLabel">The project label.</param>
        public ElectronImageHeader(int xcells, int ycells, float xstep, float ystep, string projectLabel)
            : base(xcells, ycells, xstep, ystep, projectLabel) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElectronImageHeader"/> class.
        /// </summary>
        /// <param name="xcells">The x cells.</param>
        /// <param name="ycells">The y cells.</param>
        /// <param name="xstep">The step in x axis.</param>
        /// <param name="ystep">The step in y axis.</param>
        /// <param name="projectLabel">The project label.</param>
        /// <param name="numberFramesAveraged">Number frames averaged.</param>
        /// <param name="dwellTime">The dwell time.</param>
        public ElectronImageHeader(int xcells, int ycells, float xstep, float ystep,
                                   string projectLabel, int numberFramesAveraged, float dwellTime)
            : base(xcells, ycells, xstep, ystep, projectLabel)
        {
            NumberFramesAveraged = numberFramesAveraged;
            DwellTime = dwellTime;
        }

        /// <summary>
        /// Gets or sets number of frames in average.
        /// </summary>
        /// <value>
        /// Number of frames in average.
        /// </value>
        public int? NumberFramesAveraged { get; set; }

        /// <summary>
        /// Gets or sets dwell time per pixel.
        /// </summary>
        /// <value>
        /// The dwell time per pixel.
        /// </value>
        public float? DwellTime { get; set; }

        /// <summary>
        /// The required header fields are read by the base Header first; the frame count and dwell
        /// time are optional and stay null when missing.
        /// </summary>
        internal static ElectronImageHeader Read(long hdf5FileId, string parentGroupName)
        {
            Read(hdf5FileId, parentGroupName,
                 out int xcells, out int ycells, out float xstep, out float ystep,
                 out string projectLabel);
            ElectronImageHeader electronImageHeader = new ElectronImageHeader(xcells, ycells, xstep, ystep, projectLabel);
            electronImageHeader.ReadOptionalDatasets(hdf5FileId, parentGroupName);
            return electronImageHeader;
        }

        private void ReadOptionalDatasets(long hdf5FileId, string parentGroupName)
        {
            base.ReadOptionalDatasets(hdf5FileId, parentGroupName);
            int[] numberFramesAveraged = new int[1];
            HDF5Dataset dataset = new HDF5Dataset("/Number Frames Averaged", numberFramesAveraged);
            // A failed read leaves the property null rather than zero, so writing the header back
            // omits it as well.
            if ((dataset.Read(hdf5FileId, parentGroupName)))
            {
                NumberFramesAveraged = numberFramesAveraged[0];
            }
            float[] dwellTimePerPixel = new float[1];
            dataset = new HDF5Dataset("/Dwell Time", dwellTimePerPixel);
            if (dataset.Read(hdf5FileId, parentGroupName))
            {
                DwellTime = dwellTimePerPixel[0];
            }
        }

        internal void PopulateHDF5Group(ref HDF5Group edsHeaderGroup)
        {
            base.PopulateHDF5Group(ref edsHeaderGroup);
            // The optional datasets are written only when set, matching the reader, so a header
            // without them reads back with them still null.
            if (NumberFramesAveraged.HasValue)
            {
                edsHeaderGroup.AddDataset("/Number Frames Averaged", new int[] { NumberFramesAveraged.Value });
            }
            if (DwellTime.HasValue)
            {
                // The dwell time is labelled in microseconds.
                edsHeaderGroup.AddDataset("/Dwell Time", new float[] { DwellTime.Value }).AddAttribute("Unit", "us");
            }
        }
    }
}
