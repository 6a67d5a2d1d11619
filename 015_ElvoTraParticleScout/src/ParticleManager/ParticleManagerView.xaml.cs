/*
 * Forwards resize, click, move and wheel events from the image area to the viewer integrator found
 * through the DataContext. Events are dropped when no integrator is reached.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ElvoTra.ParticleScout.ImageViewer;

namespace ElvoTra.ParticleScout.ParticleManager
{
	public partial class ParticleManagerView : UserControl
	{
		public ParticleManagerView()
		{
			InitializeComponent();
			// The image area tells the viewer its size, clicks (which select the particle) and wheel zoom.
			ImageLayers.SizeChanged += (s, e) => integratorOrNull()?.SetDisplaySizeInPixel(new ImageSize(e.NewSize.Width, e.NewSize.Height));
			ImageLayers.MouseLeftButtonDown += (s, e) => integratorOrNull()?.SelectPixel(point(e));
			ImageLayers.MouseMove += (s, e) => integratorOrNull()?.CursorPositionChanged(point(e));
			// Zooming in by 1.25 and out by 0.8 are inverses, so one notch each way returns to the
			// same zoom; a zero delta counts as zoom out.
			ImageLayers.MouseWheel += (s, e) => integratorOrNull()?.SetZoomFactorAndCenter(e.Delta > 0 ? 1.25 : 0.8, point(e));
		}

		/// <summary>
		/// Yields null when the DataContext is not a ParticleManagerVM or its viewer VM is unset.
		/// </summary>
		private ViewerIntegrator integratorOrNull() => (DataContext as ParticleManagerVM)?.ParticleManagerViewerVM?.DisplayAdaptedImageListVM.Integrator;

		private ImagePoint point(MouseEventArgs e)
		{
			// Measured relative to ImageLayers, the same element whose size SizeChanged reports.
			var position = e.GetPosition(ImageLayers);
			return new ImagePoint(position.X, position.Y);
		}
	}
}
