/*
 * Wraps one named one- or two-dimensional array and its attributes so it can be written to, or
 * read back from, an HDF5 file through native calls. A constructor records the array, its rank,
 * its extents and a native element type. CreateAll either writes a new dataset at parentGroupName
 * + Name, or, when overwrite is requested and the dataset exists, rewrites it through the static
 * SetData; in both cases it then passes the dataset id to each attribute. ReadAll fills the same
 * array the object holds, so the caller's array changes in place. Strings take separate paths:
 * writing builds arrays of pointers to pinned, zero-terminated byte arrays, and reading tells
 * variable-length string types from fixed-size ones.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using NORVOLOR.HDF5;

namespace NORVOLOR.Interop.HDF.HDF5
{
    /// <summary>
    /// Holds one array with the rank and native type needed to move it through the native HDF5
    /// calls, plus the attributes written alongside it. Instances are built only through the typed
    /// constructors, which all funnel into Intialize.
    /// </summary>
    public class HDF5Dataset
    {
        /// <summary>
        /// Native HDF5 type id picked by the constructor. H5T.C_S1 only marks string data and sends
        /// writes and reads down the string paths; -1 makes CreateAll return false.
        /// </summary>
        private long h5Type;
        /// <summary>
        /// Either 1 or 2, set by the constructor overload. It fixes the length of Dims and which
        /// string layout is cast from values.
        /// </summary>
        private int rank;
        /// <summary>
        /// The caller's array, stored by reference, so reads write straight into the array the
        /// caller passed in.
        /// </summary>
        private Array values;

        /// <summary>
        /// Each constructor pairs an array shape with a rank and a native type; for example,
        /// float[,] gives rank 2 with NATIVE_FLOAT, and long[] gives rank 1 with NATIVE_INT64.
        /// </summary>
        public HDF5Dataset(string name, float[] values)
        {
            Intialize(name, values, 1, H5T.NATIVE_FLOAT);
        }

        public HDF5Dataset(string name, float[,] values)
        {
            Intialize(name, values, 2, H5T.NATIVE_FLOAT);
        }

        public HDF5Dataset(string name, long[] values)
        {
            Intialize(name, values, 1, H5T.NATIVE_INT64);
        }

        public HDF5Dataset(string name, long[,] values)
        {
            Intialize(name, values, 2, H5T.NATIVE_INT64);
        }

        public HDF5Dataset(string name, short[] values)
        {
            Intialize(name, values, 1, H5T.NATIVE_SHORT);
        }

        public HDF5Dataset(string name, short[,] values)
        {
            Intialize(name, values, 2, H5T.NATIVE_SHORT);
        }

        public HDF5Dataset(string name, ushort[] values)
        {
            Intialize(name, values, 1, H5T.NATIVE_USHORT);
        }

        public HDF5Dataset(string name, ushort[,] values)
        {
            Intialize(name, values, 2, H5T.NATIVE_USHORT);
        }

        public HDF5Dataset(string name, int[] values)
        {
            Intialize(name, values, 1, H5T.NATIVE_INT32);
        }

        public HDF5Dataset(string name, int[,] values)
        {
            Intialize(name, values, 2, H5T.NATIVE_INT32);
        }

        /// <summary>
        /// For strings, C_S1 is only a marker. The file type actually written is a variable-length
        /// string type built in the string CreateH5Dataset overload.
        /// </summary>
        public HDF5Dataset(string name, string[] values)
        {
            Intialize(name, values, 1, H5T.C_S1);
        }

        public HDF5Dataset(string name, string[,] values)
        {
            Intialize(name, values, 2, H5T.C_S1);
        }

        public HDF5Dataset(string name, byte[] values)
        {
            Intialize(name, values, 1, H5T.NATIVE_UINT8);
        }

        public HDF5Dataset(string name, byte[,] values)
        {
            Intialize(name, values, 2, H5T.NATIVE_UINT8);
        }

        public HDF5Dataset(string name, bool[] values)
        {
            Intialize(name, values, 1, H5T.NATIVE_HBOOL);
        }

        public HDF5Dataset(string name, bool[,] values)
        {
            Intialize(name, values, 2, H5T.NATIVE_HBOOL);
        }

        /// <summary>
        /// Validates the inputs, then derives Dims from the array. It throws HDF5Exception on a
        /// null or whitespace name, a null array, or an empty one-dimensional array. For example,
        /// float[3,4] yields Dims {3,4} and long[5] yields {5}.
        /// </summary>
        private void Intialize(string name, Array values, int rank, long h5Type)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new HDF5Exception("The name provided for HDF5 dataset is null or empty.");
            }
            if (values == null)
            {
                throw new HDF5Exception("The values array provided for HDF5 dataset " + name + " is null.");
            }
            if (rank == 1)
            {
                // LongLength keeps sizes above the int range intact before the unsigned cast.
                ulong length = (ulong)values.LongLength;
                if (length == 0L)
                {
                    throw new HDF5Exception("The values array provided for HDF5 dataset " + name + " is empty.");
                }
                Dims = new ulong[1] { length };
            }
            else
            {
                // Two-dimensional arrays take the extent of each dimension. A zero extent is
                // accepted here and appears as a zero entry in Dims.
                Dims = new ulong[2]
                {
                    (ulong)values.GetLongLength(0),
                    (ulong)values.GetLongLength(1)
                };
            }
            Name = name;
            this.values = values;
            this.rank = rank;
            this.h5Type = h5Type;
            // Every construction starts with an empty attribute list; the AddAttribute overloads
            // append to it.
            Attributes = new List<HDF5Attribute>();
        }

        public ulong[] Dims { get; private set; }

        public Array Values => values;

        public string Name { get; private set; }

        public IList<HDF5Attribute> Attributes { get; private set; }

        /// <summary>
        /// Each overload appends one attribute without checking names, so repeated names produce
        /// several entries, which CreateAll and ReadAll process in list order.
        /// </summary>
        public void AddAttribute(string name, int value)
        {
            Attributes.Add(new HDF5Attribute(name, value));
        }

        public void AddAttribute(string name, int[] value)
        {
            Attributes.Add(new HDF5Attribute(name, value));
        }

        public void AddAttribute(string name, string value)
        {
            Attributes.Add(new HDF5Attribute(name, value));
        }

        public void AddAttribute(string name, string[] value)
        {
            Attributes.Add(new HDF5Attribute(name, value));
        }

        public void AddAttribute(string name, float value)
        {
            Attributes.Add(new HDF5Attribute(name, value));
        }

        public void AddAttribute(string name, float[] value)
        {
            Attributes.Add(new HDF5Attribute(name, value));
        }

        public void AddAttribute(string name, byte value)
        {
            Attributes.Add(new HDF5Attribute(name, value));
        }

        public void AddAttribute(string name, byte[] value)
        {
            Attributes.Add(new HDF5Attribute(name, value));
        }

        public void AddAttribute(string name, double value)
        {
            Attributes.Add(new HDF5Attribute(name, value));
        }

        public void AddAttribute(string name, double[] value)
        {
            Attributes.Add(new HDF5Attribute(name, value));
        }

        /// <summary>
        /// Writes a new dataset with UTF-8 strings and leaves an existing dataset and its
        /// attributes untouched.
        /// </summary>
        internal bool Create(long h5LocId, string parentGroupName)
        {
            return CreateAll(h5LocId, parentGroupName, overwriteData: false, isUTF8: true);
        }

        /// <summary>
        /// Returns true when the data and every attribute succeed, or when the dataset already
        /// exists and overwriteData is false. It returns false on a failed write or on missing
        /// type, values or Dims. Native exceptions in the create path are wrapped in HDF5Exception.
        /// </summary>
        internal bool CreateAll(long h5LocId, string parentGroupName, bool overwriteData, bool isUTF8)
        {
            // The names are joined with no separator, so parentGroupName must already end with
            // one; for example, "/grp/" plus "temp" gives "/grp/temp".
            string fullName = parentGroupName + Name;
            bool exists = HDF5Group.Exists(h5LocId, fullName);
            // An existing dataset with overwrite off counts as success, and nothing is written.
            if (exists && !overwriteData)
            {
                return true;
            }
            if (h5Type == -1 || values == null || Dims == null)
            {
                return false;
            }
            bool result = false;
            long h5DatasetId = 0L;
            // Overwrite path: SetData reopens the dataset by name and rewrites it only when the
            // stored type and shape fit the array. The dataset is then opened again just to update
            // the attributes.
            if (exists && overwriteData)
            {
                result = SetData(h5LocId, fullName, values, h5Type) >= 0;
                // With no attributes, the write result alone is the outcome, and no dataset id is
                // opened.
                if (Attributes.Count == 0)
                {
                    return result;
                }
                h5DatasetId = H5D.open(h5LocId, Encoding.UTF8.GetBytes(fullName));
                {
                    foreach (HDF5Attribute attribute in Attributes)
                    {
                        // Each attribute result is ANDed in, so a single failure turns the whole
                        // result false while the remaining attributes are still written.
                        result &= attribute.CreateAll(h5DatasetId, overwriteData, isUTF8);
                    }
                    CloseH5Dataset(h5DatasetId);
                    return result;
                }
            }
            long h5DataspaceId = 0L;
            long h5TypeId = 0L;
            try
            {
                // H5T.C_S1 selects the overload that builds a string type and returns its id so it
                // can be closed. Numeric data uses h5Type directly, so h5TypeId stays 0.
                result = ((h5Type == H5T.C_S1) ? CreateH5Dataset(h5LocId, parentGroupName, isUTF8, out h5DataspaceId, out h5TypeId, out h5DatasetId) : CreateH5Dataset(h5LocId, parentGroupName, out h5DataspaceId, out h5DatasetId));
                foreach (HDF5Attribute attribute2 in Attributes)
                {
                    result &= attribute2.CreateAll(h5DatasetId, overwriteData, isUTF8);
                }
            }
            catch (Exception innerException)
            {
                throw new HDF5Exception("Unable to create HDF5 dataset " + Name + " or one of its attributes", innerException);
            }
            finally
            {
                // Runs even after a throw. Ids still at 0 are skipped by the helper, so a failure
                // before creation closes nothing.
                CloseH5Dataset(h5DataspaceId, h5TypeId, h5DatasetId);
            }
            return result;
        }

        /// <summary>
        /// Reads the points listed in coord into values. dsetExists reports whether the dataset was
        /// found, apart from the read result.
        /// </summary>
        internal bool ReadSelectedElements(long h5LocId, string parentGroupName, ulong[] coord, out bool dsetExists)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(parentGroupName + Name);
            if (!HDF5Group.Exists(h5LocId, bytes))
            {
                dsetExists = false;
                return false;
            }
            long h5DatasetId = H5D.open(h5LocId, bytes);
            long h5DataspaceId = H5D.get_space(h5DatasetId);
            // The number of points equals the element count of values; for example, Dims {3,4}
            // gives 12 points. coord therefore needs 12 coordinate tuples, one entry per dimension
            // of the file dataspace.
            ulong numberOfPoints = ((rank == 1) ? Dims[0] : (Dims[0] * Dims[1]));
            H5S.select_elements(h5DataspaceId, H5S.seloper_t.SET, new IntPtr((long)numberOfPoints), coord);
            // The memory space has the shape of values, so the selected points land in values in
            // row-major order.
            long memSpaceId = H5S.create_simple(rank, Dims, Dims);
            // Pinning stops the garbage collector from moving the array while native code writes
            // into its address; the handle is freed right after the read.
            GCHandle gCHandle = GCHandle.Alloc(values, GCHandleType.Pinned);
            int result = H5D.read(h5DatasetId, h5Type, memSpaceId, h5DataspaceId, 0L, gCHandle.AddrOfPinnedObject());
            gCHandle.Free();
            CloseH5Dataset(h5DataspaceId, 0L, h5DatasetId);
            dsetExists = true;
            return result >= 0;
        }

        /// <summary>
        /// Returns false when the dataset is missing, and then leaves allAttributesExist true.
        /// Otherwise, each attribute's read result is ANDed into allAttributesExist, independent of
        /// the data result.
        /// </summary>
        internal bool ReadAll(long h5LocId, string parentGroupName, out bool allAttributesExist)
        {
            allAttributesExist = true;
            if (!HDF5Group.Exists(h5LocId, parentGroupName + Name))
            {
                return false;
            }
            bool result = false;
            long h5DatasetId = 0L;
            try
            {
                // ReadH5Dataset signals failure with a negative value, including a size mismatch
                // between the file and values.
                result = ReadH5Dataset(h5LocId, parentGroupName, out h5DatasetId) >= 0;
                foreach (HDF5Attribute attribute in Attributes)
                {
                    allAttributesExist &= attribute.ReadAll(h5DatasetId);
                }
            }
            catch (Exception innerException)
            {
                throw new HDF5Exception("Failed to read HDF5 dataset " + Name + " or one of its attributes", innerException);
            }
            finally
            {
                // The dataset id is released even when reading or an attribute throws; failures
                // are rethrown wrapped.
                CloseH5Dataset(h5DatasetId);
            }
            return result;
        }

        /// <summary>
        /// Same as ReadAll, with the attribute flag discarded.
        /// </summary>
        public bool Read(long h5LocId, string parentGroupName)
        {
            return ReadAll(h5LocId, parentGroupName, out var _);
        }

        /// <summary>
        /// Returns the rank, or -1 when the dataset is missing. A 10-by-3 dataset returns 2 with 10
        /// lines and 3 columns; a one-dimensional dataset of 7 returns 1 with 7 lines and 1 column;
        /// a scalar returns 0 and leaves both at zero. Only the first two extents are reported.
        /// </summary>
        public static int GetDataDimensions(long h5LocId, string fullDatasetName, out ulong numberOfLines, out ulong numberOfColumns)
        {
            int numberOfDims = -1;
            numberOfLines = 0uL;
            numberOfColumns = 0uL;
            long h5DatasetId = 0L;
            long h5DataspaceId = 0L;
            byte[] bytes = Encoding.UTF8.GetBytes(fullDatasetName);
            if (!HDF5Group.Exists(h5LocId, bytes))
            {
                return numberOfDims;
            }
            try
            {
                h5DatasetId = H5D.open(h5LocId, bytes, 0L);
                h5DataspaceId = H5D.get_space(h5DatasetId);
                numberOfDims = H5S.get_simple_extent_ndims(h5DataspaceId);
                if (numberOfDims > 0)
                {
                    ulong[] dims = new ulong[numberOfDims];
                    ulong[] maxDims = new ulong[numberOfDims];
                    // The return value is reassigned from the extent query, which gives the rank
                    // again, or a negative value on failure.
                    numberOfDims = H5S.get_simple_extent_dims(h5DataspaceId, dims, maxDims);
                    numberOfLines = dims[0];
                    numberOfColumns = ((numberOfDims == 1) ? 1 : dims[1]);
                }
            }
            catch (Exception innerException)
            {
                throw new HDF5Exception("Failed to get dimensions of dataset " + fullDatasetName, innerException);
            }
            finally
            {
                CloseH5Dataset(h5DataspaceId, 0L, h5DatasetId);
            }
            return numberOfDims;
        }

        /// <summary>
        /// Returns H5DataType.NONE when the dataset is missing; otherwise H5DataTypeConverter maps
        /// the stored type id.
        /// </summary>
        internal static H5DataType GetDataType(long h5LocId, string fullDatasetName)
        {
            H5DataType result = H5DataType.NONE;
            byte[] bytes = Encoding.UTF8.GetBytes(fullDatasetName);
            if (!HDF5Group.Exists(h5LocId, bytes))
            {
                return result;
            }
            long h5DatasetId = H5D.open(h5LocId, bytes);
            long dataTypeId = H5D.get_type(h5DatasetId);
            result = H5DataTypeConverter.Convert(dataTypeId);
            // Zero is passed for the dataspace because none was opened here.
            CloseH5Dataset(0L, dataTypeId, h5DatasetId);
            return result;
        }

        /// <summary>
        /// These typed overloads only choose the native type and forward to the private SetData,
        /// which overwrites an existing dataset.
        /// </summary>
        internal static int SetData(long h5LocId, string fullDatasetName, float[] values)
        {
            return SetData(h5LocId, fullDatasetName, values, H5T.NATIVE_FLOAT);
        }

        internal static int SetData(long h5LocId, string fullDatasetName, float[,] values)
        {
            return SetData(h5LocId, fullDatasetName, values, H5T.NATIVE_FLOAT);
        }

        internal static int SetData(long h5LocId, string fullDatasetName, int[] values)
        {
            return SetData(h5LocId, fullDatasetName, values, H5T.NATIVE_INT32);
        }

        internal static int SetData(long h5LocId, string fullDatasetName, int[,] values)
        {
            return SetData(h5LocId, fullDatasetName, values, H5T.NATIVE_INT32);
        }

        internal static int SetData(long h5LocId, string fullDatasetName, long[] values)
        {
            return SetData(h5LocId, fullDatasetName, values, H5T.NATIVE_INT64);
        }

        internal static int SetData(long h5LocId, string fullDatasetName, long[,] values)
        {
            return SetData(h5LocId, fullDatasetName, values, H5T.NATIVE_INT64);
        }

        internal static int SetData(long h5LocId, string fullDatasetName, byte[] values)
        {
            return SetData(h5LocId, fullDatasetName, values, H5T.NATIVE_UINT8);
        }

        internal static int SetData(long h5LocId, string fullDatasetName, byte[,] values)
        {
            return SetData(h5LocId, fullDatasetName, values, H5T.NATIVE_UINT8);
        }

        internal static int SetData(long h5LocId, string fullDatasetName, bool[] values)
        {
            return SetData(h5LocId, fullDatasetName, values, H5T.NATIVE_HBOOL);
        }

        internal static int SetData(long h5LocId, string fullDatasetName, bool[,] values)
        {
            return SetData(h5LocId, fullDatasetName, values, H5T.NATIVE_HBOOL);
        }

        internal static int SetData(long h5LocId, string fullDatasetName, string[] values)
        {
            return SetData(h5LocId, fullDatasetName, values, H5T.C_S1);
        }

        internal static int SetData(long h5LocId, string fullDatasetName, string[,] values)
        {
            return SetData(h5LocId, fullDatasetName, values, H5T.C_S1);
        }

        /// <summary>
        /// Builds a variable-length string type with a UTF-8 or ASCII character set and creates the
        /// dataset with it. The out ids let CreateAll close the type, dataspace and dataset in its
        /// finally block.
        /// </summary>
        private bool CreateH5Dataset(long h5LocId, string parentGroupName, bool isUTF8, out long h5DataspaceId, out long h5TypeId, out long h5DatasetId)
        {
            h5TypeId = H5T.create(H5T.class_t.STRING, H5T.VARIABLE);
            int status = (isUTF8 ? H5T.set_cset(h5TypeId, H5T.cset_t.UTF8) : H5T.set_cset(h5TypeId, H5T.cset_t.ASCII));
            h5DataspaceId = H5S.create_simple(rank, Dims);
            byte[] bytes = Encoding.UTF8.GetBytes(parentGroupName + Name);
            h5DatasetId = H5D.create(h5LocId, bytes, h5TypeId, h5DataspaceId);
            // The status is checked after the dataset exists, so on failure the ids are still
            // returned through out and get closed.
            if (status < 0)
            {
                return false;
            }
            // rank chooses which array shape values is cast to; the constructors guarantee that
            // rank matches the array shape.
            status = ((rank != 1) ? WriteStrings(h5DatasetId, h5TypeId, (string[,])(object)values, Dims, isUTF8) : WriteStrings(h5DatasetId, h5TypeId, (string[])(object)values, Dims[0], isUTF8));
            return status >= 0;
        }

        /// <summary>
        /// Creates the dataset with h5Type and writes the whole pinned array in one call. Zero ids
        /// for the memory space, file space and property list select the full extent and the
        /// defaults in HDF5's C API.
        /// </summary>
        private bool CreateH5Dataset(long h5LocId, string parentGroupName, out long h5DataspaceId, out long h5DatasetId)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(parentGroupName + Name);
            h5DataspaceId = H5S.create_simple(rank, Dims);
            h5DatasetId = H5D.create(h5LocId, bytes, h5Type, h5DataspaceId);
            GCHandle gCHandle = GCHandle.Alloc(values, GCHandleType.Pinned);
            int status = H5D.write(h5DatasetId, h5Type, 0L, 0L, 0L, gCHandle.AddrOfPinnedObject());
            gCHandle.Free();
            return status >= 0;
        }

        /// <summary>
        /// Opens the dataset into the out id, which the caller closes, and returns -1 when the
        /// point count is zero or does not fit values.
        /// </summary>
        private int ReadH5Dataset(long h5LocId, string parentName, out long h5DatasetId)
        {
            int result = -1;
            byte[] bytes = Encoding.UTF8.GetBytes(parentName + Name);
            h5DatasetId = H5D.open(h5LocId, bytes);
            if (h5Type == H5T.C_S1)
            {
                long h5DataspaceId = H5D.get_space(h5DatasetId);
                long numberOfPoints = H5S.get_simple_extent_npoints(h5DataspaceId);
                H5S.close(h5DataspaceId);
                if (numberOfPoints <= 0)
                {
                    return result;
                }
                long fileTypeId = H5D.get_type(h5DatasetId);
                long variableStringTypeId = H5T.create(H5T.class_t.STRING, H5T.VARIABLE);
                // Comparing with a freshly built variable-length string type decides the read
                // path: pointer-based for variable length, fixed-size slots otherwise.
                int isVariableString = H5T.equal(fileTypeId, variableStringTypeId);
                H5T.close(variableStringTypeId);
                // A one-dimensional target is filled directly when it has room for every stored
                // point.
                if (values is string[] stringValues && stringValues.Length >= numberOfPoints)
                {
                    result = ((isVariableString > 0) ? ReadUnicodeStrings(h5DatasetId, fileTypeId, (ulong)numberOfPoints, ref stringValues) : ReadAsciiStrings(h5DatasetId, fileTypeId, (ulong)numberOfPoints, ref stringValues));
                }
                else
                {
                    // Otherwise values must be a string table with at least as many cells as there
                    // are points; if it is neither, nothing is read.
                    if (!(values is string[,] stringTable) || stringTable.LongLength < numberOfPoints)
                    {
                        H5T.close(fileTypeId);
                        return result;
                    }
                    // Reads into a flat buffer, then copies in row-major order; with Dims {2,3},
                    // flatValues[4] lands at row 1, column 1.
                    string[] flatValues = new string[numberOfPoints];
                    result = ((isVariableString > 0) ? ReadUnicodeStrings(h5DatasetId, fileTypeId, (ulong)numberOfPoints, ref flatValues) : ReadAsciiStrings(h5DatasetId, fileTypeId, (ulong)numberOfPoints, ref flatValues));
                    int flatIndex = 0;
                    for (ulong row = 0uL; row < Dims[0]; row++)
                    {
                        for (ulong column = 0uL; column < Dims[1]; column++)
                        {
                            stringTable[row, column] = flatValues[flatIndex];
                            // Stops once every read string is placed, so cells beyond the stored
                            // point count keep their previous values.
                            if (++flatIndex == numberOfPoints)
                            {
                                H5T.close(fileTypeId);
                                return result;
                            }
                        }
                    }
                }
                H5T.close(fileTypeId);
            }
            else
            {
                // Numeric path: the stored point count may not exceed the array length. h5Type is
                // the memory type, so the library converts from the file type while reading.
                long h5DataspaceId = H5D.get_space(h5DatasetId);
                long numberOfPoints = H5S.get_simple_extent_npoints(h5DataspaceId);
                H5S.close(h5DataspaceId);
                if (numberOfPoints > values.LongLength)
                {
                    return result;
                }
                GCHandle gCHandle = GCHandle.Alloc(values, GCHandleType.Pinned);
                result = H5D.read(h5DatasetId, h5Type, 0L, 0L, 0L, gCHandle.AddrOfPinnedObject());
                gCHandle.Free();
            }
            return result;
        }

        /// <summary>
        /// Rewrites an existing dataset in place and returns -1 when it is missing, not one- or
        /// two-dimensional, or empty, or when values does not fit. Numeric data is written only
        /// when the stored type equals the native type exactly.
        /// </summary>
        private static int SetData(long h5LocId, string fullDatasetName, Array values, long h5NativeTypeId)
        {
            int result = -1;
            long h5DatasetId = 0L;
            long h5TypeId = 0L;
            long h5DataspaceId = 0L;
            byte[] bytes = Encoding.UTF8.GetBytes(fullDatasetName);
            if (!HDF5Group.Exists(h5LocId, bytes))
            {
                return result;
            }
            try
            {
                h5DatasetId = H5D.open(h5LocId, bytes);
                h5TypeId = H5D.get_type(h5DatasetId);
                h5DataspaceId = H5D.get_space(h5DatasetId);
                int numberOfDims = H5S.get_simple_extent_ndims(h5DataspaceId);
                long numberOfPoints = H5S.get_simple_extent_npoints(h5DataspaceId);
                // A negative type id, a rank outside 1 and 2, or no points ends the call with -1;
                // the finally block still closes what was opened.
                if (h5TypeId < 0 || (numberOfDims != 1 && numberOfDims != 2) || numberOfPoints <= 0)
                {
                    return result;
                }
                ulong[] dims = new ulong[numberOfDims];
                ulong[] maxDims = new ulong[numberOfDims];
                numberOfDims = H5S.get_simple_extent_dims(h5DataspaceId, dims, maxDims);
                if (h5NativeTypeId == H5T.C_S1)
                {
                    long variableStringTypeId = H5T.create(H5T.class_t.STRING, H5T.VARIABLE);
                    // For strings, the stored type decides the encoding passed to WriteStrings:
                    // variable-length types get UTF-8 bytes, and any other string type gets ASCII.
                    int isVariableString = H5T.equal(h5TypeId, variableStringTypeId);
                    H5T.close(variableStringTypeId);
                    if (numberOfDims == 1)
                    {
                        if (values is string[] source)
                        {
                            result = WriteStrings(h5DatasetId, h5TypeId, source, (ulong)numberOfPoints, isVariableString > 0);
                        }
                    }
                    // A table is written only when it covers the stored extents in both
                    // dimensions; extra rows or columns are ignored.
                    if (numberOfDims == 2 && values is string[,] table && (ulong)table.GetLongLength(0) >= dims[0] && (ulong)table.GetLongLength(1) >= dims[1])
                    {
                        result = WriteStrings(h5DatasetId, h5TypeId, table, dims, isVariableString > 0);
                    }
                }
                else if (H5T.equal(h5TypeId, h5NativeTypeId) > 0 && values.LongLength >= numberOfPoints)
                {
                    GCHandle gCHandle = GCHandle.Alloc(values, GCHandleType.Pinned);
                    // The stored type id serves as the memory type; the preceding equality check
                    // ensures that it matches the array's element type.
                    result = H5D.write(h5DatasetId, h5TypeId, 0L, 0L, 0L, gCHandle.AddrOfPinnedObject());
                    gCHandle.Free();
                }
            }
            catch (Exception innerException)
            {
                throw new HDF5Exception("Failed to write data to dataset " + fullDatasetName, innerException);
            }
            finally
            {
                CloseH5Dataset(h5DataspaceId, h5TypeId, h5DatasetId);
            }
            return result;
        }

        /// <summary>
        /// Writes up to length strings as an array of pointers. Null entries, and slots past the
        /// end of values, stay IntPtr.Zero; for example, length 5 with 3 values leaves indices 3
        /// and 4 zero.
        /// </summary>
        private static int WriteStrings(long h5DatasetId, long h5TypeId, string[] values, ulong length, bool isUTF8)
        {
            ulong numberToWrite = (values.LongLength < (long)length) ? ((ulong)values.LongLength) : length;
            GCHandle[] handles = new GCHandle[length];
            IntPtr[] pointers = new IntPtr[length];
            // Only allocated handles are recorded, because the default GCHandle entries left in
            // handles cannot be freed.
            List<ulong> pinnedIndices = new List<ulong>();
            for (ulong index = 0uL; index < numberToWrite; index++)
            {
                if (values[index] != null)
                {
                    pinnedIndices.Add(index);
                    if (isUTF8)
                    {
                        handles[index] = GCHandle.Alloc(Encoding.UTF8.GetBytes(values[index] + "\0"), GCHandleType.Pinned);
                    }
                    else
                    {
                        handles[index] = GCHandle.Alloc(Encoding.ASCII.GetBytes(values[index] + "\0"), GCHandleType.Pinned);
                    }
                    pointers[index] = handles[index].AddrOfPinnedObject();
                }
            }
            // The pointer array itself is pinned so its address stays fixed during the native
            // write.
            GCHandle gCHandle = GCHandle.Alloc(pointers, GCHandleType.Pinned);
            // Each encoded byte array ends with a zero byte, so the native side reads every
            // string up to its terminator.
            int result = H5D.write(h5DatasetId, h5TypeId, 0L, 0L, 0L, gCHandle.AddrOfPinnedObject());
            // The string buffers are released only after the write returns, when the native side
            // has finished reading them.
            gCHandle.Free();
            foreach (ulong item in pinnedIndices)
            {
                handles[item].Free();
            }
            return result;
        }

        /// <summary>
        /// Flattens the table in row-major order, so cell [row, column] maps to row * dims[1] +
        /// column; with dims {2,3}, cell [1,2] uses slot 5.
        /// </summary>
        private static int WriteStrings(long h5DatasetId, long h5TypeId, string[,] values, ulong[] dims, bool isUTF8)
        {
            ulong count = dims[0] * dims[1];
            GCHandle[] handles = new GCHandle[count];
            IntPtr[] pointers = new IntPtr[count];
            List<ulong> pinnedIndices = new List<ulong>();
            ulong index = 0uL;
            for (ulong row = 0uL; row < dims[0]; row++)
            {
                for (ulong column = 0uL; column < dims[1]; column++)
                {
                    // Null cells still advance the index, so later strings keep their positions,
                    // and the slot stays a zero pointer.
                    if (values[row, column] == null)
                    {
                        index++;
                        continue;
                    }
                    pinnedIndices.Add(index);
                    if (isUTF8)
                    {
                        handles[index] = GCHandle.Alloc(Encoding.UTF8.GetBytes(values[row, column] + "\0"), GCHandleType.Pinned);
                    }
                    else
                    {
                        handles[index] = GCHandle.Alloc(Encoding.ASCII.GetBytes(values[row, column] + "\0"), GCHandleType.Pinned);
                    }
                    pointers[index] = handles[index].AddrOfPinnedObject();
                    index++;
                }
            }
            GCHandle gCHandle = GCHandle.Alloc(pointers, GCHandleType.Pinned);
            int result = H5D.write(h5DatasetId, h5TypeId, 0L, 0L, 0L, gCHandle.AddrOfPinnedObject());
            gCHandle.Free();
            foreach (ulong item in pinnedIndices)
            {
                handles[item].Free();
            }
            return result;
        }

        /// <summary>
        /// Reads fixed-size strings into one unmanaged buffer of stringSize times count bytes, then
        /// cuts each slot at its first zero byte or before the slot's last byte. With a size of 8,
        /// slot 1 covers bytes 8 through 14, giving at most 7 characters. Bytes are decoded as
        /// UTF-8.
        /// </summary>
        private static int ReadAsciiStrings(long h5DatasetId, long h5TypeId, ulong count, ref string[] values)
        {
            int stringSize = (int)H5T.get_size(h5TypeId);
            int numberOfStrings = (int)count;
            int bufferSize = stringSize * numberOfStrings;
            // The buffer comes from unmanaged memory and is freed after decoding; if an exception
            // occurs before FreeHGlobal, it is not freed.
            IntPtr intPtr = Marshal.AllocHGlobal(bufferSize);
            int result = H5D.read(h5DatasetId, h5TypeId, 0L, 0L, 0L, intPtr);
            byte[] buffer = new byte[bufferSize];
            Marshal.Copy(intPtr, buffer, 0, bufferSize);
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < numberOfStrings; i++)
            {
                bytes.Clear();
                for (int byteIndex = stringSize * i; buffer[byteIndex] != 0 && byteIndex < stringSize * (i + 1) - 1; byteIndex++)
                {
                    bytes.Add(buffer[byteIndex]);
                }
                values[i] = Encoding.UTF8.GetString(bytes.ToArray());
            }
            Marshal.FreeHGlobal(intPtr);
            return result;
        }

        /// <summary>
        /// The library fills pointers with addresses of zero-terminated strings it allocated
        /// itself. Each string's length is found by scanning for the zero byte, decoded as UTF-8,
        /// and its buffer is handed back with H5.free_memory. A zero pointer becomes a null string.
        /// </summary>
        private static int ReadUnicodeStrings(long h5DatasetId, long h5TypeId, ulong count, ref string[] values)
        {
            IntPtr[] pointers = new IntPtr[count];
            GCHandle gCHandle = GCHandle.Alloc(pointers, GCHandleType.Pinned);
            int result = H5D.read(h5DatasetId, h5TypeId, 0L, 0L, 0L, gCHandle.AddrOfPinnedObject());
            for (ulong index = 0uL; index < count; index++)
            {
                if (pointers[index] == IntPtr.Zero)
                {
                    values[index] = null;
                    continue;
                }
                int length = 0;
                while (Marshal.ReadByte(pointers[index], length) != 0)
                {
                    length++;
                }
                byte[] bytes = new byte[length];
                Marshal.Copy(pointers[index], bytes, 0, length);
                values[index] = Encoding.UTF8.GetString(bytes);
                H5.free_memory(pointers[index]);
            }
            gCHandle.Free();
            return result;
        }

        /// <summary>
        /// Ids at or below zero are skipped, which covers the 0 starting values and negative error
        /// ids from failed native calls.
        /// </summary>
        private static void CloseH5Dataset(long h5DatasetId)
        {
            if (h5DatasetId > 0)
            {
                H5D.close(h5DatasetId);
            }
        }

        /// <summary>
        /// Closes the dataspace, then the type, then the dataset. Each id is checked separately, so
        /// callers pass 0 for any id they did not open.
        /// </summary>
        private static void CloseH5Dataset(long h5DataspaceId, long h5TypeId, long h5DatasetId)
        {
            if (h5DataspaceId > 0)
            {
                H5S.close(h5DataspaceId);
            }
            if (h5TypeId > 0)
            {
                H5T.close(h5TypeId);
            }
            if (h5DatasetId > 0)
            {
                H5D.close(h5DatasetId);
            }
        }
    }
}
