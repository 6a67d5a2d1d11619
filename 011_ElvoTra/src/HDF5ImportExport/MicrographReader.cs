/*
 * Opens one micrograph subgroup and rebuilds its Micrograph description from the dataset and its
 * metadata. That metadata is the transformation stack, the optional Caption attribute and the
 * optional portable coordinate system. The dataset and group ids found in the subgroup stay open
 * so that ReadRGBImageLines can later pull pixel lines as hyperslabs, and Dispose closes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HDF.PInvoke;
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
    public sealed class MicrographReader : IMicrographReader
    {
        /// <summary>
        /// provides access to the (H5) group and dataset containing the micrograph
        /// </summary>
        private readonly DatasetAndGroupIds MicrographIds;

        /// <summary>
        /// flag that indicates whether IDiposable.Dispose has been called or not.
        /// </summary>
        private bool disposed = false;

        internal MicrographReader (HDF5Id rootGroup, string groupName)
        {
            // The opened subgroup is only needed to locate the dataset and closes after that.
            // Later calls use the ids held in MicrographIds.
            using (HDF5GroupId micrographGroup = H5WW.OpenExistingGroup (rootGroup, groupName))
            {
                MicrographIds = h5oiwtFile.FindDatasetInGroup (micrographGroup);
                if (MicrographIds == null)
                {
                    throw new Exception ("Group / Dataset of Micrograph " + groupName + " not found");
                }
            }

            List<TransformationBase> transformations = h5oiwtFile.ReadTransformationStack (MicrographIds.GroupId).ToList ();

            SpaceTransformation spaceTransformation = null;
            try
            {
                // Single throws InvalidOperationException when the stack has no
                // SpaceTransformation or more than one, and either case becomes a file-format
                // error.
                spaceTransformation = (SpaceTransformation)transformations.Single (t => t is SpaceTransformation);
            }
            catch (InvalidOperationException)
            {
                throw new HDF5WITFileException ("No Space Transformation found for Micrograph " + groupName);
            }

            // When the Caption attribute is not read back, the group name, such as "Micrograph 0",
            // serves as the caption.
            string imageCaption = h5oiwtFile.ReadUTF8Attribute (MicrographIds.DatasetId, "Caption") ?? groupName;

            PortableCSInfo pCSInfo = PortableCSInfoReader.Read (MicrographIds.GroupId);

            Micrograph = new Micrograph (spaceTransformation, imageCaption, pCSInfo);
        }

        /// <summary>
        /// The flag makes a second Dispose call a no-op, so the ids are closed only once.
        /// </summary>
        public void Dispose ()
        {
            if (!disposed)
            {
                MicrographIds.Dispose ();
            }
            disposed = true;
        }

        public Micrograph Micrograph { get; private set; }

        /// <summary>
        /// Returns nrOfLines rows from the first Z plane as interleaved RGB bytes. Example: SizeX
        /// 100 and 2 lines give 1×2×100×3 = 600 bytes.
        /// </summary>
        public byte[] ReadRGBImageLines (int startLine, int nrOfLines)
        {
            if ((startLine < 0) || (nrOfLines <= 0))
            {
                throw new ArgumentOutOfRangeException ("startLine & nrOfLines must be >(=) 0");
            }
            if (startLine + nrOfLines > Micrograph.ImageTransformation.CubeSize.SizeY)
            {
                throw new ArgumentOutOfRangeException ("startLine + nrOfLines must be <= ImageSize Y");
            }

            using (HDF5DataspaceId thisDataSpace = H5WW.GetDataspace (MicrographIds.DatasetId))
            {
                // The hyperslab starts at row startLine in plane 0 and covers whole rows with all
                // three channels. Its element count sets the length of the array that
                // ReadFromDataset returns.
                H5S.select_hyperslab (thisDataSpace.ID, H5S.seloper_t.SET,
                                      new ulong[] { 0, (ulong)startLine, 0, 0 },
                                      null, new ulong[] { 1, (ulong)nrOfLines, (ulong)Micrograph.ImageTransformation.CubeSize.SizeX, 3 },
                                      null);
                return H5WW.ReadFromDataset<byte> (MicrographIds.DatasetId, thisDataSpace);
            }
        }
    }
}
