using System.Windows;
using ElvoTra.Base.CommonTypes;

namespace ElvoTra.Base.ImageAlgorithm.ImageViewer
{
    /// <summary>
    /// Records compare by value, so equal fields mean equal regions.
    /// </summary>
    public record ROI3PointsAndDisplaySize(ROI3Points ROI, DisplaySizePixel DisplaySize);
    public record ROI3Points(RealPositionXY LT, RealPositionXY LB, RealPositionXY RB);
    public record ROIAndDisplaySize(ROI ROI, DisplaySizePixel DisplaySize);
}
