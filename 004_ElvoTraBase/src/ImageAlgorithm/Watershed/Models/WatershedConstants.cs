namespace ElvoTra.Base.ImageAlgorithm.Watershed.Models
{
    public static class WatershedConstants
    {
        /// <summary>
        /// Marks a pixel that belongs to no region yet, and a merge link that is a root.
        /// </summary>
        public const int PIXEL_VALUE_IF_PIXEL_IS_UNFLOODED = -1;
    }
}
