/*
 * Groups the blur filter, the upscale filter and the per-level data sizes into one holder with
 * read-only properties, so the stack calculation receives all three through a single argument.
 */
namespace ElvoTra.Base.GaussStack.DataObjects
{
    public class GaussStackFilters
    {
        public GaussStackFilters(GaussStackFilter aBlurFilter, GaussStackFilter aUpscaleFilter, int[] aSizesOfDownscaledData)
        {
            BlurFilter = aBlurFilter;
            UpscaleFilter = aUpscaleFilter;
            SizesOfDownscaledData = aSizesOfDownscaledData;
        }

        public GaussStackFilter BlurFilter { get; }
        public GaussStackFilter UpscaleFilter { get; }
        public int[] SizesOfDownscaledData { get; }
    }
}
