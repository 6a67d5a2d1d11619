namespace ElvoTra.Base
{
    public record DisplaySizePixel(int Width, int Height);
}
