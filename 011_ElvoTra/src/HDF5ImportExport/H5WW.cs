/*
 * Wraps the HDF.PInvoke calls this importer needs so that each one either returns a usable handle
 * or throws HDF5WITFileException. The open and create helpers wrap the raw id in a disposable
 * HDF5Id subclass, and the caller owns it and must dispose it. WriteToDataset and ReadFromDataset
 * move data between a managed array and a file dataspace. Callers first narrow the file dataspace
 * with a selection, for example a hyperslab. These two methods then build a one-dimensional memory
 * dataspace with the same element count and pin the array while the native call runs.
 */
using System.Linq;
using System.Runtime.InteropServices;
using HDF.PInvoke;

namespace ElvoTra.HDF5ImportExport
{
    /// <summary>
    ///  Replaces the missing C/C++ macros and a few shortcuts to common methods HDF5/ HDF.PInvoke
    /// </summary>
    internal static class H5WW
    {
        /// <summary>
        /// Asks HDF5 for the object info of the link named objectName under containingGroup, and
        /// returns true only when that object's reported type is GROUP.
        /// </summary>
        internal static bool IsGroupObject (HDF5GroupId containingGroup, string objectName)
        {
            H5O.info_t objInfo = new H5O.info_t ();
            H5O.get_info_by_name (containingGroup.ID, objectName, ref objInfo);


            return (objInfo.type == H5O.type_t.GROUP);
        }

        /// <summary>
        /// H5I.is_valid returns a positive value for a live id, 0 for an invalid one and a negative
        /// value on error, so both of the last two cases throw here.
        /// </summary>
        internal static HDF5GroupId OpenExistingGroup (HDF5Id inNodeId,
                                                      string groupName,
                                                      long groupAccessPropertyList = H5P.DEFAULT)
        {
            long groupID = H5G.open (inNodeId.ID, groupName, groupAccessPropertyList);
            if (H5I.is_valid (groupID) <= 0)
            {
                throw new HDF5WITFileException ("Cannot not open group " + groupName);
            }
            return new HDF5GroupId (groupID);
        }

        internal static HDF5GroupId CreateNewGroup (HDF5Id inNodeId,
                                                   string newGroupName,
                                                   long linkCreationPropertyList = H5P.DEFAULT,
                                                   long groupCreationPropertyList = H5P.DEFAULT,
                                                   long groupAccessPropertyList = H5P.DEFAULT)
        {
            long groupID = H5G.create (inNodeId.ID, newGroupName, linkCreationPropertyList, groupCreationPropertyList, groupAccessPropertyList);
            if (H5I.is_valid (groupID) <= 0)
            {
                throw new HDF5WITFileException ("Cannot create new group " + newGroupName);
            }
            return new HDF5GroupId (groupID);
        }

        /// <summary>
        /// A failed open returns -1, so only that value is treated as failure; any other id is
        /// wrapped and handed to the caller, who must dispose it.
        /// </summary>
        internal static HDF5DatasetId OpenDataset (HDF5Id inNodeId,
                                                  string dataSetName,
                                                  long datasetAccessPropertyList = H5P.DEFAULT)
        {
            long datasetId = H5D.open (inNodeId.ID, dataSetName, datasetAccessPropertyList);
            if (datasetId == -1)
            {
                throw new HDF5WITFileException ("Cannot open Dataset " + dataSetName);
            }
            return new HDF5DatasetId (datasetId);
        }

        /// <summary>
        /// The type id comes from invoking typeProvider when the dataset is created, and the link,
        /// creation and access property lists all use HDF5 defaults.
        /// </summary>
        internal static HDF5DatasetId CreateDataset (HDF5Id inNodeId,
                                                    string datasetName,
                                                    DatasetTypeIdProvider typeProvider,
                                                    HDF5DataspaceId dataspaceId)
        {
            long datasetID = H5D.create (inNodeId.ID, datasetName, typeProvider (), dataspaceId.ID, H5P.DEFAULT,
                                        H5P.DEFAULT, H5P.DEFAULT);
            if (datasetID == -1)
            {
                throw new HDF5WITFileException ("Cannot create Dataset " + datasetName);
            }
            return new HDF5DatasetId (datasetID);
        }

        /// <summary>
        /// Passing null as maxdims makes each maximum dimension equal to its current size, so the
        /// dataspace cannot grow. Example: rank 4 with sizes {1, 1, 1, 5} gives a 1×1×1×5 space
        /// holding 5 elements.
        /// </summary>
        internal static HDF5DataspaceId CreateFixedArrayDataspace (int rank,
                                                                  int[] sizes)
        {
            // HDF5 takes dimensions as ulong, so each int size is converted here.
            long dataSpaceid = H5S.create_simple (rank, sizes.Select (s => (ulong)s).ToArray (), null);
            if (dataSpaceid == -1)
            {
                throw new HDF5WITFileException (string.Format ("Could not create {0} sized dataset: sizes[{1}]", rank, string.Join (", ", sizes.Select (x => x.ToString ()))));
            }
            return new HDF5DataspaceId (dataSpaceid);
        }

