namespace ElvoTra.Base
{
    public record ImageSizePixel(int Width, int Height)
    {
        /// <summary>
        /// One point, e.g. a single spectrum.
        /// </summary>
        public bool IsSingle => Width == 1 && Height == 1;

        /// <summary>
        /// One line of points, e.g. a series of spectra.
        /// </summary>
        public bool IsSeries => Width > 1 && Height == 1;
    }
}
