using System.Windows.Controls;
using System.Windows.Input;
using ElvoTra.ParticleScout.ImageViewer;

namespace ElvoTra.ParticleScout.FindParticles
{
    /// <summary>
    /// The find-particles screen: the mask and filter steps beside the image with its layers. The image
    /// area tells the viewer its size, clicks and wheel zoom.
    /// </summary>
    public partial class FindParticlesView : UserControl
    {
        public FindParticlesView()
        {
            InitializeComponent();
            ImageLayers.SizeChanged += (s, e) => integratorOrNull()?.SetDisplaySizeInPixel(new ImageSize(e.NewSize.Width, e.NewSize.Height));
            ImageLayers.MouseLeftButtonDown += (s, e) => integratorOrNull()?.SelectPixel(point(e));
            ImageLayers.MouseMove += (s, e) => integratorOrNull()?.CursorPositionChanged(point(e));
            ImageLayers.MouseWheel += (s, e) => integratorOrNull()?.SetZoomFactorAndCenter(e.Delta > 0 ? 1.25 : 0.8, point(e));
        }

        private ViewerIntegrator integratorOrNull() => (DataContext as FindParticlesVM)?.FindParticlesImageViewerVM.DisplayAdaptedImageListVM.Integrator;

        private ImagePoint point(MouseEventArgs e)
        {
            var position = e.GetPosition(ImageLayers);
            return new ImagePoint(position.X, position.Y);
        }
    }
}
