/*
 * Pairs a WPF bitmap with a name in an immutable record.
 */
using System.Windows.Media.Imaging;

namespace ElvoTra.Base.ImageAlgorithm
{
    public record BitmapAndName(BitmapSource Bitmap, string Name);
}
