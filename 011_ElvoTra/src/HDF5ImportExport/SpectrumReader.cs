/*
 * Rebuilds one Spectrum from a spectrum subgroup. The stored data is read as floats and checked
 * against the spectral transformation's size. The space and spectral transformations come from the
 * transformation stack, and the Caption, Unit and ExcitationWavelength attributes and the portable
 * coordinate system are all optional. The dataset and group ids found in the subgroup are closed
 * in finally once reading ends, whether it succeeds or throws.
 */
using System;
using System.Linq;
using HDF.PInvoke;
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
    public static class SpectrumReader
    {
        internal static Spectrum Read (HDF5GroupId aGroupId)
        {
            DatasetAndGroupIds spectrumIds = h5oiwtFile.FindDatasetInGroup (aGroupId);
            if (spectrumIds == null)
            {
                throw new Exception ("Group / Dataset of Spectrum not found");
            }

            try
            {
                var transformations = h5oiwtFile.ReadTransformationStack (spectrumIds.GroupId);
                SpaceTransformation spaceTransformation;
                SpectrumTransformation specTransformation;
                try
                {
                    // Single requires exactly one transformation of each kind, and a missing or
                    // repeated one becomes a file-format error.
                    spaceTransformation =
                       transformations.Single (t => t is SpaceTransformation) as SpaceTransformation;
                    specTransformation =
                       transformations.Single (t => t is SpectrumTransformation) as SpectrumTransformation;
                }
                catch (InvalidOperationException)
                {
                    throw new HDF5WITFileException ("Spectrum space / spectral Transformations not found");
                }

                float[] spectrumData;

                using (HDF5DataspaceId fileDataspace = H5WW.GetDataspace (spectrumIds.DatasetId))
                {
                    // The fresh dataspace selects the whole dataset, so every stored value is
                    // read.
                    spectrumData = H5WW.ReadFromDataset<float> (spectrumIds.DatasetId, fileDataspace);

                    // Example: a SpectrumSize of 1024 with 1000 stored values fails and reports
                    // both numbers.
                    if (spectrumData.Length != specTransformation.SpectrumSize)
                    {
                        throw new HDF5WITFileException (string.Format ("Spectrum must be {0} long", specTransformation.SpectrumSize) +
                            string.Format ("(is {0})", spectrumData.Length));
                    }
                }

                string caption = h5oiwtFile.ReadUTF8Attribute (spectrumIds.DatasetId, "Caption");
                string unit = h5oiwtFile.ReadUTF8Attribute (spectrumIds.DatasetId, "Unit");
                // A nullable double, so an absent wavelength can come back as null.
                double? excitationWavelength = h5oiwtFile.ReadAttributeValue<double> (spectrumIds.DatasetId, "ExcitationWavelength");

                PortableCSInfo pCSInfo = PortableCSInfoReader.Read (spectrumIds.GroupId);

                return new Spectrum (spectrumData, spaceTransformation, specTransformation, caption, unit, excitationWavelength, pCSInfo);
            }
            finally
            {
                spectrumIds.Dispose ();
            }
        }
    }
}
