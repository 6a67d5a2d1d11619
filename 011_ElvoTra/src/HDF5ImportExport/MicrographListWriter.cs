/*
 * Writes micrographs into a list group, giving each one its own subgroup named "Micrograph "
 * followed by a running number that starts at 0. Group creation and disposal of the list group
 * come from DataElementWriter. The returned MicrographWriter creates the image dataset and
 * metadata in the new subgroup and is then used to write the pixel lines.
 */
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
    public sealed class MicrographListWriter : DataElementWriter, IMicrographListWriter
    {
        internal const string MicrographListTypeName = "Micrographs";
        internal const string MicrographListGroupName = "Micrographs";

        internal const string MicrographGroupBaseName = "Micrograph ";

        /// <summary>
        /// this is the group number used by the next micrograph written
        /// </summary>
        private int nextMicrographNumber;

        #region construction etc.

        public MicrographListWriter (HDF5GroupId groupId)
            : base (MicrographListTypeName, MicrographListGroupName, groupId)
        {
        }

        #endregion construction etc.

        #region disposing

        public override void Dispose ()
        {
            base.Dispose ();
        }

        #endregion disposing

        public IMicrographWriter AddMicrograph (Micrograph aMicrograph)
        {
            string aNewMicrographGroupName = string.Format ("{0}{1}", MicrographGroupBaseName, nextMicrographNumber);

            // The subgroup handle closes when this using block ends, so the MicrographWriter must
            // keep its own ids and must not depend on newMicrographGroupId afterwards.
            using (HDF5GroupId newMicrographGroupId = H5WW.CreateNewGroup (DataElementGroupID, aNewMicrographGroupName))
            {
                MicrographWriter thisMicrographWriter = new MicrographWriter (aMicrograph, newMicrographGroupId);

                nextMicrographNumber++;

                return thisMicrographWriter;
            }
        }
    }
}
