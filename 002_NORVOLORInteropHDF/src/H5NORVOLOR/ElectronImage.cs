/*
 * Holds a named electron image whose pixels are a one-dimensional array of one of several element
 * types. It moves such images between an HDF5 file and an HDF5Group tree. Read looks up the stored
 * element type of each dataset in the SE, BSE or FSE group and allocates a matching array of
 * pixelCount values before reading. PopulateHDF5Group does the reverse, choosing the AddDataset
 * overload from the runtime array type. GetElectronImagesGroupName maps the image type to the
 * group name for both directions and throws for any other type.
 */
using NORVOLOR.HDF5;
using NORVOLOR.Interop.HDF.HDF5;
using System;
using System.Collections.Generic;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
    /// <summary>
    /// Describes a TSC-EDS ElectronImage.
    /// </summary>
    public class ElectronImage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ElectronImage"/> class.
        /// </summary>
        /// <param name="name">The name of the image.</param>
        /// <param name="data">The data block.</param>
        public ElectronImage(string name, Array data)
        {
            Name = name;
            Data = data;
        }

        /// <summary>
        /// Gets the name of the image.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the data block.
        /// </summary>
        public Array Data { get; }

        /// <summary>
        /// Returns null when the group is missing or has no links. Datasets whose element type is
        /// not listed in the switch, or whose read fails, are left out, so the list can be empty.
        /// </summary>
        internal static IReadOnlyList<ElectronImage> Read(long hdf5FileId, string parentGroupName,
                                                          ElectronImageType groupType, int pixelCount)
        {
            string electronImagesGroup = parentGroupName + GetElectronImagesGroupName(groupType);
            if (!HDF5Group.Exists(hdf5FileId, electronImagesGroup))
            {
                return null;
            }
            IReadOnlyList<string> groupDatasetNames = HDF5Group.GetGroupLinksNames(hdf5FileId, electronImagesGroup);
            if (groupDatasetNames == null || groupDatasetNames.Count == 0)
            {
                return null;
            }
            List<ElectronImage> images = new List<ElectronImage>();
            foreach (string name in groupDatasetNames)
            {
                H5DataType dataType = HDF5Dataset.GetDataType(hdf5FileId, electronImagesGroup + "/" + name);
                switch (dataType)
                {
                    case H5DataType.FLOAT:
                        float[] floatData = new float[pixelCount];
                        // The same array goes to both the dataset and the image, so the image ends
                        // up holding the values read.
                        AddImageIfReadSucceeds(new HDF5Dataset("/" + name, floatData), hdf5FileId, electronImagesGroup, name, floatData, ref images);
                        break;
                    case H5DataType.LONG:
                        long[] longData = new long[pixelCount];
                        AddImageIfReadSucceeds(new HDF5Dataset("/" + name, longData), hdf5FileId, electronImagesGroup, name, longData, ref images);
                        break;
                    case H5DataType.SHORT:
                        short[] shortData = new short[pixelCount];
                        AddImageIfReadSucceeds(new HDF5Dataset("/" + name, shortData), hdf5FileId, electronImagesGroup, name, shortData, ref images);
                        break;
                    case H5DataType.USHORT:
                        ushort[] ushortData = new ushort[pixelCount];
                        AddImageIfReadSucceeds(new HDF5Dataset("/" + name, ushortData), hdf5FileId, electronImagesGroup, name, ushortData, ref images);
                        break;
                    case H5DataType.INT:
                        int[] intData = new int[pixelCount];
                        AddImageIfReadSucceeds(new HDF5Dataset("/" + name, intData), hdf5FileId, electronImagesGroup, name, intData, ref images);
                        break;
                    case H5DataType.BYTE:
                        byte[] ByteData = new byte[pixelCount];
                        AddImageIfReadSucceeds(new HDF5Dataset("/" + name, ByteData), hdf5FileId, electronImagesGroup, name, ByteData, ref images);
                        break;
                    case H5DataType.BOOL:
                        bool[] boolData = new bool[pixelCount];
                        AddImageIfReadSucceeds(new HDF5Dataset("/" + name, boolData), hdf5FileId, electronImagesGroup, name, boolData, ref images);
                        break;
                    default:
                        break;
                }
            }
            return images;
        }

        /// <summary>
        /// The dataset name starts with '/' and is read relative to path. The image is added only
        /// when Read returns true.
        /// </summary>
        private static void AddImageIfReadSucceeds(HDF5Dataset dataset, long hdf5FileId, string path, string name,
                                                   Array data, ref List<ElectronImage> images)
        {
            if (dataset.Read(hdf5FileId, path))
            {
                ElectronImage image = new ElectronImage(name, data);
                images.Add(image);
            }
        }

        internal static HDF5Group PopulateHDF5Group(ref HDF5Group parentGroup, ElectronImageType groupType,
                                                    IEnumerable<ElectronImage> images)
        {
            HDF5Group headerGroup = parentGroup.AddGroup(GetElectronImagesGroupName(groupType));
            foreach (ElectronImage image in images)
            {
                // Images that are null or lack a name or data are skipped. Any '/' in a name
                // becomes '-' because HDF5 uses '/' as a path separator.
                if (image != null && image.Name != null && image.Data != null)
                {
                    string datasetName;
                    if (image.Name.Contains("/"))
                    {
                        datasetName = "/" + image.Name.Replace('/', '-');
                    }
                    else
                    {
                        datasetName = "/" + image.Name;
                    }
                    // The match is on the exact array type, so a data array of any other type,
                    // such as double[] or a two-dimensional array, writes no dataset.
                    if (image.Data.GetType() == typeof(float[]))
                    {
                        headerGroup.AddDataset(datasetName, image.Data as float[]);
                    }
                    else if (image.Data.GetType() == typeof(long[]))
                    {
                        headerGroup.AddDataset(datasetName, image.Data as long[]);
                    }
                    else if (image.Data.GetType() == typeof(short[]))
                    {
                        headerGroup.AddDataset(datasetName, image.Data as short[]);
                    }
                    else if (image.Data.GetType() == typeof(ushort[]))
                    {
                        headerGroup.AddDataset(datasetName, image.Data as ushort[]);
                    }
                    else if (image.Data.GetType() == typeof(int[]))
                    {
                        headerGroup.AddDataset(datasetName, image.Data as int[]);
                    }
                    else if (image.Data.GetType() == typeof(byte[]))
                    {
                        headerGroup.AddDataset(datasetName, image.Data as byte[]);
                    }
                    else if (image.Data.GetType() == typeof(bool[]))
                    {
                        headerGroup.AddDataset(datasetName, image.Data as bool[]);
                    }
                }
            }
            return headerGroup;
        }

        /// <summary>
        /// Returns the group name with a leading '/' so it can be appended to a parent path.
        /// </summary>
        private static string GetElectronImagesGroupName(ElectronImageType type)
        {
            switch (type)
            {
                case ElectronImageType.SE:
                    return "/SE";
                case ElectronImageType.BSE:
                    return "/BSE";
                case ElectronImageType.FSE:
                    return "/FSE";
                default:
                    throw new H5NORVOLORException(string.Format("No matching electron images group name found for type {0}", type));
            }
        }
    }
}
