/*
 * Supplies sample content for the XAML designer: a 1024 by 127 bitmap with one red diagonal line,
 * three example analysis texts and a five-point spectrum. All of it is set through the inherited
 * properties, so the designer shows populated bindings.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ElvoTra.Base;

namespace ElvoTra.SpectroscopyClient.CCDCameraImage
{
    internal class DummyCCDCameraImageVM : CCDCameraImageVM
    {
        /// <summary>
        /// For debugging in the xaml-designer only
        /// </summary>
        public DummyCCDCameraImageVM()
        {
            int width = 1024;
            int height = 127;

            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();

            drawingContext.DrawLine(new Pen(Brushes.Red, 1), new Point(0, 0), new Point(width, height));
            // Render below uses the visual's content, which the drawing context commits only when
            // it is closed.
            drawingContext.Close();

            AnalyzeVM.AnalyzeMiddlePointString = "Middle Point 423";
            AnalyzeVM.AnalyzeNumPointsString = "4240 Points";
            AnalyzeVM.AnalyzeYMinMaxString = "Min/Max: 423/3239";

            RenderTargetBitmap renderBitmap = new RenderTargetBitmap(
                width, height,
                96, 96,
                PixelFormats.Pbgra32);
            renderBitmap.Render(drawingVisual);

            CCDCameraImageBitmap = renderBitmap;

            RamanData.Spectrum = new SpectrumWithCaption(new float[]{2, 7, 3, 9, 5}, new double[]{1, 2, 3, 4, 5});
        }
    }
}
