/*
 * A pixel position as column X and row Y, compared by value.
 */
namespace ElvoTra.Base
{
    public record PixelIndex(int X, int Y);
}
