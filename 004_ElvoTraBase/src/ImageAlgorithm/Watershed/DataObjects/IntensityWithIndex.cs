/*
 * Immutable pair of a region index and that region's intensity, used when collecting neighbor
 * regions during flooding.
 */
namespace ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects
{ 
    public class IntensityWithIndex
    {
        public IntensityWithIndex(int aIndex, byte aIntensity)
        {
            Index = aIndex;
            Intensity = aIntensity;
        }

        public int Index { get; }
        public byte Intensity { get; }
    }
}
