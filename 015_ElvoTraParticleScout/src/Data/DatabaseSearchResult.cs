/*
 * Immutable pair of a database identifier and a double score named HQI, both set once in the
 * constructor.
 */
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.Data
{
    public class DatabaseSearchResult
    {
        public DatabaseSearchResult(DatabaseIdentifier aID, double aHQI)
        {
            ID = aID;
            HQI = aHQI;
        }

        public DatabaseIdentifier ID { get; }

        public double HQI { get; }
    }
}
