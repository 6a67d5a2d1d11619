using NORVOLOR.Interop.HDF.HDF5;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
    // As per the base header, additional non-required metadata datasets for local analyses and the case of stage coordinates missing are not handled (but could be)
    public class LayeredImageHeader : Header
    {
        /// <summary>
        /// Adds no fields of its own, so all header state lives in the base Header.
        /// </summary>
        public LayeredImageHeader(int xcells, int ycells, float xstep, float ystep, string projectLabel) : base(xcells, ycells, xstep, ystep, projectLabel)
        {
        }

        // This is not added to the API, only used internally to migrate HDF5 files to the latest version
        internal void PopulateHDF5Group(ref HDF5Group layeredImageHeaderGroup)
        {
            base.PopulateHDF5Group(ref layeredImageHeaderGroup);
        }

        /// <summary>
        /// The required datasets are read first because the constructor needs them; a failure there
        /// throws before any optional dataset is read.
        /// </summary>
        internal static LayeredImageHeader Read(long hdf5FileId, string parentGroupName)
        {
            // Required datasets
            Read(hdf5FileId, parentGroupName, out int xcells, out int ycells, out float xstep, out float ystep, out string projectLabel);
            LayeredImageHeader header = new LayeredImageHeader(xcells, ycells, xstep, ystep, projectLabel);

            header.ReadOptionalDatasets(hdf5FileId, parentGroupName);

            return header;
        }

        // Read optional datasets
        new void ReadOptionalDatasets(long hdf5FileId, string parentGroupName)
        {
            base.ReadOptionalDatasets(hdf5FileId, parentGroupName);
        }
    }
}
