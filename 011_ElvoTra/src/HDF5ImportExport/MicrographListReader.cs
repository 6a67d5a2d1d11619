/*
 * Opens a named micrograph list group and counts its micrograph entries once, when the object is
 * constructed. The count sets the range of valid indices for GetMicrograph. Each returned
 * MicrographReader opens its own subgroup by name, so this reader only needs its list group kept
 * open until Dispose.
 */
using System;
using HDF.PInvoke;
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
    public sealed class MicrographListReader : IMicrographListReader
    {
        private readonly HDF5GroupId GroupId;

        public MicrographListReader (HDF5Id rootGroupId, string groupName)
        {
            GroupId = H5WW.OpenExistingGroup (rootGroupId, groupName);

            NamedGroupCounter groupCounter = new NamedGroupCounter ("Micrograph ");
            ulong startIndex = 0;
            // Walks the group's links in increasing name order, and the counter's callback tallies
            // what it finds. NumberOfMicrographs stays fixed after this.
            H5L.iterate (GroupId.ID, H5.index_t.NAME, H5.iter_order_t.INC,
                ref startIndex, h5oiwtFile.ObjectWithinGroupIterator, groupCounter.GroupCounterFunctionPtr);

            NumberOfMicrographs = groupCounter.FoundGroups;
        }

        public void Dispose ()
        {
            GroupId.Dispose ();
        }

        public IMicrographReader GetMicrograph (int aIndex)
        {
            if ((aIndex < 0) || (aIndex >= NumberOfMicrographs))
            {
                throw new ArgumentOutOfRangeException (string.Format ("aIndex must be >= 0 and < {0}", NumberOfMicrographs));
            }
            // Index 2 maps to the subgroup "Micrograph 2". The writer's sequential numbering from
            // 0 is what makes every index below the count resolve to an existing group.
            string groupName = string.Format ("{0}{1}", MicrographListWriter.MicrographGroupBaseName, aIndex);

            return new MicrographReader (GroupId, groupName);
        }

        public int NumberOfMicrographs { get; private set; }
    }
}
