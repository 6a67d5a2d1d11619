/*
 * Reads and writes the per-element EDS map datasets kept in one group below a parent group, with
 * the group name coming from the EdsDataType. Read loads each dataset whole and takes its
 * attributes through one ReadAll call. ReadSelectedElements reads every attribute on its own,
 * falls back to defaults, and loads only the points given by coordinates. PopulateHDF5Group goes
 * the other way, adding one dataset with attributes per EdsMapElement to a group in the HDF5Group
 * tree. For PeakArea and WindowIntegral maps an X-ray Line attribute is added, which shifts the
 * position of every later attribute.
 */
using NORVOLOR.HDF5;
using NORVOLOR.Interop.HDF.HDF5;
using System;
using System.Collections.Generic;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
    internal static class EdsMap
    {
        /// <summary>
        /// Returns null when the group is missing or has no links. Otherwise it returns a list that
        /// leaves out any dataset whose ReadAll fails, so the list can be empty. Each data buffer
        /// holds pixelCount floats.
        /// </summary>
        internal static IReadOnlyList<EdsMapElement> Read(long hdf5FileId, string parentGroupName, EdsDataType groupType, int pixelCount)
        {
            string edsMapsGroup = parentGroupName + groupType.GetXRayImagesGroupName();
            if (!HDF5Group.Exists(hdf5FileId, edsMapsGroup))
            {
                return null;
            }
            IReadOnlyList<string> groupDatasetNames = HDF5Group.GetGroupLinksNames(hdf5FileId, edsMapsGroup);
            if (groupDatasetNames == null || groupDatasetNames.Count == 0)
            {
                return null;
            }
            List<EdsMapElement> edsMaps = new List<EdsMapElement>();
            foreach (string name in groupDatasetNames)
            {
                float[] data = new float[pixelCount];
                int atomicNumber = 0;
                string xrayLine = string.Empty;
                HDF5Dataset dataset = new HDF5Dataset("/" + name, data);
                dataset.AddAttribute("Atomic Number", atomicNumber);
                if (groupType == EdsDataType.PeakArea || groupType == EdsDataType.WindowIntegral)
                {
                    dataset.AddAttribute("X-ray Line", xrayLine);
                }
                float lowerValue = 0.0f;
                float upperValue = 0.0f;
                float gamma = float.NaN;
                byte[] lowerColor = new byte[3];
                byte[] upperColor = new byte[3];
                dataset.AddAttribute("Lower Value", lowerValue);
                dataset.AddAttribute("Upper Value", upperValue);
                dataset.AddAttribute("Lower Color", lowerColor);
                dataset.AddAttribute("Upper Color", upperColor);
                dataset.AddAttribute("Gamma", gamma);
                bool foundAttributes;
                // The dataset name starts with '/', so it is read relative to edsMapsGroup, and
                // data receives the values in place.
                if (dataset.ReadAll(hdf5FileId, edsMapsGroup, out foundAttributes))
                {
                    EdsMapElement map;
                    if (groupType == EdsDataType.PeakArea || groupType == EdsDataType.WindowIntegral)
                    {
                        // When foundAttributes is true the palette colors and gamma are passed on.
                        // Otherwise the shorter constructor is used and the element has no colors
                        // and a null Gamma.
                        if (foundAttributes)
                        {
                            map = new EdsMapElement(name, data, (int)dataset.Attributes[0].Value, dataset.Attributes[1].Value as string, (float)dataset.Attributes[2].Value, (float)dataset.Attributes[3].Value, dataset.Attributes[4].Value as byte[], dataset.Attributes[5].Value as byte[], (float)dataset.Attributes[6].Value);
                        }
                        else
                        {
                            map = new EdsMapElement(name, data, (int)dataset.Attributes[0].Value, dataset.Attributes[1].Value as string, (float)dataset.Attributes[2].Value, (float)dataset.Attributes[3].Value);
                        }
                    }
                    else
                    {
                        if (foundAttributes)
                        {
                            map = new EdsMapElement(name, data, (int)dataset.Attributes[0].Value, (float)dataset.Attributes[1].Value, (float)dataset.Attributes[2].Value, dataset.Attributes[3].Value as byte[], dataset.Attributes[4].Value as byte[], (float)dataset.Attributes[5].Value);
                        }
                        else
                        {
                            map = new EdsMapElement(name, data, (int)dataset.Attributes[0].Value, (float)dataset.Attributes[1].Value, (float)dataset.Attributes[2].Value);
                        }
                    }
                    edsMaps.Add(map);
                }
            }
            return edsMaps;
        }

        /// <summary>
        /// Like Read, returns null for a missing or empty group. Attributes are read one at a time
        /// so that any missing one gets a default: atomic number 0, an empty X-ray line, NaN
        /// bounds, null colors and a null gamma.
        /// </summary>
        internal static IReadOnlyList<EdsMapElement> ReadSelectedElements(long hdf5FileId, string parentGroupName, EdsDataType groupType, int pixelCount, ulong[] coordinates)
        {
            string edsMapsGroup = parentGroupName + groupType.GetXRayImagesGroupName();
            if (!HDF5Group.Exists(hdf5FileId, edsMapsGroup))
            {
                return null;
            }
            IReadOnlyList<string> groupDatasetNames = HDF5Group.GetGroupLinksNames(hdf5FileId, edsMapsGroup);
            if (groupDatasetNames == null || groupDatasetNames.Count == 0)
            {
                return null;
            }
            List<EdsMapElement> edsMaps = new List<EdsMapElement>();
            foreach (string name in groupDatasetNames)
            {
                float[] data = new float[pixelCount];
                int atomicNumber = 0;
                string xrayLine = string.Empty;
                HDF5Dataset dataset = new HDF5Dataset("/" + name, data);
                HDF5Attribute attributeToRead = new HDF5Attribute("Atomic Number", atomicNumber);
                // Attributes are addressed by the full dataset path, which is edsMapsGroup
                // followed by the '/'-prefixed name.
                if (attributeToRead.Read(hdf5FileId, edsMapsGroup + dataset.Name))
                {
                    atomicNumber = (int)attributeToRead.Value;
                }
                if (groupType == EdsDataType.PeakArea || groupType == EdsDataType.WindowIntegral)
                {
                    attributeToRead = new HDF5Attribute("X-ray Line", xrayLine);
                    if (attributeToRead.Read(hdf5FileId, edsMapsGroup + dataset.Name))
                    {
                        xrayLine = attributeToRead.Value as string;
                    }
                }
                float lowerValue = 0.0f;
                float upperValue = 0.0f;
                // Gamma starts at 0 only so the attribute template below has a float type. It
                // becomes null when the attribute cannot be read.
                float? gamma = 0.0f;
                byte[] lowerColor = new byte[3];
                byte[] upperColor = new byte[3];
                attributeToRead = new HDF5Attribute("Lower Value", lowerValue);
                lowerValue = attributeToRead.Read(hdf5FileId, edsMapsGroup + dataset.Name) ? (float)attributeToRead.Value : float.NaN;
                attributeToRead = new HDF5Attribute("Upper Value", upperValue);
                upperValue = attributeToRead.Read(hdf5FileId, edsMapsGroup + dataset.Name) ? (float)attributeToRead.Value : float.NaN;
                attributeToRead = new HDF5Attribute("Lower Color", lowerColor);
                lowerColor = attributeToRead.Read(hdf5FileId, edsMapsGroup + dataset.Name) ? attributeToRead.Value as byte[] : null;
                attributeToRead = new HDF5Attribute("Upper Color", upperColor);
                upperColor = attributeToRead.Read(hdf5FileId, edsMapsGroup + dataset.Name) ? attributeToRead.Value as byte[] : null;
                attributeToRead = new HDF5Attribute("Gamma", gamma.Value);
                if (attributeToRead.Read(hdf5FileId, edsMapsGroup + dataset.Name))
                {
                    gamma = (float)attributeToRead.Value;
                }
                else
                {
                    gamma = null;
                }
                // Reads only the points named by coordinates into data. A dataset that is absent
                // is skipped, but one that exists and fails to read throws.
                if (dataset.ReadSelectedElements(hdf5FileId, edsMapsGroup, coordinates, out bool datasetFound))
                {
                    EdsMapElement map;
                    if (groupType == EdsDataType.PeakArea || groupType == EdsDataType.WindowIntegral)
                    {
                        // The palette constructors are used only when both colors and gamma were
                        // read, because they throw on a null color array or one whose length is
                        // not 3.
                        if (lowerColor == null || upperColor == null || !gamma.HasValue)
                        {
                            map = new EdsMapElement(name, data, atomicNumber, xrayLine, lowerValue, upperValue);
                        }
                        else
                        {
                            map = new EdsMapElement(name, data, atomicNumber, xrayLine, lowerValue, upperValue, lowerColor, upperColor, gamma.Value);
                        }
                    }
                    else
                    {
                        if (lowerColor == null || upperColor == null || !gamma.HasValue)
                        {
                            map = new EdsMapElement(name, data, atomicNumber, lowerValue, upperValue);
                        }
                        else
                        {
                            map = new EdsMapElement(name, data, atomicNumber, lowerValue, upperValue, lowerColor, upperColor, gamma.Value);
                        }
                    }
                    edsMaps.Add(map);
                }
                else if (datasetFound)
                {
                    throw new H5NORVOLORException(edsMapsGroup + dataset.Name + " dataset is present but its data could not be read");
                }
            }
            return edsMaps;
        }

        /// <summary>
        /// Adds the group named after groupType to parentGroup, then adds one dataset per element
        /// to that group and returns it. Elements that are null or lack a name or data are skipped.
        /// </summary>
        internal static HDF5Group PopulateHDF5Group(ref HDF5Group parentGroup, EdsDataType groupType, IEnumerable<EdsMapElement> elements)
        {
            HDF5Group headerGroup = parentGroup.AddGroup(groupType.GetXRayImagesGroupName());
            foreach (EdsMapElement element in elements)
            {
                if (element != null && element.Name != null && element.Data != null)
                {
                    string datasetName;
                    // HDF5 uses '/' to separate path levels, so it is replaced with '-' in the
                    // dataset name; for example "Fe/Ka" becomes "/Fe-Ka".
                    if (element.Name.Contains("/"))
                    {
                        datasetName = "/" + element.Name.Replace('/', '-');
                    }
                    else
                    {
                        datasetName = "/" + element.Name;
                    }
                    HDF5Dataset dataset = headerGroup.AddDataset(datasetName, element.Data);
                    dataset.AddAttribute("Atomic Number", element.AtomicNumber);
                    // The Unit attribute is cps for PeakArea and WindowIntegral, wt% for the
                    // composition types, and left out for any other type.
                    if (groupType == EdsDataType.PeakArea || groupType == EdsDataType.WindowIntegral)
                    {
                        dataset.AddAttribute("X-ray Line", element.XrayLine);
                        dataset.AddAttribute("Unit", "cps");
                    }
                    else if (groupType == EdsDataType.Composition || groupType == EdsDataType.CompositionSigma || groupType == EdsDataType.ApparentConcentration)
                    {
                        dataset.AddAttribute("Unit", "wt%");
                    }
                    dataset.AddAttribute("Lower Value", element.LowerValue);
                    dataset.AddAttribute("Upper Value", element.UpperValue);
                    // Colors and gamma are written only when set, which matches how both read
                    // methods treat them as optional.
                    if (element.LowerColor != null)
                    {
                        dataset.AddAttribute("Lower Color", element.LowerColor);
                    }
                    if (element.UpperColor != null)
                    {
                        dataset.AddAttribute("Upper Color", element.UpperColor);
                    }
                    if (element.Gamma.HasValue)
                    {
                        dataset.AddAttribute("Gamma", element.Gamma.Value);
                    }
                }
            }
            return headerGroup;
        }
    }
}
