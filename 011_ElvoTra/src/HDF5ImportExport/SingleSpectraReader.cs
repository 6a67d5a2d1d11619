/*
 * Opens a named group of single spectra, counts its "Spectrum " entries at construction, and reads
 * chosen spectra back by index. Each index maps to the subgroup "Spectrum " plus the index. That
 * subgroup is opened only while SpectrumReader.Read runs and is closed right after.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HDF.PInvoke;
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
    public sealed class SingleSpectraReader : ISingleSpectraReader
    {
        private readonly HDF5GroupId GroupId;

        internal SingleSpectraReader (HDF5GroupId rootGroup, string groupName)
        {
            GroupId = H5WW.OpenExistingGroup (rootGroup, groupName);

            NamedGroupCounter groupCounter = new NamedGroupCounter ("Spectrum ");
            ulong startIndex = 0;
            // Links are visited in increasing name order, and the count found here is the fixed
            // upper bound used to check indices in ReadSpectra.
            H5L.iterate (GroupId.ID, H5.index_t.NAME, H5.iter_order_t.INC,
                ref startIndex, h5oiwtFile.ObjectWithinGroupIterator, groupCounter.GroupCounterFunctionPtr);

            NumberOfSpectra = groupCounter.FoundGroups;
        }

        public void Dispose ()
        {
            GroupId.Dispose ();
        }

        public int NumberOfSpectra { get; private set; }

        public IEnumerable<Spectrum> ReadSpectra (IEnumerable<int> indices)
        {
            // All indices are checked before any read, so one bad index fails the whole call with
            // nothing read. An empty sequence passes and gives an empty list.
            if (indices.Any (aI => (aI < 0) || (aI >= NumberOfSpectra)))
            {
                throw new ArgumentOutOfRangeException (string.Format ("all indices must be >= 0 and < {0}", NumberOfSpectra));
            }

            // Index 4 opens the subgroup "Spectrum 4", and a repeated index reads the same
            // spectrum again. ToList runs every read now, while GroupId is still open, and not
            // later when the result is enumerated.
            return indices.Select ((int i) => string.Format ("{0}{1}", "Spectrum ", i))
                          .Select ((string specGroup) =>
                                 DoWithinGroup (GroupId, specGroup, (HDF5GroupId gID) =>
                                 SpectrumReader.Read (gID))).ToList ();
        }

        /// <summary>
        /// Opens groupName under parentGroup, runs the action, and closes the subgroup once the
        /// action returns or throws, so the result must not rely on that handle staying open.
        /// </summary>
        private static ResultType DoWithinGroup<ResultType> (HDF5GroupId parentGroup,
                                                            string groupName,
                                                            Func<HDF5GroupId, ResultType> inGroupAction)
        {
            using (HDF5GroupId specGroup = H5WW.OpenExistingGroup (parentGroup, groupName))
            {
                ResultType returnValue = inGroupAction (specGroup);
                return returnValue;
            }
        }
    }
}
