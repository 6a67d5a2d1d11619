/*
 * Holds two arrays indexed by local-maximum number: the master region each maximum resolves to,
 * and that master's peak intensity. WatershedAlgorithm.CreateIndexesLookUpTables builds them.
 */
namespace ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects
{ 
    public class IndexesLookUpTable
    {
        public int[] LUNewRegionIndexes { get; private set; }
        public int[] LULocalMaximaIntensities { get; private set; }

        public IndexesLookUpTable(int[] aLUNewRegionIndexes, int[] aLULocalMaximaIntensities)
        {
            this.LUNewRegionIndexes = aLUNewRegionIndexes;
            this.LULocalMaximaIntensities = aLULocalMaximaIntensities;
        }
    }
}
