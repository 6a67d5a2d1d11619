/*
 * Creates or opens the 2D Spectrum dataset of 32-bit integers under the acquisition's EDS Data
 * group, with one row per pixel and one column per channel, and reads or writes rows of it. Create
 * or Open must run first. Each sets the dataset id, the file dataspace id, the one-row memory
 * dataspace id and spectrumBlockSize, which the row methods share. The row methods select a
 * hyperslab in the file dataspace and pass a pinned managed array to the native read or write.
 * Dispose closes the ids and resets them to 0, after which the single-row methods throw.
 */
using NORVOLOR.HDF5;
using NORVOLOR.Interop.HDF.HDF5;
using System;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
    /// <summary>
    /// Handles the reading and writing of the spectrum dataset inside a TSC-EDS HDF5 file.
    /// </summary>
    /// <seealso cref="IDisposable" />
    public class EdsSpectrumDataset : IDisposable
    {
        /// <summary>
        /// Used as both the file type and the memory type, so the arrays passed to reads and writes
        /// must be int[].
        /// </summary>
        private static readonly long typeId = H5T.NATIVE_INT32;

        // Chunking
        private static readonly ulong maxChunkSize_bytes = 1048576;  // 1 MiB chunk (max 4 GiB)
        /// <summary>
        /// Divisor applied in Create when the whole dataset would exceed maxChunkSize_bytes. It
        /// makes each chunk a quarter of that cap.
        /// </summary>
        private static readonly ulong chunkingFactor = 4;            // 1st guess

        // registered identifier of the LZF compression filter
        private static readonly H5Z.filter_t lzfFilter = (H5Z.filter_t)32000;

        /// <summary>
        /// When set, its value is appended to the EDS group name, for example EDS1.
        /// </summary>
        private readonly byte? detectorNumber;
        private readonly long hdf5FileId = -1;
        private readonly string acquisitionIndex = "/1";
        /// <summary>
        /// The three ids below stay 0 until Create or Open sets them. The single-row methods test
        /// for 0 to detect a dataset that has not been opened.
        /// </summary>
        private long h5DatasetId;
        private long h5DataspaceId;
        private long h5MemoryDataspaceId;

        /// <summary>
        /// A block of one row by numChannels columns, set by Create or Open and used in every
        /// hyperslab selection.
        /// </summary>
        private ulong[] spectrumBlockSize;
        /// <summary>
        /// Always {1, 1}. The single-row methods also pass it as the count, so they select exactly
        /// one block.
        /// </summary>
        private readonly ulong[] stride;
        private readonly string edsGroup;
        private readonly string edsDataGroup;

        /// <summary>
        /// Builds the group paths. For example, acquisitionIndex 2 with detectorNumber 1 gives
        /// /2/EDS1 and /2/EDS1/Data, and with no detector gives /2/EDS and /2/EDS/Data.
        /// </summary>
        internal EdsSpectrumDataset(long hdf5FileId, int acquisitionIndex, byte? detectorNumber)
        {
            this.hdf5FileId = hdf5FileId;
            this.acquisitionIndex = "/" + acquisitionIndex.ToString();
            edsGroup = this.acquisitionIndex + "/EDS";
            this.detectorNumber = detectorNumber;
            if (this.detectorNumber.HasValue)
            {
                edsGroup += detectorNumber.Value;
            }
            edsDataGroup = edsGroup + "/Data";
            // stride is constant for every spectrum
            stride = new ulong[2] { 1, 1 };
        }

        /// <summary>
        /// Returns false, creating nothing, when all groups and the Spectrum dataset already exist.
        /// If any group in the path is missing, the whole path is built as an HDF5Group tree and
        /// created from the file root before the dataset. Any HDF5 failure after that throws, after
        /// closing whatever was opened.
        /// </summary>
        internal bool Create(ulong numChannels, ulong size)
        {
            string spectrumPath = edsDataGroup + "/Spectrum";
            if (!HDF5Group.Exists(hdf5FileId, acquisitionIndex) ||
                !HDF5Group.Exists(hdf5FileId, edsGroup) ||
                !HDF5Group.Exists(hdf5FileId, edsDataGroup))
            {
                HDF5Group parentGroup = new HDF5Group(acquisitionIndex);
                HDF5Group edsGroup;
                if (detectorNumber.HasValue)
                {
                    edsGroup = parentGroup.AddGroup("/EDS" + detectorNumber.Value);
                }
                else
                {
                    edsGroup = parentGroup.AddGroup("/EDS");
                }
                edsGroup.AddGroup("/Data");
                if (!parentGroup.Create(hdf5FileId, string.Empty)) // create parent group in file root directory
                {
                    throw new H5NORVOLORException("Failed to create " + edsDataGroup + " group.");
                }
            }
            else if (HDF5Group.Exists(hdf5FileId, spectrumPath))
            {
                return false;
            }

            // Creates the 2D Spectrum dataset
            //  -chunked based on HDF5 documentation (~1MB)
            //  -data will be stored in compressed form based on HDF5 documentation (LZF filter)
            //  -dataspace dimensions will have the same static dimensions (no resizing)
            int rank = 2;
            spectrumBlockSize = new ulong[2] { 1, numChannels };
            // The dataspace has size rows and numChannels columns. Its current and maximum
            // dimensions are the same, so its shape is fixed at creation.
            ulong[] chunkingDims = new ulong[2] { size, numChannels };

            // keep chunks to less than 1 MB:
            ulong elementSize = sizeof(int); // int32 = 4 bytes per element
            ulong spectraPerChunk = size;     // we’ll try to keep this per‐chunk row‐count as large as possible
            // Worked example: size 10000 and numChannels 2048 give 81,920,000 bytes, which is over
            // the 1 MiB cap. spectraPerChunk then becomes 1048576 / (2048 * 4 * 4) = 32, and each
            // chunk is 262,144 bytes. If the cap is exceeded when size is 4 or less, each chunk
            // holds one spectrum.
            ulong chunkBytes = (ulong)(size * numChannels * elementSize);
            if (chunkBytes > maxChunkSize_bytes)
            {
                // find # spectra per chunk:
                spectraPerChunk = size > chunkingFactor ? (ulong)(maxChunkSize_bytes / (numChannels * elementSize * chunkingFactor)) : (ulong)1;
                chunkBytes = spectraPerChunk * numChannels * elementSize;
            }
            ulong[] chunkDims = { spectraPerChunk, numChannels };

            long lcplId = H5P.create(H5P.LINK_CREATE);
            long dcplId = H5P.create(H5P.DATASET_CREATE);
            long daplId = H5P.create(H5P.DATASET_ACCESS);
            // All three property lists must exist before the try block, because both the catch
            // block and the normal path close them.
            if (lcplId < 0 || dcplId < 0 || daplId < 0)
            {
                throw new H5NORVOLORException("Failed to create /Spectrum Dataset.");
            }

            try
            {
                if (H5P.set_chunk(dcplId, rank, chunkDims) < 0)
                {
                    throw new H5NORVOLORException("Failed to set /Spectrum Dataset chunks size.");
                }
                // increase chunk cache if chunks are too big (default size is 1 MB):
                if (chunkBytes > 10 * 1000 * 1000)
                {
                    // Only chunks over 10,000,000 bytes get a larger dataset-access chunk cache,
                    // sized to one chunk. The -1 keeps the default preemption setting.
                    if (H5P.set_chunk_cache(daplId, H5D.CACHE_NSLOTS_DEFAULT, new System.IntPtr((long)chunkBytes), -1) < 0)
                    {
                        throw new H5NORVOLORException("Failed to create /Spectrum Dataset chunks size cache.");
                    }
                }
                // see HDF5 documentation for shuffle filter:
                if (H5P.set_shuffle(dcplId) < 0)
                {
                    throw new H5NORVOLORException("Failed to set /Spectrum Dataset shuffle filter.");
                }
                // LZF is a plugin filter, so its availability is checked before it is added.
                // Adding it after the shuffle filter means shuffle runs first when data is
                // written.
                if (H5Z.filter_avail(lzfFilter) <= 0)
                {
                    throw new H5NORVOLORException("Failed to find LZF compression filter for creating /Spectrum Dataset. Add HDF5_PLUGIN_PATH environment variable pointing to the libh5lzf.dll location.");
                }
                // see HDF5 documentation for LZF compression filter (must be used with chunking):
                if (H5P.set_filter(dcplId, lzfFilter, 1, System.IntPtr.Zero, null) < 0)
                {
                    throw new H5NORVOLORException("Failed to set LZF compression filter for creating /Spectrum Dataset.");
                }
                // create dataspace
                h5DataspaceId = H5S.create_simple(rank, chunkingDims, chunkingDims);
                if (h5DataspaceId <= 0)
                {
                    throw new H5NORVOLORException("Failed to create /Spectrum Dataset Dataspace.");
                }
                // create the dataset
                h5DatasetId = H5D.create(hdf5FileId, spectrumPath, typeId, h5DataspaceId, lcplId, dcplId, daplId);
                if (h5DatasetId <= 0)
                {
                    throw new H5NORVOLORException("Failed to create /Spectrum Dataset.");
                }
                // create memory dataspace:
                int rank1 = 1;
                ulong[] memdims = { numChannels };
                ulong[] max_memdims = { H5S.UNLIMITED };
                // A one-dimensional memory space of numChannels ints, describing the buffer of a
                // single spectrum for the row methods.
                h5MemoryDataspaceId = H5S.create_simple(rank1, memdims, max_memdims);
                if (h5MemoryDataspaceId <= 0)
                {
                    throw new H5NORVOLORException("Failed to create /Spectrum Memory Dataspace.");
                }
                HDF5Attribute attribute = new HDF5Attribute("Unit", "count");
                if (!attribute.CreateAll(h5DatasetId, true, true))
                {
                    throw new H5NORVOLORException("Failed to create Unit attribute on /Spectrum dataset.");
                }
            }
            catch (Exception e)
            {
                // On failure the property lists and any ids already opened are closed before the
                // exception is passed on, which leaves the instance unopened.
                CloseProperties(lcplId, dcplId, daplId);
                Close();
                throw e;
            }
            CloseProperties(lcplId, dcplId, daplId);
            return true;
        }

        /// <summary>
        /// Returns false with both outputs set to 0 when the dataset is missing. Otherwise it takes
        /// size from the first dimension and numChannels from the second, and throws unless the
        /// rank is 2.
        /// </summary>
        internal bool Open(out ulong numChannels, out ulong size)
        {
            string spectrumPath = edsDataGroup + "/Spectrum";
            if (!HDF5Group.Exists(hdf5FileId, spectrumPath))
            {
                size = 0;
                numChannels = 0;
                return false;
            }
            h5DatasetId = H5D.open(hdf5FileId, spectrumPath);
            if (h5DatasetId <= 0)
            {
                throw new H5NORVOLORException("Failed to open " + spectrumPath + " Dataset");
            }
            h5DataspaceId = H5D.get_space(h5DatasetId);
            if (h5DataspaceId <= 0)
            {
                throw new H5NORVOLORException("Failed to get " + spectrumPath + " Dataset Dataspace");
            }
            int ndims = H5S.get_simple_extent_ndims(h5DataspaceId);
            // The arrays have at least two entries, so the call below has room even if the file
            // reports a lower rank; a lower rank is then rejected.
            ulong[] dims = new ulong[Math.Max(ndims, 2)];
            ulong[] maximumDims = new ulong[Math.Max(ndims, 2)];
            int rank = H5S.get_simple_extent_dims(h5DataspaceId, dims, maximumDims);
            if (rank < 0)
            {
                throw new H5NORVOLORException("Failed to get dimensions of dataset " + spectrumPath);
            }
            if (rank != 2)
            {
                throw new H5NORVOLORException(string.Format("{0} Dataset rank should be 2 but found to be {1}", spectrumPath, rank));
            }
            size = dims[0];
            numChannels = dims[1];
            spectrumBlockSize = new ulong[2] { 1, numChannels };

            // create memory dataspace:
            int memRank = 1;
            ulong[] dimsm = { numChannels };
            ulong[] max_dimsm = { H5S.UNLIMITED };
            h5MemoryDataspaceId = H5S.create_simple(memRank, dimsm, max_dimsm);
            if (h5MemoryDataspaceId <= 0)
            {
                throw new H5NORVOLORException("Failed to create " + spectrumPath + " Memory Dataspace");
            }

            return true;
        }

        /// <summary>
        /// Writes a single row.
        /// </summary>
        /// <param name="values">The values to write.</param>
        /// <param name="pixel">The pixel index. Rows start from 0.</param>
        /// <exception cref="H5NORVOLORException"></exception>
        public void WriteSingleSpectrum(int[] values, ulong pixel)
        {
            // A zero id means Create or Open has not run, or Dispose has cleared it.
            if (h5DatasetId == 0 || h5MemoryDataspaceId == 0 || h5DataspaceId == 0)
            {
                throw new H5NORVOLORException("Spectrum dataset must be opened first!");
            }

            // select hyperslab, a contiguous chunk of the dataset, in this case one row, in SPECTRA_dataset
            ulong[] offset = new ulong[] { pixel, 0 };
            // With offset {pixel, 0}, count and stride {1, 1} and block {1, numChannels}, this
            // selects the whole of row pixel. For example, pixel 5 with 2048 channels covers
            // elements (5, 0) to (5, 2047).
            if (H5S.select_hyperslab(h5DataspaceId, H5S.seloper_t.SET, offset, stride, stride, spectrumBlockSize) < 0)
            {
                throw new H5NORVOLORException("Failed to select hyperslab in Spectrum dataset", null);
            }

            // Perform the WRITE
            System.Runtime.InteropServices.GCHandle pin_buffer = System.Runtime.InteropServices.GCHandle.Alloc(values, System.Runtime.InteropServices.GCHandleType.Pinned);
            // values must hold at least numChannels ints. It is pinned so the garbage collector
            // cannot move it while native code uses its address, and the pin is freed before the
            // error check.
            int write_error_check = H5D.write(h5DatasetId, typeId, h5MemoryDataspaceId, h5DataspaceId, H5P.DEFAULT, pin_buffer.AddrOfPinnedObject());
            pin_buffer.Free();
            if (write_error_check < 0)
            {
                throw new H5NORVOLORException("Failed to write data to Spectrum dataset", null);
            }
        }

        /// <summary>
        /// Reads a single row.
        /// </summary>
        /// <param name="values">The values to read.</param>
        /// <param name="pixel">The pixel index. Rows start from 0.</param>
        /// <exception cref="H5NORVOLORException"></exception>
        public void ReadSingleSpectrum(ref int[] values, ulong pixel)
        {
            // Uses the same checks and hyperslab selection as WriteSingleSpectrum, and fills
            // values in place.
            if (h5DatasetId == 0 || h5MemoryDataspaceId == 0 || h5DataspaceId == 0)
            {
                throw new H5NORVOLORException("Spectrum dataset must be opened first!");
            }

            // select hyperslab, a contiguous chunk of the dataset, in this case one row, in SPECTRA_dataset
            ulong[] offset = new ulong[] { pixel, 0 };
            if (H5S.select_hyperslab(h5DataspaceId, H5S.seloper_t.SET, offset, stride, stride, spectrumBlockSize) < 0)
            {
                throw new H5NORVOLORException("Failed to select hyperslab in Spectrum dataset", null);
            }

            // Perform the READ
            System.Runtime.InteropServices.GCHandle pin_buffer = System.Runtime.InteropServices.GCHandle.Alloc(values, System.Runtime.InteropServices.GCHandleType.Pinned);
            int read_error_check = H5D.read(h5DatasetId, typeId, h5MemoryDataspaceId, h5DataspaceId, H5P.DEFAULT, pin_buffer.AddrOfPinnedObject());
            pin_buffer.Free();
            if (read_error_check < 0)
            {
                throw new H5NORVOLORException("Failed to read data from Spectrum dataset", null);
            }
        }

        /// <summary>
        /// Reads multiple successive rows.
        /// </summary>
        /// <param name="startPixel">The first pixel index to read.</param>
        /// <param name="endPixel">The last pixel index to read.</param>
        /// <param name="buffer">The buffer receiving the spectra.</param>
        /// <exception cref="System.ArgumentException"></exception>
        /// <exception cref="H5NORVOLORException"></exception>
        public void ReadSpectra(ulong startPixel, ulong endPixel, ref int[] buffer)
        {
            // Unlike the single-row methods, this method does not test whether the dataset is
            // open.
            if (startPixel > endPixel)
            {
                throw new System.ArgumentException(string.Format("ReadSpectra: startPixel={0} is bigger than endIndex={1}", startPixel, endPixel));
            }
            ulong[] offset = new ulong[]
            {
                startPixel,
                0
            };

            // Both ends are inclusive, so startPixel 10 and endPixel 13 give 4 rows.
            ulong totalElements = endPixel - startPixel + 1;

            ulong[] memdims = new ulong[]
            {
                totalElements,
                1
            };

            // A count of {rows, 1} with a block of {1, numChannels} selects the whole of every row
            // from startPixel to endPixel.
            if (H5S.select_hyperslab(h5DataspaceId, H5S.seloper_t.SET, offset, stride, memdims, spectrumBlockSize) < 0)
            {
                throw new H5NORVOLORException(string.Format("Failed to select hyperslab in EDS Data Cube dataset for indices {0}-{1}", startPixel, endPixel));
            }

            memdims = new ulong[]
            {
                totalElements,
                spectrumBlockSize[1]
            };

            ulong[] max_dims = new ulong[]  // resizable dimensions
            {
                H5S.UNLIMITED,
                H5S.UNLIMITED
            };

            // create a new memory dataspace 
            long memspace_id = H5S.create_simple(2, memdims, max_dims);
            // buffer must hold (endPixel - startPixel + 1) * numChannels ints, laid out row after
            // row as the 2D memory space describes.
            System.Runtime.InteropServices.GCHandle pin_buffer = System.Runtime.InteropServices.GCHandle.Alloc(buffer, System.Runtime.InteropServices.GCHandleType.Pinned);
            int read_error_check = H5D.read(h5DatasetId, typeId, memspace_id, h5DataspaceId, H5P.DEFAULT, pin_buffer.AddrOfPinnedObject());
            pin_buffer.Free();
            // The temporary memory space is closed before the error check, so it is released even
            // when the read fails.
            H5S.close(memspace_id);
            if (read_error_check < 0)
            {
                throw new H5NORVOLORException(string.Format("Failed to read data from EDS Data Cube dataset for indices {0}-{1}", startPixel, endPixel));
            }
        }

        private static void CloseProperties(long lcplId, long dcplId, long daplId)
        {
            _ = H5P.close(lcplId);
            _ = H5P.close(dcplId);
            _ = H5P.close(daplId);
        }

        /// <summary>
        /// Closes each id that is positive and sets it to 0, so calling this again, or through
        /// Dispose, does nothing more.
        /// </summary>
        private void Close()
        {
            if (h5MemoryDataspaceId > 0)
            {
                _ = H5S.close(h5MemoryDataspaceId);
                h5MemoryDataspaceId = 0;
            }
            if (h5DataspaceId > 0)
            {
                _ = H5S.close(h5DataspaceId);
                h5DataspaceId = 0;
            }
            if (h5DatasetId > 0)
            {
                _ = H5D.close(h5DatasetId);
                h5DatasetId = 0;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or
        /// resetting unmanaged resources.
        /// </summary>
        public void Dispose() => Close();
    }
}
