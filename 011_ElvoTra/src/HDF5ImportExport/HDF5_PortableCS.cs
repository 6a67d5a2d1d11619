/*
 * Reads and writes the optional portable coordinate system as a subgroup of a spectrum's or
 * micrograph's group. The subgroup holds two single-string datasets, the sample holder name and
 * the session GUID as text, plus three double arrays for the position markers. The writer and the
 * reader share the dataset and group names defined in PortableCSInfoWriter, so a rename on one
 * side breaks reading files from the other. A missing subgroup reads back as null, which matches
 * the writer only being called when PortableCSInfo is present.
 */
using System;
using System.Linq;
using HDF.PInvoke;
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
    /// <summary>
    /// Provides reading from HDF5 files
    /// </summary>
    internal static class PortableCSInfoReader
    {
        public static PortableCSInfo Read (HDF5GroupId containingGroup)
        {
            // H5L.exists returns 1 only when the link is there, so a missing subgroup and an error
            // result both give null here instead of an exception.
            if (H5L.exists (containingGroup.ID, PortableCSInfoWriter.PortableCSGroupName) != 1)
            {
                return null;
            }

            // The helper opens the named subgroup and runs ReadPCSGroup inside it.
            return h5oiwtFile.FindGroup_PerformActionInGroup<PortableCSInfo> (containingGroup, PortableCSInfoWriter.PortableCSGroupName,
                pcsGroup => ReadPCSGroup (pcsGroup));
        }

        private static PortableCSInfo ReadPCSGroup (HDF5GroupId portableCSGroup)
        {
            // One variable-length UTF-8 string type serves both string reads, and the using block
            // closes it once both are done.
            using (VariableLengthUTF8StringTypeProvider stringTypeProvider = new VariableLengthUTF8StringTypeProvider ())
            {
                string sampleHolderName;
                string sessionGUID;
                // Single throws InvalidOperationException when a dataset holds zero strings or
                // more than one, and that is turned into the file-format exception below.
                try
                {
                    sampleHolderName = h5oiwtFile.ReadStrings (portableCSGroup, PortableCSInfoWriter.SampleHolderName,
                                                        new DatasetTypeIdProvider (stringTypeProvider.GetTypeId)).Single ();
                    sessionGUID = h5oiwtFile.ReadStrings (portableCSGroup, PortableCSInfoWriter.SessionGuidName,
                                                    new DatasetTypeIdProvider (stringTypeProvider.GetTypeId)).Single ();
                }
                catch (InvalidOperationException)
                {
                    throw new HDF5WITFileException ("Portable CS SampleHolder / Session Guid must be single strings");
                }

                double[] posMarker1 = h5oiwtFile.ReadDataArray<double> (portableCSGroup, PortableCSInfoWriter.PositionMarker1Name);
                double[] posMarker2 = h5oiwtFile.ReadDataArray<double> (portableCSGroup, PortableCSInfoWriter.PositionMarker2Name);
                double[] posMarker3 = h5oiwtFile.ReadDataArray<double> (portableCSGroup, PortableCSInfoWriter.PositionMarker3Name);

                // Each marker must hold exactly three doubles. Example: lengths 3, 3 and 2 fail
                // and report (M1[3], M2[3], M3[2]).
                if (new double[][] { posMarker1, posMarker2, posMarker3 }.Any (a => a.Length != 3))
                {
                    throw new HDF5WITFileException ("Portable CS Marker must be 3 long " +
                        string.Format ("(M1[{0}], M2[{1}], M3[{2}])", posMarker1.Length, posMarker2.Length, posMarker3.Length));
                }

                // new Guid parses the stored text and throws FormatException if the text is not a
                // valid GUID.
                return new PortableCSInfo (posMarker1, posMarker2, posMarker3, new Guid (sessionGUID), sampleHolderName);
            }
        }
    }

    /// <summary>
    /// Provides writing/saving to HDF5 files
    /// </summary>
    public static class PortableCSInfoWriter
    {
        #region c/p, better use global CS but it does not exist yet

        /// <summary>
        /// These names are the on-disk layout of the subgroup and are read back by
        /// PortableCSInfoReader.
        /// </summary>
        internal const string PortableCSGroupName = "Portable Coordinate System";

        internal const string SampleHolderName = "Sample Holder Name";

        internal const string SessionGuidName = "Session GUID";

        internal const string PositionMarker1Name = "Position Marker 1";

        internal const string PositionMarker2Name = "Position Marker 2";

        internal const string PositionMarker3Name = "Position Marker 3";

        #endregion c/p, better use global CS but it does not exist yet

        /// <summary>
        /// Creates the subgroup under aGroupId, then writes the two strings followed by the three
        /// marker arrays. The group creation throws if a subgroup of this name already exists or
        /// cannot be made.
        /// </summary>
        public static void Write (this PortableCSInfo portableCSInfo, HDF5GroupId aGroupId)
        {
            using (HDF5GroupId pcsGroup = H5WW.CreateNewGroup (aGroupId, PortableCSGroupName))
            {
                // The string type is closed before the marker writes, which use the native double
                // type instead.
                using (VariableLengthUTF8StringTypeProvider stringTypeProvider = new VariableLengthUTF8StringTypeProvider ())
                {
                    h5oiwtFile.MakeStringsDatasetAndWrite (pcsGroup, SampleHolderName, new string[] { portableCSInfo.SampleHolderName },
                        new DatasetTypeIdProvider (stringTypeProvider.GetTypeId));
                    h5oiwtFile.MakeStringsDatasetAndWrite (pcsGroup, SessionGuidName, new string[] { portableCSInfo.SessionGUID.ToString () },
                        new DatasetTypeIdProvider (stringTypeProvider.GetTypeId));
                }
                h5oiwtFile.WriteDataArray<double> (pcsGroup, PositionMarker1Name, portableCSInfo.PositionMarker1);
                h5oiwtFile.WriteDataArray<double> (pcsGroup, PositionMarker2Name, portableCSInfo.PositionMarker2);
                h5oiwtFile.WriteDataArray<double> (pcsGroup, PositionMarker3Name, portableCSInfo.PositionMarker3);
            }
        }
    }
}
