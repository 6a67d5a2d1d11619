namespace ElvoTra.Base
{
    public record ImageSizeMicrons(double Width, double Height);
}
