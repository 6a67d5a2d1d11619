using System.Collections.ObjectModel;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.ImageViewer;

/// <summary>
/// The layers of one viewer, bottom first; the view reports its size, clicks, cursor, zoom and drags
/// to the integrator.
/// </summary>
public class DisplayAdaptedImageListVM : VMBase
{
    public DisplayAdaptedImageListVM(ViewerIntegrator integrator)
    {
        Integrator = integrator;
    }

    public ViewerIntegrator Integrator { get; }

    public ObservableCollection<DisplayAdaptedImageVM> Layers { get; } = new();

    public void AddViewerVM(DisplayAdaptedImageVM layer)
    {
        Layers.Add(layer);
    }
}
