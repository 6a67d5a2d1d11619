/*
 * Reads and writes HDF5 files through the HDF.PInvoke bindings, keeping one file id that is either
 * opened read-only or created with truncation and is released on disposal. Writers for component
 * analyses, micrograph lists, topographies and single spectra are built inside a group that is
 * found or created below a given path. Readers are located by iterating the links of an existing
 * group and taking the first element description whose type matches. File-level attributes are
 * verified when a file is opened and written when it is created, before any other access. The
 * static helpers create and read the fixed-name dataset, scalar or one-dimensional datasets and
 * attributes, and variable-length strings, pinning managed buffers for the native calls and
 * freeing library-allocated string memory after conversion.
 */
using HDF.PInvoke;
using ElvoTra.ImportExportExchange;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ElvoTra.HDF5ImportExport
{
    /// <summary>
    /// Owns a single HDF5 file id for its lifetime; instances come only from the two static
    /// factories because the constructor is private.
    /// </summary>
    public sealed class h5oiwtFile : IDisposable
    {
        /// <summary>
        /// Fixed link name of the dataset that FindDatasetInGroup and MakeDatasetInGroup look for
        /// or create; since HDF5 link names are unique within a group, each group holds at most one
        /// such dataset.
        /// </summary>
        internal const string DataSetName = "Tensor Field";

        /// <summary>
        /// Handle of the open file, set once in the constructor and released by Dispose; every
        /// instance method resolves its group path relative to it.
        /// </summary>
        private readonly HDF5FileId hdf5FileId;

        public static h5oiwtFile OpenForRead(string filename)
        {
            return new h5oiwtFile(filename, true);
        }

        /// <summary>
        /// The constructor writes the file-level attributes, and only then, and only when
        /// producerInfo is not null, the producer attribute is added on the root group.
        /// </summary>
        public static h5oiwtFile CreateWritable(string filename, string producerInfo = null)
        {
            var file = new h5oiwtFile(filename, false);
            file.AddFileProducerAttribute(producerInfo);
            return file;
        }

        /// <summary>
        /// Either branch disposes the freshly wrapped file id and rethrows when verifying or
        /// writing the attributes fails, so a failed construction leaves no open file id behind.
        /// </summary>
        private h5oiwtFile(string filename, bool openForRead)
        {
            if(openForRead)
            {
                var fileid = H5F.open(filename, H5F.ACC_RDONLY);
                ThrowOnInvalidFileHandle(fileid, "open", filename);
                hdf5FileId = new HDF5FileId(fileid);
                try
                {
                    // A file whose file-level attributes fail verification is rejected here, so
                    // every readable instance has passed this check.
                    FileLevelAttributes.VerifyAttributes(hdf5FileId);
                }
                catch
                {
                    hdf5FileId.Dispose();
                    throw;
                }
            }
            else
            {
                // ACC_TRUNC overwrites an existing file of the same name instead of failing.
                var fileid = H5F.create(filename, H5F.ACC_TRUNC);
                ThrowOnInvalidFileHandle(fileid, "create", filename);
                hdf5FileId = new HDF5FileId(fileid);
                try
                {
                    FileLevelAttributes.WriteAttributes(hdf5FileId);
                }
                catch
                {
                    hdf5FileId.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Only the exact value -1 counts as failure; the message names the action and file, e.g.
        /// "Could not open file data.h5".
        /// </summary>
        private static void ThrowOnInvalidFileHandle(Int64 hdf5FileHandle, string fileAction, string fileName)
        {
            if(hdf5FileHandle == -1)
            {
                throw new HDF5WITFileException("Could not " + fileAction + " file " + fileName);
            }
        }

        public void Dispose()
        {
            hdf5FileId.Dispose();
        }

        /// <summary>
        /// The empty-component check runs before any group is found or created, so a rejected
        /// analysis leaves the file unchanged. The group id given to the writer's constructor is
        /// disposed as soon as that constructor returns.
        /// </summary>
        public ComponentAnalysisWriter AddComponentAnalysis(ComponentAnalysis ca, string belowGroup = "/")
        {
            if(ca.Components.Length == 0)
            {
                throw new HDF5WITFileException("Cannot add ComponentAnalysis when no components are defined");
            }
            return FindOrCreateGroup_PerformActionInGroup(hdf5FileId, belowGroup, (group) => new ComponentAnalysisWriter(ca, group));
        }

        /// <summary>
        /// Returns null either when belowGroup does not exist or when it holds no element described
        /// as ComponentAnalysis.
        /// </summary>
        public ComponentAnalysisReader FindComponentAnalysis(string belowGroup = "/")
        {
            return FindDataReader<ComponentAnalysisReader>(belowGroup);
        }

        public MicrographListWriter AddMicrographList(string belowGroup = "/")
        {
            return FindOrCreateGroup_PerformActionInGroup(hdf5FileId, belowGroup, (group) => new MicrographListWriter(group));
        }

        public MicrographListReader FindMicrographList(string belowGroup = "/")
        {
            return FindDataReader<MicrographListReader>(belowGroup);
        }

        public TopographyWriter AddTopography(Topography topo, string belowGroup = "/")
        {
            return FindOrCreateGroup_PerformActionInGroup(hdf5FileId, belowGroup, (group) => new TopographyWriter(topo, group));
        }

        public TopographyReader FindTopography(string belowGroup = "/")
        {
            return FindDataReader<TopographyReader>(belowGroup);
        }

        public SingleSpectraWriter AddSingleSpectra(string belowGroup = "/")
        {
            return FindOrCreateGroup_PerformActionInGroup(hdf5FileId, belowGroup, (group) => new SingleSpectraWriter(group));
        }

        public SingleSpectraReader FindSingleSpectra(string belowGroup = "/")
        {
            return FindDataReader<SingleSpectraReader>(belowGroup);
        }

        /// <summary>
        /// Maps the reader type's simple name to the element type string stored in the file and to
        /// a factory for that reader; any other T throws NotImplementedException before the file is
        /// touched. The cast through object is what lets the concrete reader be returned as the
        /// generic T.
        /// </summary>
        private T FindDataReader<T>(string belowGroup = "/") where T: class
        {
            string DataTypeName;
            Func<HDF5GroupId, string, T> Factory;
            switch(typeof(T).Name)
            {
            case "SingleSpectraReader":
                DataTypeName = "SingleSpectra";
                Factory= (HDF5GroupId aGroupId, string aName) => (T)(object)new SingleSpectraReader(aGroupId, aName);
                break;
            case "TopographyReader":
                DataTypeName = "Topography";
                Factory= (HDF5GroupId aGroupId, string aName) => (T)(object)new TopographyReader(aGroupId, aName);
                break;
            case "MicrographListReader":
                DataTypeName = "Micrographs";
                Factory= (HDF5GroupId aGroupId, string aName) => (T)(object)new MicrographListReader(aGroupId, aName);
                break;
            case "ComponentAnalysisReader":
                DataTypeName = "ComponentAnalysis";
                Factory = (HDF5GroupId aGroupId, string aName) => (T)(object)new ComponentAnalysisReader(aGroupId, aName);
                break;
            default:
                throw new NotImplementedException("No reader for Data Type " + typeof(T).Name);
            }
            return FindGroup_PerformActionInGroup(hdf5FileId, belowGroup, (groupId) =>
                {
                    // The first description in link-name order whose ElementType matches wins, and
                    // the factory receives the group and that element's group name.
                    var element = FindDataElementsWithinGroup(groupId).FirstOrDefault(dsc => dsc.ElementType.Equals(DataTypeName));
                    return element == null ? null : Factory(groupId, element.GroupName);
                });
        }
        /// <summary>
        /// H5L.iterate walks the group's links in increasing name order, handing each to
        /// ObjectWithinGroupIterator with the collector's function pointer as user data; ToList
        /// copies the collected descriptions for the caller.
        /// </summary>
        private static List<DataElementGroupDescription> FindDataElementsWithinGroup(HDF5GroupId groupId)
        {
            var dsCollector = new DataElementDescriptionsCollector();
            UInt64 start_idx = 0;
            H5L.iterate(groupId.ID, H5.index_t.NAME, H5.iter_order_t.INC, ref start_idx, ObjectWithinGroupIterator, dsCollector.ObjectVisitorFunctionPointer);
            return dsCollector.ElementDescriptors.ToList();
        }

        /// <summary>
        /// Signature of the per-link callbacks that collectors expose as native function pointers
        /// and that ObjectWithinGroupIterator turns back into delegates.
        /// </summary>
        internal delegate void ObjectWithinGroupIterationAction(HDF5GroupId groupId, string objectName);
 
        /// <summary>
        /// Native callback for H5L.iterate whose last argument is the user data, read here as a
        /// function pointer to an ObjectWithinGroupIterationAction. The link name is decoded by the
        /// link's character set, ASCII through ANSI marshalling and UTF-8 through IntPtrToUTF8; any
        /// other set leaves the name empty.
        /// </summary>
        internal static Int32 ObjectWithinGroupIterator(Int64 group, IntPtr name, ref H5L.info_t linkInfo, IntPtr aVisitorFunctionPtr)
        {
            ObjectWithinGroupIterationAction aAction = Marshal.GetDelegateForFunctionPointer<h5oiwtFile.ObjectWithinGroupIterationAction>(aVisitorFunctionPtr);
            string objName = String.Empty;
            switch(linkInfo.cset)
            {
            case H5T.cset_t.ASCII:
                objName = Marshal.PtrToStringAnsi(name);
                break;
            case H5T.cset_t.UTF8:
                objName = h5oiwtFile.IntPtrToUTF8(name, linkInfo.cset, H5T.str_t.NULLTERM);
                break;
            }
            using(var groupId = new HDF5GroupId(group))
            {
                // H5I.inc_ref adds a reference to the group id that H5L.iterate passed in,
                // balancing the wrapper that is disposed when the using block ends.
                H5I.inc_ref(group);
                aAction(groupId, objName);
            }
            // Returning zero tells H5L.iterate to go on with the next link, so every link of the
            // group is visited.
            return 0;
        }

        /// <summary>
        /// Opens the named child group with default access properties and returns null when it
        /// lacks the attribute, otherwise the attribute read as a string; the child group is
        /// disposed either way.
        /// </summary>
        internal static string TryReadGroupAttribute(HDF5GroupId containigGroup, string aGroupName, string aAttributeName)
        {
            const Int64 gaccessProps = 0;
            using(HDF5GroupId aGroup = H5WW.OpenExistingGroup(containigGroup, aGroupName, gaccessProps))
            {
                // Does attribute exist?
                int amIThere = H5A.exists(aGroup.ID, aAttributeName);
                return amIThere == 0 ? null : ReadUTF8Attribute(aGroup, aAttributeName);
            }
        }

        /// <summary>
        /// Opens existing group and performs function on opened group Id.
        /// Creates new group if one doesn't exist.
        /// </summary>
        /// <typeparam name="ResultType">Type returned by inGroupAction function</typeparam>
        /// <param name="aId">Parent Id</param>
        /// <param name="aGroupName">Group name</param>
        /// <param name="inGroupAction">Function to perform</param>
        /// <returns>inGroupAction result</returns>
        private static ResultType FindOrCreateGroup_PerformActionInGroup<ResultType>(HDF5Id aId, string aGroupName, Func<HDF5GroupId, ResultType> inGroupAction)
        {
            const Int64 noGroupProps = 0;
            ResultType retVal;
            // Only an exists result of exactly zero leads to creation; in both branches the group
            // id is disposed right after the action returns.
            if(H5O.exists_by_name(aId.ID, aGroupName, noGroupProps) == 0) //Doesn't exist
            {
                using(var theGroup = H5WW.CreateNewGroup(aId, aGroupName))
                {
                    retVal = inGroupAction(theGroup);
                }
            }
            else
            {
                using(var theGroup = H5WW.OpenExistingGroup(aId, aGroupName, noGroupProps))
                {
                    retVal = inGroupAction(theGroup);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Performs action on a group if group exists.
        /// If no group with aGroupName exists, returns null.
        /// </summary>
        /// <typeparam name="ResultType">Type returned by inGroupAction function</typeparam>
        /// <param name="aNode">Parent Id</param>
        /// <param name="aGroupName">Group name</param>
        /// <param name="inGroupAction">Function to perform</param>
        /// <returns>inGroupAction result, null if group not found</returns>
        internal static ResultType FindGroup_PerformActionInGroup<ResultType>(HDF5Id aNode, string aGroupName, Func<HDF5GroupId, ResultType> inGroupAction) where ResultType: class
        {
            const Int64 noGroupProps = 0;
            // Checked first so a missing group yields null instead of an error from trying to open
            // it.
            if(H5O.exists_by_name(aNode.ID, aGroupName, noGroupProps) == 0) //Doesn't exist
            {
                return null;
            }
            using(var theGroup = H5WW.OpenExistingGroup(aNode, aGroupName, noGroupProps))
            {
                return inGroupAction(theGroup);
            }
        }

        /// <summary>
        /// Opening "." gives a second id for the same group, which the returned DatasetAndGroupIds
        /// owns apart from aGroupId. When no link named DataSetName exists, that id is disposed and
        /// null returned.
        /// </summary>
        internal static DatasetAndGroupIds FindDatasetInGroup(HDF5GroupId aGroupId)
        {
            const Int64 propList = 0; // Use default
            HDF5GroupId thisGroup = H5WW.OpenExistingGroup(aGroupId, ".", propList); //To return the group with the dataset inside
            if(H5L.exists(thisGroup.ID, DataSetName, 0) == 0)
            {
                thisGroup.Dispose();
                return null;
            }
            try
            {
                var retVal = new DatasetAndGroupIds(H5WW.OpenDataset(thisGroup, dataSetName: DataSetName), thisGroup);
                // Clearing the local marks that ownership has passed to retVal; the catch only
                // disposes the group when opening the dataset or building the result threw.
                thisGroup = null;
                return retVal;
            }
            catch
            {
                thisGroup.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Creates DataSetName with a fixed-size dataspace whose rank is the length of
        /// datasetSizes, e.g. {3, 4} gives a 3 by 4 dataset, and returns it with a fresh id for the
        /// same group. The dataspace is disposed once the dataset exists; on failure the group id
        /// is disposed and the exception rethrown.
        /// </summary>
        internal static DatasetAndGroupIds MakeDatasetInGroup(HDF5GroupId aGroupId, int[] datasetSizes, DatasetTypeIdProvider datasetDataTypeProvider)
        {
            const Int64 propList = 0; // Use default
            HDF5GroupId thisGroup = H5WW.OpenExistingGroup(aGroupId, ".", propList); //To return the group with the dataset inside
            try
            {
                using(var spectrumDataspace = H5WW.CreateFixedArrayDataspace(datasetSizes.Length, datasetSizes))
                {
                    var retVal = new DatasetAndGroupIds(H5WW.CreateDataset(thisGroup, DataSetName, datasetDataTypeProvider, spectrumDataspace), thisGroup);
                    thisGroup = null;
                    return retVal;
                }
            }
            catch
            {
                thisGroup.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Visits the group's links in increasing name order through ObjectWithinGroupIterator,
        /// letting the stack reader build its transformations from them, and returns the reader's
        /// Transformations.
        /// </summary>
        internal static IEnumerable<TransformationBase> ReadTransformationStack(HDF5GroupId containingGroup)
        {
            var stackReader = new TransformationStackReader();
            UInt64 start_idx = 0;
            H5L.iterate(
                        containingGroup.ID,
                        H5.index_t.NAME,
                        H5.iter_order_t.INC,
                        ref start_idx,
                        ObjectWithinGroupIterator,
                        stackReader.ObjectVisitorFunctionPointer);
            
            return stackReader.Transformations;
        }

#region Read and write functions
        /// <summary>
        /// Wraps the value in a one-element array, which WriteDataArray stores with a scalar
        /// dataspace.
        /// </summary>
        internal static void WriteDataValue<T>(HDF5Id inNodeId, string datasetName, T value, DatasetTypeIdProvider typeIdProvicer=null)
            where T : struct
        {
            WriteDataArray(inNodeId, datasetName, new T[] {value}, typeIdProvicer);
        }

        /// <summary>
        /// Without a type provider the HDF5 type registered for T is used. The dataspace is scalar
        /// for exactly one value and one-dimensional otherwise, e.g. five values give length 5; the
        /// dataset is created under datasetName, written in full, and both ids disposed.
        /// </summary>
        internal static void WriteDataArray<T>(HDF5Id inNodeId, string datasetName, T[] values, DatasetTypeIdProvider typeIdProvider = null)
             where T : struct
        {
            if(typeIdProvider == null)
            {
                typeIdProvider = new DatasetTypeIdProvider(HDF5DataTypeProvider<T>.HDF5Type);
            }

            var dsp = values.Length == 1 ? H5WW.CreateSingleElementDataspace() : H5WW.CreateFixedArrayDataspace(1, new int[] {values.Length});
            using(dsp)
            using(var ds = H5WW.CreateDataset(inNodeId, datasetName, typeIdProvider, dsp))
            {
                H5WW.WriteToDataset(values, ds, dsp);
            }
        }

        /// <summary>
        /// Fails unless the dataset holds exactly one element; a three-element double dataset named
        /// x throws "Dataset x must be 1 long (is Double[3])".
        /// </summary>
        internal static T ReadDataValue<T>(HDF5Id inNodeId, string datasetName, DatasetTypeIdProvider typeIdProvider = null)
            where T : struct
        {
            var vals = ReadDataArray<T>(inNodeId, datasetName, typeIdProvider);
            if(vals.Length != 1)
            {
                throw new HDF5WITFileException("Dataset " + datasetName + " must be 1 long "
                        + string.Format("(is {0}[{1}])", typeof(T).Name, vals.Length));
            }
            return vals[0];
        }

        /// <summary>
        /// The dataset and its dataspace are opened by name and disposed after the whole dataspace
        /// is read with the given or default type.
        /// </summary>
        internal static T[] ReadDataArray<T>(HDF5Id inNodeId, string datasetName, DatasetTypeIdProvider typeIdProvider = null)
            where T : struct
        {
            if(typeIdProvider == null)
            {
                typeIdProvider = new DatasetTypeIdProvider(HDF5DataTypeProvider<T>.HDF5Type);
            }

            using(var theDataset = H5WW.OpenDataset(inNodeId, datasetName))
            using(var dataSpace = H5WW.GetDataspace(theDataset))
            {
                H5S.get_select_npoints(dataSpace.ID);
                return H5WW.ReadFromDataset<T>(theDataset, dataSpace, typeIdProvider);
            }
        }

        /// <summary>
        /// Reads the dataset as an array of native pointers, one per variable-length string, and
        /// decodes each with the character set and padding of the provider's type. ToList forces
        /// every conversion inside the try, because the finally block frees each pointer with
        /// H5.free_memory and a lazy sequence would run after that.
        /// </summary>
        internal static IEnumerable<string> ReadStrings(HDF5Id inNodeId, string datasetName, DatasetTypeIdProvider typeIdProvider)
        {
            var rawValue = ReadDataArray<IntPtr>(inNodeId, datasetName, typeIdProvider);
            try
            {
                var charset = H5T.get_cset(typeIdProvider());
                var padding = H5T.get_strpad(typeIdProvider());

                return rawValue.Select(ptr => IntPtrToUTF8(ptr, charset, padding)).ToList();
            }
            finally
            {
                foreach(var singleElementValue in rawValue)
                {
                    H5.free_memory(singleElementValue);
                }
            }
        }

        /// <summary>
        /// The string sequence is enumerated twice, once to size the one-dimensional dataspace and
        /// again while writing, so it has to yield the same strings both times.
        /// </summary>
        internal static void MakeStringsDatasetAndWrite(HDF5Id inNodeId, string datasetName, IEnumerable<string> strings, DatasetTypeIdProvider typeIdProvider)
        {
            using(HDF5DataspaceId dataspace = H5WW.CreateFixedArrayDataspace(1, new int[] {strings.Count()}))
            using(HDF5DatasetId dataset = H5WW.CreateDataset(inNodeId, datasetName, typeIdProvider, dataspace))
            {
                WriteStrings(dataset, strings, typeIdProvider);
            }
        }

        /// <summary>
        /// Each string becomes a pinned, zero-terminated UTF-8 byte array whose address goes into
        /// the pointer array passed to the write. ToList makes each handle exist once, so the
        /// finally block frees exactly the handles whose addresses were written, after the native
        /// call has finished.
        /// </summary>
        internal static void WriteStrings(HDF5DatasetId datasetId, IEnumerable<string> strings, DatasetTypeIdProvider typeIdProvider)
        {
            var pinnedHandles = strings.Select(s => stringToNullTerminatedPinnedHandle(s)).ToList();
            var pinnedHandlePtrs = pinnedHandles.Select(x => x.AddrOfPinnedObject()).ToArray();

            try
            {
                H5WW.WriteToDataset(pinnedHandlePtrs, datasetId, HDF5DataspaceId.AllData, typeIdProvider);
            }
            finally
            {
                pinnedHandles.ForEach(x => x.Free());
            }
        }

        /// <summary>
        /// The array is one byte longer than the UTF-8 encoding and the extra byte stays zero as
        /// terminator, e.g. "Ä" encodes to two bytes and gets a three-byte array. The caller owns
        /// the pinned handle and must free it.
        /// </summary>
        private static GCHandle stringToNullTerminatedPinnedHandle(string aString)
        {
            var bytePadded = new byte[Encoding.UTF8.GetByteCount(aString) + 1];
            Array.Copy(Encoding.UTF8.GetBytes(aString), bytePadded, Encoding.UTF8.GetByteCount(aString));
            return GCHandle.Alloc(bytePadded, GCHandleType.Pinned);
        }

        /// <summary>
        /// Stores the address of the pinned UTF-8 bytes as a single IntPtr value with a
        /// variable-length UTF-8 string type, so the attribute is scalar. The handle is freed after
        /// the write and the type provider disposed when the using ends.
        /// </summary>
        internal static void AddUTF8StringAttribute(HDF5Id toObjectId, string attributeName, string attributeData)
        {
            using(var utf8CharType = new VariableLengthUTF8StringTypeProvider())
            {
                var aStringPinned = stringToNullTerminatedPinnedHandle(attributeData);
                try
                {
                    AddAttributeValue(toObjectId, attributeName, aStringPinned.AddrOfPinnedObject(), new DatasetTypeIdProvider(utf8CharType.GetTypeId));
                }
                finally
                {
                    aStringPinned.Free();
                }
            }
        }

        /// <summary>
        /// Returns null for a missing attribute. Otherwise one pointer is read into a pinned
        /// one-element buffer and decoded with the attribute type's character set and padding; the
        /// finally block then releases the buffer, the library-allocated string, the type and the
        /// attribute, in that order.
        /// </summary>
        internal static string ReadUTF8Attribute(HDF5Id onObjectId, string attributeName)
        {
            var attributeExists = H5A.exists(onObjectId.ID, attributeName);
            if(attributeExists == 0)
            {
                return null;
            }

            var attributeId = H5A.open(onObjectId.ID, attributeName);
            var attributeType = H5A.get_type(attributeId);
            var attrCharSet = H5T.get_cset(attributeType);
            var attrPadding = H5T.get_strpad(attributeType);

            var attrBuffer = new IntPtr[1];
            var attrBufferPinned = GCHandle.Alloc(attrBuffer, GCHandleType.Pinned);
            try
            {
                H5A.read(attributeId, attributeType, attrBufferPinned.AddrOfPinnedObject());
                return IntPtrToUTF8(attrBuffer[0], attrCharSet, attrPadding);
            }
            finally
            {
                attrBufferPinned.Free();
                H5.free_memory(attrBuffer[0]);
                H5T.close(attributeType);
                H5A.close(attributeId);
            }
        }

        /// <summary>
        /// Accepts only null-terminated ASCII or UTF-8 strings and throws otherwise. Bytes are
        /// copied from ptr up to the first zero byte, which is left out, e.g. 48 69 00 gives "Hi";
        /// a zero first byte gives an empty string.
        /// </summary>
        private static string IntPtrToUTF8(IntPtr ptr, H5T.cset_t charset, H5T.str_t padding)
        {
            if (padding != H5T.str_t.NULLTERM) { throw new Exception("string is not null-terminated"); }
            if (charset != H5T.cset_t.ASCII && charset != H5T.cset_t.UTF8) { throw new Exception("string must be ASCII or UTF-8"); }

            var byteList = new List<byte>();
            int offset = 0;
            byte b;
            do
            {
                b = Marshal.ReadByte(ptr, offset);
                if(b != 0)
                {
                    byteList.Add(b);
                    offset += 1;
                }
            } while(b != 0);
            switch(charset)
            {
            case H5T.cset_t.ASCII:
                return Encoding.ASCII.GetString(byteList.ToArray());
            case H5T.cset_t.UTF8:
                return Encoding.UTF8.GetString(byteList.ToArray());
            default:
                throw new Exception("string must be ASCII or UTF-8");
            }
        }

        /// <summary>
        /// Stores one value as a scalar attribute through AddAttributeValues.
        /// </summary>
        internal static void AddAttributeValue<T>(HDF5Id toObjectId, 
            string attributeName, 
            T attributeValue, 
            DatasetTypeIdProvider typeIdProvider=null)

            where T : struct
        {
            AddAttributeValues(toObjectId, attributeName, new T[] {attributeValue}, typeIdProvider);
        }

        internal static void AddAttributeValues<T>(HDF5Id toObjectId, 
                    string attributeName, 
                    T[] attributeData,
                    DatasetTypeIdProvider typeIdProvider = null)
            where T : struct
        {
            if(typeIdProvider == null)
            {
                typeIdProvider = new DatasetTypeIdProvider(HDF5DataTypeProvider<T>.HDF5Type);
            }

            // A single value gets a scalar dataspace, any other count a one-dimensional dataspace
            // of that length.
            var attributeDataSpace = attributeData.Length == 1 ? 
                        H5WW.CreateSingleElementDataspace() : H5WW.CreateFixedArrayDataspace(1, new int[] {attributeData.Length});

            using(attributeDataSpace)
            {
                var attr = H5A.create(toObjectId.ID, attributeName, typeIdProvider(), attributeDataSpace.ID);
                // Creation fails when the attribute already exists or the type does not fit; a
                // non-positive id becomes an HDF5WITFileException before anything is written.
                if(attr <= 0)
                {
                    throw new HDF5WITFileException("Cannot create attribute " + attributeName);
                }
                // The managed array is pinned so its address stays fixed during H5A.write; the
                // handle is freed and the attribute closed even if the write throws.
                var attrBufferPinned = GCHandle.Alloc(attributeData, GCHandleType.Pinned);
                try
                {
                    H5A.write(attr, typeIdProvider(), attrBufferPinned.AddrOfPinnedObject());
                }
                finally
                {
                    attrBufferPinned.Free();
                    H5A.close(attr);
                }
            }
        }


        /// <summary>
        /// An absent attribute gives an empty array and so null; with several values only the first
        /// is returned.
        /// </summary>
        internal static T? ReadAttributeValue<T>(HDF5Id onObjectId, string attributeName, DatasetTypeIdProvider typeProvider = null) where T: struct
        {
            var dvs = ReadAttributeValues<T>(onObjectId, attributeName, typeProvider);
            return dvs.Length == 0 ? (T?)null : dvs[0];
        }
        internal static T[] ReadAttributeValues<T>(HDF5Id onObjectId, string attributeName, DatasetTypeIdProvider typeProvider = null) where T: struct
        {
            var attributeExists = H5A.exists(onObjectId.ID, attributeName);
            // A missing attribute returns an empty array before any type provider is built or the
            // attribute opened.
            if(attributeExists == 0)
            {
                return new T[0];
            }
            if(typeProvider == null)
            {
                typeProvider = new DatasetTypeIdProvider(HDF5DataTypeProvider<T>.HDF5Type);
            }

            var attributeId = H5A.open(onObjectId.ID, attributeName);
            var dataspaceId = H5A.get_space(attributeId);
            // The array is sized from the selected points of the attribute's dataspace as returned
            // by H5A.get_space, e.g. a three-element attribute gives T[3] and a scalar one T[1].
            var rawValue = new T[(int)H5S.get_select_npoints(dataspaceId)];
            var valuePinned = GCHandle.Alloc(rawValue, GCHandleType.Pinned);
            try
            {
                H5A.read(attributeId, typeProvider(), valuePinned.AddrOfPinnedObject());
                return rawValue;
            }
            finally
            {
                valuePinned.Free();
                H5S.close(dataspaceId);
                H5A.close(attributeId);
            }
        }
#endregion

        /// <summary>
        /// A null info string adds nothing; otherwise the root group is opened, the producer
        /// attribute written on it, and the group id disposed.
        /// </summary>
        internal void AddFileProducerAttribute(string infoString)
        {
            if(infoString == null) { return; }
            using(var rootGroup = H5WW.OpenExistingGroup(hdf5FileId, "/"))
            {
                FileLevelAttributes.WriteFileProducerAttribute(rootGroup, infoString);
            }
        }
    }
}
