namespace ElvoTra.Base
{
    public record ImageSizePixel(int Width, int Height);
}
