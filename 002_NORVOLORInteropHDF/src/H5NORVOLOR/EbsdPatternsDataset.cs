using NORVOLOR.HDF5;
using NORVOLOR.Interop.HDF.HDF5;
using System;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
    /// <summary>
    /// Wraps one pattern dataset of an acquisition; Create or Open must succeed before any read or
    /// write, and Dispose releases the dataset and dataspace handles it holds.
    /// </summary>
    public class EbsdPatternsDataset : IDisposable
    {
        long h5DatasetId;
        long h5DataspaceId;
        long h5MemoryDataspaceId;
        ulong[] patternBlockDims;
        readonly ulong[] stride;
        long typeId;
        /// <summary>
        /// Holds -1 only until the constructor sets it; the internal constructor always overwrites
        /// it with the caller's file handle.
        /// </summary>
        readonly long hdf5FileId = -1;
        readonly string acquisitionIndex = "/1";
        readonly string ebsdGroup;
        readonly string ebsdDataGroup;

        /// <summary>
        /// Group paths are built once here: for acquisition 2 they are "/2", "/2/EBSD" and
        /// "/2/EBSD/Data".
        /// </summary>
        internal EbsdPatternsDataset(long hdf5FileId, int acquisitionIndex)
        {
            this.hdf5FileId = hdf5FileId;
            this.acquisitionIndex = "/" + acquisitionIndex;
            ebsdGroup = this.acquisitionIndex + "/EBSD";
            ebsdDataGroup = ebsdGroup + "/Data";
            // A stride of 1 in every dimension selects contiguous pattern blocks with no gaps.
            stride = new ulong[3] { 1, 1, 1 };
        }

        /// <summary>
        /// The returned name starts with "/" so it can be appended directly to the data group path.
        /// </summary>
        internal static string GetName(bool isUnprocessed, bool isLowResVFSDs)
        {
            if (isLowResVFSDs)
            {
                return isUnprocessed ? "/Unprocessed Virtual Forescatter Detector Images" : "/Processed Virtual Forescatter Detector Images";
            }
            else
            {
                return isUnprocessed ? "/Unprocessed Patterns" : "/Processed Patterns";
            }
        }

        /// <summary>
        /// Returns false without touching the file when the dataset already exists, so an existing
        /// run is never overwritten; throws when any HDF5 step fails.
        /// </summary>
        internal bool Create(ulong numPatterns, int height, int width, bool isUnprocessed, bool isLowResVFSDs)
        {
            // Check if patterns dataset already exists in the requested Run Data. Return false if it does.
            string patternsDatasetName = GetName(isUnprocessed, isLowResVFSDs);
            string patternsDataset = ebsdDataGroup + patternsDatasetName;
            // When any group on the path is missing, the whole acquisition/EBSD/Data chain is
            // built in one call.
            if (HDF5Group.Exists(hdf5FileId, acquisitionIndex) && HDF5Group.Exists(hdf5FileId, ebsdGroup) && HDF5Group.Exists(hdf5FileId, ebsdDataGroup))
            {
                if (HDF5Group.Exists(hdf5FileId, patternsDataset))
                {
                    return false;
                }
            }
            else
            {
                HDF5Group dataGroup = new HDF5Group(acquisitionIndex);
                dataGroup.AddGroup("/EBSD").AddGroup("/Data");
                if (!dataGroup.Create(hdf5FileId, string.Empty))
                {
                    throw new H5NORVOLORException("Failed to create " + ebsdDataGroup + " group.");
                }
            }

            int numDimensions = 3;

            // Dimensions set to 1xRxC, where R & C are number of rows & columns of patterns
            patternBlockDims = new ulong[3] { 1, (ulong)height, (ulong)width };

            // Dimensions set to NPat x R x C, where R & C are number of rows & columns of patterns and NPat is the number of 2D patterns to create memory space for
            ulong[] dims = new ulong[3] { numPatterns, (ulong)height, (ulong)width };

            // The stored type must match the buffer layout callers pass: unprocessed pixels are
            // 16-bit signed, processed pixels are 8-bit unsigned.
            typeId = isUnprocessed ? H5T.NATIVE_INT16 : H5T.NATIVE_UINT8;
            int pixelBytes = isUnprocessed ? 2 : 1;

            // Determine if a chunk cache needs to be setup for the Patterns Dataset
            // It does if the chunk size is greater than 10MB
            long chunkCacheSize = width * height * pixelBytes;

            // The link property list lets dataset and group names hold characters such as "|" or
            // "/" without them being treated as separators.
            long lcplId = H5P.create(H5P.LINK_CREATE); // Link creation property to handle groups with non-standard chars, e.g. ( | / ) in Laue symmetry
            long dcplId = H5P.create(H5P.DATASET_CREATE); // data-set creation property list
            long daplId = H5P.create(H5P.DATASET_ACCESS);  // data-set access property list

            // Property lists are opened before the try block, so a failure here throws with
            // nothing else to release.
            if (lcplId < 0 || dcplId < 0 || daplId < 0)
            {
                throw new H5NORVOLORException("Failed to create " + patternsDatasetName + " Dataset.");
            }

            try
            {
                // Each chunk is one whole pattern (1xRxC), so reading or writing one pattern
                // touches exactly one chunk.
                if (H5P.set_chunk(dcplId, numDimensions, patternBlockDims) < 0)
                {
                    throw new H5NORVOLORException("Failed to set " + patternsDatasetName + " Dataset chunks size.");
                }

                // Chunk size is height*width*pixelBytes; for example 2048x2048 unprocessed is
                // 8,388,608 bytes and keeps the default cache, while 4096x4096 unprocessed is
                // 33,554,432 bytes and gets a cache sized to one chunk.
                if (chunkCacheSize > 1e7)
                {
                    // There might be a memory bloat concern using chuck cache for each pattern image. Consider using single dataset chunk cache if mem load is a concern
                    if (H5P.set_chunk_cache(daplId, H5D.CACHE_NSLOTS_DEFAULT, (IntPtr)chunkCacheSize, -1) < 0)
                    {
                        throw new H5NORVOLORException("Failed to create " + patternsDatasetName + " Dataset chunks size cache.");
                    }
                }

                // The shuffle filter is registered before LZF so bytes are reordered before
                // compression, which helps 16-bit data compress.
                if (H5P.set_shuffle(dcplId) < 0)
                {
                    throw new H5NORVOLORException("Failed to set " + patternsDatasetName + " Dataset shuffle filter.");
                }

                // LZF is an external filter plugin; without it the dataset cannot be created, so
                // the check fails early with a hint about where the plugin must be found.
                if (H5Z.filter_avail(H5Z.filter_t.LZF) <= 0)
                {
                    throw new H5NORVOLORException("Failed to find LZF compression filter for creating "
                                              + patternsDatasetName + " Dataset. Add HDF5_PLUGIN_PATH environment variable pointing to the libh5lzf.dll location.");
                }

                if (H5P.set_filter(dcplId, H5Z.filter_t.LZF, 1, IntPtr.Zero) < 0)
                {
                    throw new H5NORVOLORException("Failed to set LZF compression filter for creating "
                                              + patternsDatasetName + " Dataset.");
                }

                // Create dataspace - (2D Pattern X numPatterns),
                // use the same dims for max
                h5DataspaceId = H5S.create_simple(numDimensions, dims, dims);
                if (h5DataspaceId <= 0)
                {
                    throw new H5NORVOLORException("Failed to create " + patternsDatasetName + " Dataset Dataspace.");
                }

                // Create and initialize the Patterns dataset
                // Need dims to create [NPat x R x C] dataset
                h5DatasetId = H5D.create(hdf5FileId, patternsDataset, typeId, h5DataspaceId, lcplId, dcplId, daplId);
                if (h5DatasetId <= 0)
                {
                    throw new H5NORVOLORException("Failed to create " + patternsDatasetName + " Dataset.");
                }

                ulong[] memDims = new ulong[2] { (ulong)height, (ulong)width };
                ulong[] maxDims = new ulong[2] { H5S.UNLIMITED, H5S.UNLIMITED };
                // The memory dataspace describes one RxC pattern buffer and is reused by every
                // single-pattern read and write.
                h5MemoryDataspaceId = H5S.create_simple(2, memDims, maxDims);
                if (h5MemoryDataspaceId <= 0)
                {
                    throw new H5NORVOLORException("Failed to create " + patternsDatasetName + " Memory Dataspace.");
                }
            }
            catch (Exception ex)
            {
                // On any failure, property lists and any handles opened so far are released before
                // rethrowing, so a failed Create leaves the object as if never opened.
                CloseProperties(lcplId, dcplId, daplId);
                Close();
                throw ex;
            }

            // Property lists are only needed while creating the dataset and are released on
            // success too.
            CloseProperties(lcplId, dcplId, daplId);

            return true;
        }

        /// <summary>
        /// Returns false when the dataset is missing; height and width come from the caller and are
        /// not checked against the stored dimensions.
        /// </summary>
        internal bool Open(int height, int width, bool isUnprocessed, bool isLowResVFSDs, out ulong numPatterns)
        {
            numPatterns = 0;

            string patternsDatasetName = GetName(isUnprocessed, isLowResVFSDs);
            string datasetPath = ebsdDataGroup + patternsDatasetName;
            if (!HDF5Group.Exists(hdf5FileId, datasetPath))
            {
                return false;
            }

            // Dimensions set to 1xRxC, where R & C are number of rows & columns of patterns
            patternBlockDims = new ulong[3] { 1, (ulong)height, (ulong)width };

            // The type must match the one Create used for the same flags, or read values are
            // converted by HDF5 into the wrong layout.
            typeId = isUnprocessed ? H5T.NATIVE_INT16 : H5T.NATIVE_UINT8;

            h5DatasetId = H5D.open(hdf5FileId, datasetPath);
            if (h5DatasetId <= 0)
            {
                throw new H5NORVOLORException("Failed to open " + patternsDatasetName + " Dataset");
            }

            h5DataspaceId = H5D.get_space(h5DatasetId);
            if (h5DataspaceId <= 0)
            {
                throw new H5NORVOLORException("Failed to get " + patternsDatasetName + " Dataset Dataspace");
            }

            // This is a 3 dimension dataset where 1st (slowest moving index) is pattern index, 2nd is row index and 3rd is column index
            int numDimensions = Math.Max(H5S.get_simple_extent_ndims(h5DataspaceId), 3);
            ulong[] currentDims = new ulong[numDimensions];
            ulong[] maxDims = new ulong[numDimensions];
            int numD = H5S.get_simple_extent_dims(h5DataspaceId, currentDims, maxDims);
            if (numD < 0)
            {
                throw new H5NORVOLORException("Failed to get dimensions of dataset " + patternsDatasetName);
            }

            // Only a 3D layout of pattern index, row and column can be addressed by the hyperslab
            // selections below.
            if (numD != 3)
            {
                throw new H5NORVOLORException(string.Format("{0} Dataset rank should be 3 but found to be {1}", patternsDatasetName, numD));
            }

            // The pattern count is the current extent of the slowest dimension, so valid indices
            // run from 0 to numPatterns-1.
            numPatterns = currentDims[0];

            // Create a memory space dataspace for the Dataset
            ulong[] memDims = new ulong[2] { (ulong)height, (ulong)width };
            maxDims = new ulong[2] { H5S.UNLIMITED, H5S.UNLIMITED };
            h5MemoryDataspaceId = H5S.create_simple(2, memDims, maxDims);
            if (h5MemoryDataspaceId <= 0)
            {
                throw new H5NORVOLORException("Failed to create " + patternsDatasetName + " Memory Dataspace");
            }

            return true;
        }

        /// <summary>
        /// values must hold at least height*width pixels of the dataset type: height*width bytes
        /// for processed data, twice that for unprocessed data.
        /// </summary>
        public void WritePattern(ulong index, byte[] values)
        {
            // Handles are 0 both before Create or Open and after Dispose, so this check also
            // catches use after disposal.
            if (h5DatasetId == 0 || typeId == 0 || h5MemoryDataspaceId == 0 || h5DataspaceId == 0)
            {
                throw new H5NORVOLORException("Patterns dataset must be opened first!");
            }

            // This is the the number of 2D patterns set in dataset chunk 
            ulong[] offsets = new ulong[] { index, 0, 0 };

            // Select a (1xRxC) hyperslab in the dataspace corresponding to the Dataset
            if (H5S.select_hyperslab(h5DataspaceId, H5S.seloper_t.SET, offsets, stride, stride, patternBlockDims) < 0)
            {
                throw new H5NORVOLORException(string.Format("Failed to select hyperslab in Patterns dataset for pattern #{0}", index));
            }

            // Write data
            var dataHandle = System.Runtime.InteropServices.GCHandle.Alloc(values, System.Runtime.InteropServices.GCHandleType.Pinned);
            int ret = H5D.write(h5DatasetId, typeId, h5MemoryDataspaceId, h5DataspaceId, 0, dataHandle.AddrOfPinnedObject());
            // The handle is freed before the result check so a failed write does not leave the
            // array pinned.
            dataHandle.Free();
            if (ret < 0)
            {
                throw new H5NORVOLORException(string.Format("Failed to write data to Patterns dataset for pattern #{0}", index));
            }
        }

        /// <summary>
        /// values must already be allocated with room for one pattern of the dataset type; it is
        /// filled in place and never replaced.
        /// </summary>
        public void ReadPattern(ulong index, ref byte[] values)
        {
            if (h5DatasetId == 0 || typeId == 0 || h5MemoryDataspaceId == 0 || h5DataspaceId == 0)
            {
                throw new H5NORVOLORException("Patterns dataset must be opened first!");
            }

            // This is the the number of 2D patterns set in dataset chunk 
            ulong[] offsets = new ulong[] { index, 0, 0 };

            // Select a (1xRxC) hyperslab in the dataspace corresponding to the Dataset
            if (H5S.select_hyperslab(h5DataspaceId, H5S.seloper_t.SET, offsets, stride, stride, patternBlockDims) < 0)
            {
                throw new H5NORVOLORException(string.Format("Failed to select hyperslab in Patterns dataset for pattern #{0}", index));
            }

            // Read data
            var dataHandle = System.Runtime.InteropServices.GCHandle.Alloc(values, System.Runtime.InteropServices.GCHandleType.Pinned);
            int ret = H5D.read(h5DatasetId, typeId, h5MemoryDataspaceId, h5DataspaceId, 0, dataHandle.AddrOfPinnedObject());
            dataHandle.Free();
            if (ret < 0)
            {
                throw new H5NORVOLORException(string.Format("Failed to read data from Patterns dataset for pattern #{0}", index));
            }
        }

        // Reads patterns from startIndex to endIndex
        public void ReadPatterns(ulong startIndex, ulong endIndex, ref byte[] buffer)
        {
            if (startIndex > endIndex)
            {
                throw new ArgumentException(string.Format("ReadPatterns: startIndex={0} is bigger than endIndex={1}", startIndex, endIndex));
            }

            // The shared memory dataspace is not used here; a temporary one sized for the whole
            // range is created instead.
            if (h5DatasetId == 0 || typeId == 0 || h5DataspaceId == 0)
            {
                throw new H5NORVOLORException("Patterns dataset must be opened first!");
            }


            // This is start offset for reading 2D patterns in bulk
            ulong[] offsets = new ulong[3] { startIndex, 0, 0 };

            // No overflow: startIndex <= endIndex is checked above, so the count is at least 1.
            ulong numPatterns = endIndex - startIndex + 1;

            // This is to form an (nx1x1) set of blocks for reading
            ulong[] bulkPatternBlockDims = new ulong[3] { numPatterns, 1, 1 };

            // Select n (1xRxC) blocks in the dataspace corresponding to the Dataset
            if (H5S.select_hyperslab(h5DataspaceId, H5S.seloper_t.SET, offsets, stride, bulkPatternBlockDims, patternBlockDims) < 0)
            {
                throw new H5NORVOLORException(string.Format("Failed to select hyperslab in Patterns dataset for indices {0}-{1}", startIndex, endIndex));
            }

            // Create memory dataspace for the given number of 2D patterns (numPatterns x Height x width)
            ulong[] memDims = new ulong[3] { numPatterns, patternBlockDims[1], patternBlockDims[2] };
            ulong[] maxDims = new ulong[3] { H5S.UNLIMITED, H5S.UNLIMITED, H5S.UNLIMITED };
            long memPatternsDataspaceId = H5S.create_simple(3, memDims, maxDims);
            if (memPatternsDataspaceId <= 0)
            {
                throw new H5NORVOLORException(string.Format("Failed to create a memory space for reading Patterns dataset for indices {0}-{1}", startIndex, endIndex));
            }

            // Read data
            // Buffer must be big enough to hold the expected data volume. It is a responsibility of the caller method 
            var dataHandle = System.Runtime.InteropServices.GCHandle.Alloc(buffer, System.Runtime.InteropServices.GCHandleType.Pinned);
            int ret = H5D.read(h5DatasetId, typeId, memPatternsDataspaceId, h5DataspaceId, 0, dataHandle.AddrOfPinnedObject());
            dataHandle.Free();
            // The temporary memory dataspace is closed before any exception is thrown, so it is
            // released on both success and failure.
            H5S.close(memPatternsDataspaceId);
            if (ret < 0)
            {
                throw new H5NORVOLORException(string.Format("Failed to read data from Patterns dataset for indices {0}-{1}", startIndex, endIndex));
            }
        }

        static void CloseProperties(long lcplId, long dcplId, long daplId)
        {
            H5P.close(lcplId);
            H5P.close(dcplId);
            H5P.close(daplId);
        }

        /// <summary>
        /// Each handle is reset to 0 after closing, so calling Close twice, as Create's failure
        /// path and Dispose may, closes nothing twice.
        /// </summary>
        void Close()
        {
            if (h5MemoryDataspaceId > 0)
            {
                H5S.close(h5MemoryDataspaceId);
                h5MemoryDataspaceId = 0;
            }

            if (h5DataspaceId > 0)
            {
                H5S.close(h5DataspaceId);
                h5DataspaceId = 0;
            }

            if (h5DatasetId > 0)
            {
                H5D.close(h5DatasetId);
                h5DatasetId = 0;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
