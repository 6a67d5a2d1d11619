/*
 * Creates the dataset for one micrograph in a given group and writes its Caption attribute,
 * transformation stack and optional portable coordinate system at construction. The dataset is a
 * byte array shaped Z×Y×X×3, and its ids stay open so WriteRGBImageLines can fill it row block by
 * row block until Dispose closes them. MicrographReader reads the same layout back.
 */
using System;
using System.Collections.Generic;
using HDF.PInvoke;
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
    public sealed class MicrographWriter : IMicrographWriter
    {
        /// <summary>
        /// The image dataset always uses the native unsigned 8-bit type, one byte per colour
        /// channel.
        /// </summary>
        private static readonly DatasetTypeIdProvider dataTypeProvider = new DatasetTypeIdProvider (HDF5DataTypeProvider<byte>.HDF5Type);

        private readonly Micrograph micrograph;

        /// <summary>
        /// provides access to the (H5) group and dataset containing the micrograph
        /// </summary>
        private readonly DatasetAndGroupIds MicrographIds;

        /// <summary>
        /// flag that indicates whether IDiposable.Dispose has been called or not.
        /// </summary>
        private bool disposed = false;

        internal MicrographWriter (Micrograph image, HDF5GroupId rootId)
        {
            micrograph = image;

            // The shape is ordered SizeZ, SizeY, SizeX, then 3 colour channels, which is the order
            // the hyperslab start and count arrays below index.
            MicrographIds = h5oiwtFile.MakeDatasetInGroup (rootId,
                new int[] { 
                    micrograph.ImageTransformation.CubeSize.SizeZ,
                    micrograph.ImageTransformation.CubeSize.SizeY,
                    micrograph.ImageTransformation.CubeSize.SizeX,
                    3 },
                dataTypeProvider);
            h5oiwtFile.AddUTF8StringAttribute (MicrographIds.DatasetId, "Caption", micrograph.ImageCaption);
            // The stack is written with the RGB colour transformation first and the image
            // transformation second.
            TransformationWriter.WriteTransformationStack (new List<TransformationBase> ()
            {
                 new ColorTransformationRGB(),
                 micrograph.ImageTransformation,
            }, MicrographIds.GroupId);

            PortableCSInfo pCSInfo = image.PortableCSInfo;

            // Without portable coordinate system info the constructor stops here, and no such
            // subgroup is written.
            if (pCSInfo == null)
            {
                return;
            }
            PortableCSInfoWriter.Write (pCSInfo, MicrographIds.GroupId);
        }

        public void Dispose ()
        {
            if (!disposed)
            {
                if (MicrographIds != null)
                {
                    MicrographIds.Dispose ();
                }
            }
            disposed = true;
        }

        /// <summary>
        /// Writes nrOfLines full rows starting at startLine into the first Z plane. The byte array
        /// must hold interleaved RGB values for those rows, for example 600 bytes for 2 rows of
        /// width 100.
        /// </summary>
        public void WriteRGBImageLines (int startLine, int nrOfLines, byte[] rgbData)
        {
            if ((startLine < 0) || (nrOfLines <= 0))
            {
                throw new ArgumentOutOfRangeException ("startLine & nrOfLines must be >(=) 0");
            }
            if (startLine + nrOfLines > micrograph.ImageTransformation.CubeSize.SizeY)
            {
                throw new ArgumentOutOfRangeException ("startLine + nrOfLines must be <= bitmapSize Y");
            }
            // The row count is derived from the data length as length / 3 / SizeX. For example,
            // 600 bytes with SizeX 100 gives 600 / 3 / 100 = 2 rows.
            if ((rgbData.Length / 3) / micrograph.ImageTransformation.CubeSize.SizeX != nrOfLines)
            {
                throw new ArgumentOutOfRangeException ("invalid data length");
            }

            using (HDF5DataspaceId thisDataSpace = H5WW.GetDataspace (MicrographIds.DatasetId))
            {
                // The selected block has 1×nrOfLines×SizeX×3 elements, and WriteToDataset needs
                // that count to match rgbData.Length.
                H5S.select_hyperslab (thisDataSpace.ID, H5S.seloper_t.SET,
                                      new ulong[] { 0, (ulong)startLine, 0, 0 },
                                      null, new ulong[] { 1, (ulong)nrOfLines, (ulong)micrograph.ImageTransformation.CubeSize.SizeX, 3 },
                                      null);
                // T is inferred as byte, so the default type lookup picks the native unsigned
                // 8-bit type that matches the dataset.
                H5WW.WriteToDataset (rgbData, MicrographIds.DatasetId, thisDataSpace);
            }
        }
    }
}
