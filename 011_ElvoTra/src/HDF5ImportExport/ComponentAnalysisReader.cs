using System;
using System.Collections.Generic;
using System.Linq;
using HDF.PInvoke;
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
    /// <summary>
    /// Reader for ComponentAnalysis
    /// </summary>
    public sealed class ComponentAnalysisReader : IComponentAnalysisReader, IDisposable
    {
        private readonly HDF5GroupId GroupId;
        private readonly DatasetAndGroupIds SpectraIds;
        private readonly DatasetAndGroupIds CubesIds;
        private bool disposed;

        /// <summary>
        /// Get ComponentAnalysis from a rootGroup in HDF5-file.
        /// </summary>
        internal ComponentAnalysisReader(HDF5GroupId rootGroup, string groupName)
        {
            // The group handle is opened first because both sub-group lookups below search inside
            // it.
            GroupId = H5WW.OpenExistingGroup(rootGroup, groupName);
            SpectraIds = FindSpectraHeaderAndDataset(GroupId);
            CubesIds = FindCubesHeaderAndDataset(GroupId);

            // A component analysis needs at least spectra or weight cubes; either one alone is
            // accepted.
            if(SpectraIds == null && CubesIds == null)
            {
                throw new System.Exception("No Spectra- and Cubes-Group found in " + groupName);
            }

            IEnumerable<TransformationBase> componentSpectraTransformations = null;
            IEnumerable<TransformationBase> componentCubesTransformations = null;
            double? spectraExcitationWavelength = null;

            if (SpectraIds != null)
            {
                componentSpectraTransformations = h5oiwtFile.ReadTransformationStack(SpectraIds.GroupId);
                spectraExcitationWavelength = h5oiwtFile.ReadAttributeValue<double>(SpectraIds.DatasetId, "ExcitationWavelength");
            }

            PortableCSInfo pcsInfo = null;
            if (CubesIds != null)
            {
                componentCubesTransformations = h5oiwtFile.ReadTransformationStack(CubesIds.GroupId);
                pcsInfo = PortableCSInfoReader.Read(CubesIds.GroupId);
            }
            
            // Either transformation stack may be null here, depending on which groups were found.
            ComponentAnalysis = MakeComponentAnalysisFromTransformations(
                componentSpectraTransformations,
                componentCubesTransformations,
                spectraExcitationWavelength,
                pcsInfo);
        }

        /// <summary>
        /// Dispose of class and release all resources
        /// </summary>
        public void Dispose()
        {
            // Dispose can be called more than once; only the first call releases the handles.
            // Sub-handles are released before the parent group.
            if (!disposed)
            {
                SpectraIds?.Dispose();
                CubesIds?.Dispose();
                GroupId.Dispose();
            }

            disposed = true;
        }

        /// <summary>
        /// Read a spectrum of a component from the file
        /// </summary>
        /// <param name="componentIndex">Index of component to read from</param>
        /// <returns>Spectrum of component at componentIndex</returns>
        public float[] ReadComponentSpectrum(int componentIndex)
        {
            ComponentAnalysisHelper.ThrowWhenComponentIndexDoesNotMatch(ComponentAnalysis, componentIndex);
            // SpectraInfo is null when the file has no usable spectra; the null-conditional check
            // reports that as "No spectra" instead of a NullReferenceException.
            var sT = ComponentAnalysis.SpectraInfo?.Trans;

            if (sT == null)
            {
                throw new Exception("No spectra in Component Analysis");
            }

            using (var dataspace = H5WW.GetDataspace(SpectraIds.DatasetId))
            {
                // Selects one row of the 2D dataset [component, spectrum entry]. For example,
                // component 2 with 1024 entries reads start (2,0) and count (1,1024).
                H5S.select_hyperslab(
                    dataspace.ID,
                    H5S.seloper_t.SET,
                    new ulong[] { (ulong)componentIndex, 0 },
                    null,
                    new ulong[] { 1, (ulong)sT.DimensionSizes[0] },
                    null);


                return H5WW.ReadFromDataset<float>(SpectraIds.DatasetId, dataspace);
            }
        }

        /// <summary>
        /// Read lines of a cube of a component from the file. Lines are always in x-direction. Nr of Lines and Z must not exceed bounds (!) of Cube. 
        /// </summary>
        /// <param name="componentIndex">Index of component to read from</param>
        /// <param name="startLine">Index of line to start from</param>
        /// <param name="nrOfLines">The number of lines to read</param>
        /// <param name="z">The z- index of the plane</param>
        /// <returns>Lines of cube of a component at componentIndex</returns>
        public float[] ReadComponentCubeLines(int componentIndex, int startLine, int nrOfLines, int z)
        {
            ComponentAnalysisHelper.ThrowWhenComponentIndexDoesNotMatch(ComponentAnalysis, componentIndex);
            var cT = ComponentAnalysis.CubeTrans;

            if (cT == null)
            {
                throw new Exception("No cubes in Component Analysis");
            }

            // Bounds are checked before the read because the hyperslab itself is not range-checked
            // here.
            ComponentAnalysisHelper.ThrowWhenCubeParametersDontMatch(cT.CubeSize, startLine, nrOfLines, z, null);
            using (var dataspace = H5WW.GetDataspace(CubesIds.DatasetId))
            {
                // The dataset is laid out as [component, z, line, x]. Full x rows are read, so the
                // result has nrOfLines * SizeX floats, with each line stored one after another.
                H5S.select_hyperslab(
                    dataspace.ID,
                    H5S.seloper_t.SET,
                    new ulong[] { (ulong)componentIndex, (ulong)z, (ulong)startLine, 0 },
                    null,
                    new ulong[] { 1, 1, (ulong)nrOfLines, (ulong)cT.CubeSize.SizeX },
                    null);


                return H5WW.ReadFromDataset<float>(CubesIds.DatasetId, dataspace);
            }
        }

        /// <summary>
        /// Find the Dataset in HDF5-group "Basis Spectra" and return a class of its id's and its atributes as ReadHeader
        /// </summary>
        /// <param name="rootNode">Node to start searching in</param>
        /// <returns>id's and attributes of found dataset</returns>
        private static DatasetAndGroupIds FindSpectraHeaderAndDataset(HDF5Id rootNode)
        {
            using (var basisSpectraGroup = H5WW.OpenExistingGroup(rootNode, "Basis Spectra"))
            {
                return h5oiwtFile.FindDatasetInGroup(basisSpectraGroup);
            }
        }

        /// <summary>
        /// Find the Dataset in HDF5-group "Weight Factors" and return a class of its id's and its atributes as ReadHeader
        /// </summary>
        /// <param name="rootNode">Node to start searching in</param>
        /// <returns>id's and attributes of found dataset</returns>
        private static DatasetAndGroupIds FindCubesHeaderAndDataset(HDF5Id rootNode)
        {
            using (var weightFactorsGroup = H5WW.OpenExistingGroup(rootNode, "Weight Factors"))
            {
                return h5oiwtFile.FindDatasetInGroup(weightFactorsGroup);
            }
        }

        /// <summary>
        /// Creates a ComponentAnalysis from given transformations
        /// </summary>
        /// <param name="componentSpectraTransformations">Transformations of spectral dataset</param>
        /// <param name="componentCubesTransformations">Transformations of cubic dataset</param>
        /// <param name="spectraExcitationWavelength">Optional excitation wavelength</param>
        /// <param name="pcsInfo">Optional pcsInfo for dataset</param>
        /// <returns>Newly created ComponentAnalysis object</returns>
        private static ComponentAnalysis MakeComponentAnalysisFromTransformations(
            IEnumerable<TransformationBase> componentSpectraTransformations,
            IEnumerable<TransformationBase> componentCubesTransformations,
            double? spectraExcitationWavelength,
            PortableCSInfo pcsInfo)
        {
            // Single throws if a stack holds no item, spectrum or space transformation, or holds
            // more than one of the same kind. The `as` cast then cannot return null on a non-empty
            // stack.
            var cCompItemsTrafo = componentSpectraTransformations?.Single(t => t is ItemsTransformation) as ItemsTransformation;
            var cCompSpecTrafo = componentSpectraTransformations?.Single(t => t is SpectrumTransformation) as SpectrumTransformation;
            var cCompsItemsTrafo = componentCubesTransformations?.Single(t => t is ItemsTransformation) as ItemsTransformation;
            var cCompsSpaceTrafo = componentCubesTransformations?.Single(t => t is SpaceTransformation) as SpaceTransformation;

            // Uses the smaller component count when both datasets exist, so no index goes past
            // either list; for example, 5 spectra and 4 cubes give 4 components. The constructor
            // guarantees at least one stack exists, so Min never sees an empty sequence.
            var nrCompsInFile = new[] { cCompItemsTrafo, cCompsItemsTrafo }.Where(t => t != null).Min(t => t.DimensionSizes[0]);
            var names = new string[nrCompsInFile];

            ComponentSpectraInfo componentSpectraInfo = null;
            ComponentSpectrum[] spectra = null;
            if (cCompItemsTrafo != null && cCompSpecTrafo != null)
            {
                componentSpectraInfo = new ComponentSpectraInfo(cCompSpecTrafo, spectraExcitationWavelength);
                spectra = new ComponentSpectrum[nrCompsInFile];
                for (var s = 0; s < nrCompsInFile; s++)
                {
                    spectra[s] = new ComponentSpectrum(cCompItemsTrafo.ItemUnits[s]);
                    names[s] = cCompItemsTrafo.ItemCaptions[s];
                }
            }

            ComponentCube[] cubes = null;
            // When both blocks run, cube captions overwrite spectrum captions for the same index.
            if (cCompsItemsTrafo != null && cCompsSpaceTrafo != null)
            {
                cubes = new ComponentCube[nrCompsInFile];
                for (var c = 0; c < nrCompsInFile; c++)
                {
                    cubes[c] = new ComponentCube(cCompsItemsTrafo.ItemUnits[c]);
                    names[c] = cCompsItemsTrafo.ItemCaptions[c];
                }
            }

            // Each component gets its name plus its spectrum and cube, either of which is null
            // when that part is absent.
            var components = Enumerable.Range(0, nrCompsInFile).Select(i => new Component(names[i], spectra?[i], cubes?[i])).ToArray();

            return new ComponentAnalysis(components, cCompsSpaceTrafo, componentSpectraInfo, pcsInfo);
        }

        /// <summary>
        /// Public Getter for ComponentAnalysis object
        /// </summary>
        public ComponentAnalysis ComponentAnalysis { get; }
    }
}
