using System.Windows.Media.Imaging;
using ElvoTra.Base;
using OpenCvSharp;
using OpenCvSharp.Extensions;

namespace ElvoTra.ParticleScout.ImageViewer;

/// <summary>
/// One layer of the viewer: an image already transformed to the display size, shown with its opacity.
/// The image is converted when it is set, since callers dispose the Mat afterwards.
/// </summary>
public class DisplayAdaptedImageVM : VMBase
{
    public DisplayAdaptedImageVM(string name, double opacity)
    {
        Name = name;
        Opacity = opacity;
    }

    public string Name { get; }

    public double Opacity { get; private set; }

    public BitmapSource? Image { get; private set; }

    public void SetOpacity(double opacity)
    {
        Opacity = opacity;
        Changed(nameof(Opacity));
    }

    public void SetImage(Mat? imageOrNull)
    {
        BitmapSource? image = imageOrNull == null || imageOrNull.Empty() ? null : imageOrNull.ToBitmapSource();
        image?.Freeze();
        Image = image;
        Changed(nameof(Image));
    }
}
