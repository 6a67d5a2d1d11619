using NORVOLOR.Interop.HDF.HDF5;
using NORVOLOR.HDF5;
using System;
using System.Linq;
using System.Runtime.InteropServices;


namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
    /// <summary>
    /// Loads/saves Static Background into/from NORVOLOR HDF5
    /// </summary>
    class EbsdStaticBackgroundDataset : IDisposable
    {
        /// <summary>
        /// Each HDF5 handle stays 0 until opened; Close resets it to 0, and WriteData and ReadData
        /// refuse to run while any of them is 0.
        /// </summary>
        private long h5DatasetId = 0;
        private long h5DataspaceId = 0;
        private long h5MemoryDataspaceId = 0;
        private long typeId = 0;
        private readonly long hdf5FileId = -1;  // H5F File handle
        /// <summary>
        /// The default "/1" is always overwritten by the constructor; paths are built as
        /// "/&lt;index&gt;/EBSD/Header".
        /// </summary>
        private readonly string acquisitionIndex = "/1";
        private readonly string ebsdGroup;
        private readonly string ebsdHeaderGroup; 

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="hdf5FileId">HDF5 File Handle</param>
        /// <param name="acquisitionIndex">Acquisition index number may be needed by the reading and writing methods</param>
        internal EbsdStaticBackgroundDataset(long hdf5FileId, int acquisitionIndex)
        {
            this.hdf5FileId = hdf5FileId;
            // An acquisition index of 3 gives "/3", so the header group becomes "/3/EBSD/Header".
            this.acquisitionIndex = "/" + acquisitionIndex;
            this.ebsdGroup = this.acquisitionIndex + "/EBSD";
            this.ebsdHeaderGroup = ebsdGroup + "/Header";
        }

        /// <summary>
        /// A test to ensure that the given input parameters are valid before creating or opening a new EBSD static background dataset
        /// </summary>
        /// <param name="height">given height</param>
        /// <param name="width">given width</param>
        /// <param name="pixels">byte array to use for the background</param>
        /// <param name="isUnprocessed">allow for a larger size pixels array (2x) if working with unprocessed data</param>
        internal static void CheckInputsValidity(int height, int width, Byte[] pixels, bool isUnprocessed)
        {
            if (pixels == null)
            {
                throw new ArgumentNullException("pixels", "Provided Pixels array is null");
            }
            if (height < 1)
            {
                throw new ArgumentException(String.Format("Static background height must be > 0, but it is {0}", height), "height");
            }
            if (width < 1)
            {
                throw new ArgumentException(String.Format("Static background width must be > 0, but it is {0}", width), "width");
            }
            // Unprocessed pixels are 16-bit, so each pixel takes two bytes: a 100x50 background
            // needs at least 10000 bytes, while a processed one needs 5000. The multiplication is
            // done in int and can overflow for very large sizes.
            if (isUnprocessed && pixels.Length < (2 * height * width))
            {
                throw new ArgumentException(String.Format("Static background Pixels array length is {0} but must be at least 2x{1}x{2}", pixels.Length, width, height));
            }
            if (!isUnprocessed && pixels.Length < (height * width))
            {
                throw new ArgumentException(String.Format("Static background Pixels array length is {0} but must be at least {1}x{2}", pixels.Length, width, height));
            }
        }


        /// <summary>
        /// Creates a new static background dataset in HDF5
        /// </summary>
        /// <param name="height">static background height in pixels</param>
        /// <param name="width">static background width in pixels</param>
        /// <param name="isUnprocessed">True for Unprocessed data, in which case pixels will be 16-bit. False for Processed data, 8-bit pixels</param>
        /// <returns>true if successful creation, or false if that background name already exists</returns>
        /// <exception cref="H5NORVOLORException">exception</exception>
        internal bool Create(int height, int width, Boolean isUnprocessed)
        {
            // determine the name of the dataset based on processing designation
            String staticBackgroundName = isUnprocessed ? "/Unprocessed Static Background" : "/Processed Static Background";
            // The dataset path joins the header group and the name, for example
            // "/1/EBSD/Header/Processed Static Background".
            String staticBackgroundNamePath = ebsdHeaderGroup + staticBackgroundName;

            // test for existance
            if (!HDF5Group.Exists(hdf5FileId, acquisitionIndex) || !HDF5Group.Exists(hdf5FileId, ebsdGroup) || !HDF5Group.Exists(hdf5FileId, ebsdHeaderGroup))
            {
                HDF5Group ebsdAcqGroup = new HDF5Group(acquisitionIndex);
                HDF5Group ebsdGroup = ebsdAcqGroup.AddGroup("/EBSD");
                HDF5Group ebsdHeaderGroup = ebsdGroup.AddGroup("/Header");
                // Creating the top group with an empty parent path also creates the nested "/EBSD"
                // and "/Header" groups that were added to it.
                if (!ebsdAcqGroup.Create(hdf5FileId, ""))
                {
                    throw new H5NORVOLORException("Failed to create " + this.ebsdHeaderGroup + " group");
                }
            }
            else if (HDF5Group.Exists(hdf5FileId, staticBackgroundNamePath))
            {
                // An existing background is never overwritten; false tells the caller to use Open
                // instead.
                return false;
            }

            int rank = 2;
            ulong[] currentDims = { (ulong)height, (ulong)width };
            // Max dims equal the current dims, so the file dataset has a fixed size and cannot be
            // extended later.
            ulong[] maxDims = { (ulong)height, (ulong)width };
            // The memory type must match the pixel layout that CheckInputsValidity assumes: 2
            // bytes per pixel for unprocessed data and 1 byte for processed data.
            typeId = isUnprocessed ? H5T.NATIVE_INT16 : H5T.NATIVE_UINT8;
            
            try
            {
                this.h5DataspaceId = H5S.create_simple(rank, currentDims, maxDims);
                if (this.h5DataspaceId <= 0)
                {
                    throw new H5NORVOLORException("Failed to create " + staticBackgroundName + " Dataset Dataspace");
                }
                this.h5DatasetId = H5D.create(hdf5FileId, staticBackgroundNamePath, typeId, this.h5DataspaceId);
                if (this.h5DatasetId <= 0)
                {
                    throw new H5NORVOLORException("Failed to create " + staticBackgroundName + " Dataset");
                }
                // The memory dataspace has unlimited max dims but the same current dims as the
                // file, so a write or read transfers exactly height*width elements.
                ulong[] maxMemDims = { ulong.MaxValue, ulong.MaxValue };
                this.h5MemoryDataspaceId = H5S.create_simple(rank, currentDims, maxMemDims);
                if (h5MemoryDataspaceId <= 0)
                {
                    throw new H5NORVOLORException("Failed to create " + staticBackgroundName + " Memory Dataspace");
                }
            }
            catch (Exception ex)
            {
                // Close releases any handles already opened before rethrowing, so a failed Create
                // leaves no open HDF5 handles.
                Close();
                // Rethrowing with "throw ex" resets the stack trace to this method.
                throw ex;
            }

            return true;
        }

        /// <summary>
        /// Opens an existing static background dataset in HDF5
        /// </summary>
        /// <param name="height">static background height in pixels</param>
        /// <param name="width">static background width in pixels</param>
        /// <param name="isUnprocessed">True for Unprocessed data, in which case pixels will be 16-bit. False for Processed data, 8-bit pixels</param>
        /// <returns>true if background exists</returns>
        /// <exception cref="H5NORVOLORException">exception</exception>
        internal bool Open(int height, int width, Boolean isUnprocessed)
        {
            // determine the name of the dataset based on processing designation
            String staticBackgroundName = isUnprocessed ? "/Unprocessed Static Background" : "/Processed Static Background";
            String staticBackgroundNamePath = ebsdHeaderGroup + staticBackgroundName;

            // A missing dataset returns false instead of throwing, so callers can decide whether
            // to Create it.
            if (!HDF5Group.Exists(hdf5FileId, staticBackgroundNamePath))
            {
                // does not exist
                return false;
            }

            int rank = 2;
            // The type is chosen from the isUnprocessed flag, not from the file, so the caller
            // must pass the same flag that was used when the dataset was created.
            typeId = isUnprocessed ? H5T.NATIVE_INT16 : H5T.NATIVE_UINT8;

            try
            {

                // open the dataset
                this.h5DatasetId = H5D.open(hdf5FileId, staticBackgroundNamePath);
                if (this.h5DatasetId <= 0)
                {
                    throw new H5NORVOLORException("Failed to open " + staticBackgroundName + " Dataset");
                }
                // get the dataspace
                this.h5DataspaceId = H5D.get_space(this.h5DatasetId);
                if (this.h5DataspaceId <= 0)
                {
                    throw new H5NORVOLORException("Failed to get " + staticBackgroundName + " Dataset Dataspace");
                }
                // The memory dataspace comes from the caller's height and width, not from the
                // file's dataspace, so these must match the stored dimensions for reads and writes
                // to line up.
                ulong[] currentDims = { (ulong)height, (ulong)width };
                ulong[] maxMemDims = { ulong.MaxValue, ulong.MaxValue };
                this.h5MemoryDataspaceId = H5S.create_simple(rank, currentDims, maxMemDims);
                if (h5MemoryDataspaceId <= 0)
                {
                    throw new H5NORVOLORException("Failed to create " + staticBackgroundName + " Memory Dataspace");
                }
            }
            catch (Exception ex)
            {
                Close();
                throw ex;
            }
            return true;
        }


        /// <summary>
        /// Writes the background to HDF5
        /// </summary>
        /// <param name="values">a byte array, must match the width, height and unprocessed/processed designation</param>
        /// <exception cref="H5NORVOLORException">exception</exception>
        internal void WriteData(Byte[] values)
        {
            // Fails if neither Create nor Open has succeeded, or if Close has already run.
            if (this.h5DatasetId == 0 || this.typeId == 0 || this.h5MemoryDataspaceId == 0 || this.h5DataspaceId == 0)
            {
                throw new H5NORVOLORException("Static Background dataset must be opened first!");
            }
            // The array is pinned so the garbage collector cannot move it while the native write
            // reads from its address. The handle is freed before the status is checked, so it is
            // released even when the write fails.
            GCHandle hValues = GCHandle.Alloc(values, GCHandleType.Pinned);
            int status = H5D.write(this.h5DatasetId, this.typeId, this.h5MemoryDataspaceId, this.h5DataspaceId, H5P.DEFAULT, hValues.AddrOfPinnedObject());
            hValues.Free();
            if (status < 0)
            {
                throw new H5NORVOLORException("Failed to write data to Static Background dataset", null);
            }
        }

        /// <summary>
        /// Read the static background from HDF5
        /// </summary>
        /// <param name="values">the byte array to be used for the background</param>
        /// <exception cref="H5NORVOLORException">exception</exception>
        internal void ReadData(ref Byte[] values)
        {
            if (this.h5DatasetId == 0 || this.typeId == 0 || this.h5MemoryDataspaceId == 0 || this.h5DataspaceId == 0)
            {
                throw new H5NORVOLORException("Static Background dataset must be opened first!");
            }
            // The caller must allocate an array of at least height*width*element size bytes,
            // because the native read fills it in place through the pinned address.
            GCHandle hValues = GCHandle.Alloc(values, GCHandleType.Pinned);
            int status = H5D.read(this.h5DatasetId, this.typeId, this.h5MemoryDataspaceId, this.h5DataspaceId, H5P.DEFAULT, hValues.AddrOfPinnedObject());
            hValues.Free();
            if (status < 0)
            {
                throw new H5NORVOLORException("Failed to read data from Static Background dataset", null);
            }
        }


        /// <summary>
        /// Handles are released in reverse order of acquisition, and each is reset to 0 so that a
        /// repeated Close or Dispose does nothing.
        /// </summary>
        private void Close()
        {
            if (this.h5MemoryDataspaceId > 0)
            {
                H5S.close(this.h5MemoryDataspaceId);
                this.h5MemoryDataspaceId = 0;
            }
            if (this.h5DataspaceId > 0)
            {
                H5S.close(this.h5DataspaceId);
                this.h5DataspaceId = 0;
            }
            if (this.h5DatasetId > 0)
            {
                H5D.close(this.h5DatasetId);
                this.h5DatasetId = 0;
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }
    }
}
