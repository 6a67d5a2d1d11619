/*
 * Two parallel arrays: entry i holds the intensity and the flat pixel index of local maximum i, as
 * filled by WatershedArrayInitializer.
 */
namespace ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects
{ 
    public class LocalMaximaIntensitiesWithIndexes
    {
        public LocalMaximaIntensitiesWithIndexes(byte[] localMaximaIntensities, int[] localMaximaIndexes)
        {
            LocalMaximaIntensities = localMaximaIntensities;
            LocalMaximaIndexes = localMaximaIndexes;
        }

        public byte[] LocalMaximaIntensities { get; }
        public int[] LocalMaximaIndexes { get; }
    }
}
