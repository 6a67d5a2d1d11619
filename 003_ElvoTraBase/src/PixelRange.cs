namespace ElvoTra.Base
{
    /// <summary>
    /// A run of NumPixels consecutive indexes starting at FirstPixelIndex.
    /// </summary>
    public record PixelRange(int FirstPixelIndex, int NumPixels)
    {
        public int LastPixelIndex => FirstPixelIndex + NumPixels - 1;
    }
}
