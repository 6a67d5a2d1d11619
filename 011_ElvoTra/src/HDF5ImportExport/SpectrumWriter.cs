/*
 * Writes one Spectrum into an existing group as a float dataset shaped 1×1×1×N. The transformation
 * stack, the optional attributes and the optional portable coordinate system go alongside it, in
 * the layout SpectrumReader reads back. The dataset and group ids are closed when the using block
 * ends.
 */
using HDF.PInvoke;
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
    public static class SpectrumWriter
    {
        static internal DatasetTypeIdProvider SpectrumTypeIdProvider = new DatasetTypeIdProvider (HDF5DataTypeProvider<float>.HDF5Type);

        /// <summary>
        /// SpectrumReader looks this attribute up by the literal "ExcitationWavelength", so the two
        /// strings must stay equal.
        /// </summary>
        internal const string SpectrumExcitationWavelengthAttributeName = "ExcitationWavelength";

        public static void Write (this Spectrum spectrum, HDF5GroupId groupId)
        {
            using (DatasetAndGroupIds dsIds = h5oiwtFile.MakeDatasetInGroup (groupId, new[] { 1, 1, 1, spectrum.SpectrumData.Length }, SpectrumTypeIdProvider))
            {
                // AllData selects the whole 1×1×1×N dataset, so its N elements match the N-element
                // memory space built from SpectrumData.
                H5WW.WriteToDataset (spectrum.SpectrumData, dsIds.DatasetId, HDF5DataspaceId.AllData);

                // The stack is written with the spectral transformation first and the location
                // second, and the reader picks each one out by type.
                TransformationWriter.WriteTransformationStack (new TransformationBase[] { spectrum.SpectrumTransformation, spectrum.Location }, dsIds.GroupId);

                // Each optional attribute is written only when it has a value, so absent ones are
                // simply missing from the file.
                if (spectrum.Caption != null)
                {
                    h5oiwtFile.AddUTF8StringAttribute (dsIds.DatasetId, "Caption", spectrum.Caption);
                }
                if (spectrum.Unit != null)
                {
                    h5oiwtFile.AddUTF8StringAttribute (dsIds.DatasetId, "Unit", spectrum.Unit);
                }
                if (spectrum.ExcitationWavelength != null)
                {
                    h5oiwtFile.AddAttributeValue (dsIds.DatasetId, SpectrumExcitationWavelengthAttributeName, spectrum.ExcitationWavelength.Value);
                }

                PortableCSInfo pCSInfo = spectrum.PortableCSInfo;
                if (pCSInfo != null)
                {
                    PortableCSInfoWriter.Write (pCSInfo, dsIds.GroupId);
                }
            }
        }
    }
}
