/*
 * Splits database identifiers into three parallel Guid arrays, one per identifier part, and Get
 * rebuilds one identifier from the same position in each array.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.Persistence;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("CB7A9251-95CD-48FD-8C97-8762F0BAA17C")]
    class DatabaseIdentifierTable : ICreateObject<DatabaseIdentifier>
    {
        public DatabaseIdentifierTable()
        {
        }

        /// <summary>
        /// The three arrays end up with idList.Count entries each, in list order, so index i in any
        /// of them belongs to the i-th identifier.
        /// </summary>
        public DatabaseIdentifierTable(List<DatabaseIdentifier> idList)
        {
            DatabaseID = idList.Select(x => x.DatabaseID).ToArray();
            SampleID = idList.Select(x => x.SampleID).ToArray();
            SpectrumID = idList.Select(x => x.SpectrumID).ToArray();
        }

        [ElvoTraSave("B550D517-F082-449A-AABD-1348F0B8D57A")]
        public System.Guid[] DatabaseID;

        [ElvoTraSave("64B59D2E-831E-40F6-950C-9B0E0C6AE041")]
        public System.Guid[] SampleID;

        [ElvoTraSave("387D9B41-2A35-4828-9BAF-2740DAB2F21F")]
        public System.Guid[] SpectrumID;

        public DatabaseIdentifier Get(int index)
        {
            // The parts are copied into a new object, so changing the returned identifier does not
            // alter the stored arrays.
            return new DatabaseIdentifier
            {
                DatabaseID = DatabaseID[index],
                SampleID = SampleID[index],
                SpectrumID = SpectrumID[index]
            };
        }
    }
}