        /// <summary>
        /// A scalar dataspace holds exactly one element and has no dimensions.
        /// </summary>
        internal static HDF5DataspaceId CreateSingleElementDataspace ()
        {
            long dataSpaceid = H5S.create (H5S.class_t.SCALAR);
            if (dataSpaceid == -1)
            {
                throw new HDF5WITFileException ("Could not create single element dataset");
            }
            return new HDF5DataspaceId (dataSpaceid);
        }

        /// <summary>
        /// The returned dataspace is the caller's own copy, and its selection starts as the whole
        /// dataset. Callers narrow it, for example with select_hyperslab, before handing it to
        /// ReadFromDataset or WriteToDataset.
        /// </summary>
        internal static HDF5DataspaceId GetDataspace (HDF5DatasetId datasetID)
        {
            long dataSpaceId = H5D.get_space (datasetID.ID);
            if (H5I.is_valid (dataSpaceId) <= 0)
            {
                throw new HDF5WITFileException ("Could not dataspace from dataset");
            }
            return new HDF5DataspaceId (dataSpaceId);
        }

        /// <summary>
        /// Writes every element of data into whatever is selected in fileDataspace. HDF5 needs the
        /// number of selected file elements to equal data.Length, because the memory side is a 1-D
        /// space of exactly that length.
        /// </summary>
        internal static void WriteToDataset<T> (T[] data,
                                               HDF5DatasetId datasetId,
                                               HDF5DataspaceId fileDataspace,
                                               DatasetTypeIdProvider typeIdProvider = null)
                                                                          where T : struct
        {
            // With no provider given, the HDF5 type comes from T through HDF5DataTypeProvider, so
            // T must be float, double, int or byte or the provider throws when invoked.
            if (typeIdProvider == null)
            {
                typeIdProvider = new DatasetTypeIdProvider (HDF5DataTypeProvider<T>.HDF5Type);
            }

            // The memory dataspace describes the managed array as a flat run of data.Length
            // elements, and the using block closes it after the write.
            using (HDF5DataspaceId memoryDataSpaceId = CreateFixedArrayDataspace (1, new int[] { data.Length }))
            {
                // Pinning keeps the garbage collector from moving the array while native code
                // writes from its address, and the finally block releases the pin even when the
                // write throws.
                GCHandle tDataHandle = GCHandle.Alloc (data, GCHandleType.Pinned);
                try
                {
                    int writeResult = H5D.write (datasetId.ID, typeIdProvider (), memoryDataSpaceId.ID, fileDataspace.ID, H5P.DEFAULT,
                                                 tDataHandle.AddrOfPinnedObject ());
                    if (writeResult < 0)
                    {
                        throw new HDF5WITFileException (string.Format ("Could not write {0}[{1}] data. WriteResult is {2}", typeof (T).Name, data.Length, writeResult));
                    }
                }
                finally
                {
                    tDataHandle.Free ();
                }
            }
        }

        /// <summary>
        /// Allocates the result from the size of the current selection in fileDataspace, so the
        /// selection decides how many elements come back. Example: a hyperslab of 1×2×100×3 gives a
        /// 600-element array.
        /// </summary>
        internal static T[] ReadFromDataset<T> (HDF5DatasetId datasetId,
                                               HDF5DataspaceId fileDataspace,
                                               DatasetTypeIdProvider typeIdProvider = null) where T : struct
        {
            if (typeIdProvider == null)
            {
                typeIdProvider = new DatasetTypeIdProvider (HDF5DataTypeProvider<T>.HDF5Type);
            }

            // The count must be at least 1 and fit in an int, because it becomes both the array
            // length and the size of the memory dataspace.
            long nr = H5S.get_select_npoints (fileDataspace.ID);
            if ((nr <= 0) || (nr > int.MaxValue))
            {
                throw new HDF5WITFileException (string.Format ("Dataspace selection of {0}[] is invalid ({1})", typeof (T).Name, nr));
            }
            using (HDF5DataspaceId memDataspace = CreateFixedArrayDataspace (1, new int[] { (int)nr }))
            {
                T[] returnArray = new T[(int)nr];

                // The array is pinned so H5D.read can fill it through a fixed address, and the pin
                // is freed in finally whether or not the read succeeds.
                GCHandle returnArrayHandle = GCHandle.Alloc (returnArray, GCHandleType.Pinned);
                try
                {
                    int readResult = H5D.read (datasetId.ID, typeIdProvider (), memDataspace.ID, fileDataspace.ID, H5P.DEFAULT,
                                               returnArrayHandle.AddrOfPinnedObject ());
                    if (readResult < 0)
                    {
                        throw new HDF5WITFileException (string.Format ("Could not read {0}[{1}] data array: {2}", typeof (T).Name, (int)nr, readResult));
                    }
                    return returnArray;
                }
                finally
                {
                    returnArrayHandle.Free ();
                }
            }
        }
    }
}
