/*
 * Connects the display to the image math for one viewer. It holds the image size, display size,
 * zoom state and last cursor position, and recomputes the image-to-display transformation from
 * them on every use instead of caching it. Display-pixel input such as clicks, cursor moves, zoom
 * requests and drags is mapped back to image pixels through the inverse matrix, and the results
 * are reported as events. SetImageSize and SetDisplaySizeInPixel must both receive positive sizes
 * first; until then the input handlers return without effect. Image layers are kept in a list
 * whose positions serve as layer IDs.
 */
using System.Collections.Generic;

namespace ElvoTra.ParticleScout.ImageViewer;

using System;
using OpenCvSharp;

public class ViewerIntegrator
{
    /// <summary>
    /// Null until SetImageSize is called, and it can be set back to null.
    /// </summary>
    private ImageSize? originalImageSizeOrNull;
    /// <summary>
    /// Starts as 0x0, which the validity check rejects, so nothing is transformed before a positive
    /// display size is set.
    /// </summary>
    private ImageSize displaySizeOrNull = new(0, 0);
    private readonly string instanceName;
    /// <summary>
    /// Centered at full view, the same value that Zoomer.GetDefaultZoomParameters returns.
    /// </summary>
    private ZoomerParameter zoomerParameter = new(new RelativePosition(0.5, 0.5), 1);
    /// <summary>
    /// The cursor is stored in display pixels so that zoom changes can report its new image
    /// position without any mouse movement.
    /// </summary>
    private ImagePoint? lastCursorPositionOrNull;
    /// <summary>
    /// A layer ID is the position of the layer in this list; the list is only appended to, so the
    /// IDs stay valid.
    /// </summary>
    private readonly List<DisplayAdaptedImageVM> imageWithVMList = new();

    public DisplayAdaptedImageListVM VM { get; }

    public ViewerIntegrator(string instanceName)
    {
        VM = new DisplayAdaptedImageListVM(this);
        this.instanceName = instanceName;
    }

    public event Action<ImagePoint>? OnSelectedPixelChanged;
    public event Action<ImagePoint>? OnCursorPositionChanged;
    public event Action<double>? OnZoomFactorChanged;
    public event Action? OnTransformationChanged;

    private void transformationChanged()
    {
        OnTransformationChanged?.Invoke();
    }

    private void zoomFactorChanged()
    {
        OnZoomFactorChanged?.Invoke(this.zoomerParameter.ZoomFactor);
    }

    public void SetOpacity(int layer, double opacity)
    {
        // The layer must come from AddLayer; any other index makes the list indexer throw
        // ArgumentOutOfRangeException.
        imageWithVMList[layer].SetOpacity(opacity);
    }

    public int AddLayer(string name, double opacity)
    {
        DisplayAdaptedImageVM viewerImageWithViewModel = new(name, opacity);
        VM.AddViewerVM(viewerImageWithViewModel);
        imageWithVMList.Add(viewerImageWithViewModel);
        // The first layer gets 0, the second 1, and so on.
        return imageWithVMList.Count - 1;
    }

    public void UpdateLayer(int layerID, Mat? imageOrNull)
    {
        imageWithVMList[layerID].SetImage(imageOrNull);
    }

    public void SetDisplaySizeInPixel(ImageSize aDisplaySize)
    {
        displaySizeOrNull = aDisplaySize;
        // Listeners must fetch the new transformation themselves, for example through
        // GetTransformationOrNull.
        transformationChanged();
    }

    public void SelectPixel(ImagePoint aDisplayPixel)
    {
        if (!AreImageSizeAndDisplaySizeValid())
            return;
        
        // The inverse matrix turns a display pixel into source-image pixel coordinates.
        ImagePoint point = Transformator.TransformPoint(aDisplayPixel, this.getTransformationParameter().TransformationMatrixInverse);
        OnSelectedPixelChanged?.Invoke(point);
    }

    public void CursorPositionChanged(ImagePoint aDisplayPixel)
    {
        if (!AreImageSizeAndDisplaySizeValid())
        {
            // The position is cleared so that a later zoom does not re-send a stale position.
            this.lastCursorPositionOrNull = null; 
            return;
        }
        
        this.lastCursorPositionOrNull = aDisplayPixel;
        this.sendCursorPosition();
    }

    private void sendCursorPosition()
    {
        if (this.lastCursorPositionOrNull == null)
            return;

        // This is checked again because the method also runs after zoom changes, when the sizes
        // may differ from those at the time the position was stored.
        if (!AreImageSizeAndDisplaySizeValid())
            return;

        ImagePoint point = Transformator.TransformPoint(this.lastCursorPositionOrNull, this.getTransformationParameter().TransformationMatrixInverse);
        OnCursorPositionChanged?.Invoke(point);
    }

    public void ResetZoom()
    {
        this.zoomerParameter = Zoomer.GetDefaultZoomParameters();
        this.zoomFactorChanged();
        this.transformationChanged();
        this.sendCursorPosition();
    }
    
    public void SetZoomFactorAndCenter(double zoomFactorMultiplicator, ImagePoint displayZoomPosition)
    {
        if (!AreImageSizeAndDisplaySizeValid())
            return;
        
        // The current inverse, taken before the zoom change, locates the image point under
        // displayZoomPosition; Zoomer keeps that point under the cursor.
        ZoomerParameter parameter = Zoomer.ChangeZoomFactorOnDisplayPosition(
            this.getTransformationParameter().TransformationMatrixInverse, 
            zoomFactorMultiplicator,
            this.zoomerParameter.ZoomFactor, 
            displayZoomPosition, 
            displaySizeOrNull, 
            this.originalImageSizeOrNull);

        // Clamping limits the factor to 1..1000 and keeps the center where the zoomed cut fits
        // inside the image.
        this.zoomerParameter = Zoomer.GetZoomerParameterInRange(parameter);
        this.zoomFactorChanged();
        this.transformationChanged();
        this.sendCursorPosition();
    }

    public void ShiftZoomCenter(ImagePoint lastDisplayPosition, ImagePoint currentDisplayPosition)
    {
        if (!AreImageSizeAndDisplaySizeValid())
            return;
            
        Distance distanceInDisplay = new Distance(currentDisplayPosition, lastDisplayPosition);
        // The display drag becomes an image-pixel delta and then a fraction of the image size, by
        // which the zoom center moves.
        Distance distanceInRelativeImages = Transformator.TransformDistance(distanceInDisplay, this.getTransformationParameter().TransformationMatrixInverse);
        
        RelativePosition relativeDistance = Transformator.ConvertPointToRelativePoint(new ImagePoint(distanceInRelativeImages.DeltaX, distanceInRelativeImages.DeltaY), this.originalImageSizeOrNull);
        this.zoomerParameter = Zoomer.ShiftZoomCenter(this.zoomerParameter, relativeDistance);
        this.zoomerParameter = Zoomer.GetZoomerParameterInRange(this.zoomerParameter);
        this.transformationChanged();
    }

    public ImageViewerDisplaySettings? GetDisplaySettingsOrNull()
    {
        Transformation? transformationOrNull = GetTransformationOrNull();
        // A null transformation already covers invalid sizes; the display-size check is kept as a
        // separate condition.
        if (this.displaySizeOrNull == null || transformationOrNull == null)
            return null;
        
        return new ImageViewerDisplaySettings(this.displaySizeOrNull, transformationOrNull);
    }

    public Transformation? GetTransformationOrNull()
    {
        if (!this.AreImageSizeAndDisplaySizeValid())
            return null;
        
        return Transformator.CalculateTransformation(this.originalImageSizeOrNull,
            displaySizeOrNull, this.zoomerParameter);
    }

    public ImageSize? GetDisplaySizeOrNull()
    {
        return displaySizeOrNull;
    }

    public double GetZoomFactor()
    {
        return zoomerParameter.ZoomFactor;
    }

    private Transformation getTransformationParameter()
    {
        // Callers check AreImageSizeAndDisplaySizeValid first, because the computation divides by
        // sizes.
        return Transformator.CalculateTransformation(this.originalImageSizeOrNull, displaySizeOrNull,
            this.zoomerParameter);
    }

    public void SetImageSize(ImageSize? aSizeOrNull)
    {
        // No event is raised; the new size takes effect at the next computation.
        this.originalImageSizeOrNull = aSizeOrNull;
    }

    private bool AreImageSizeAndDisplaySizeValid()
    {
        // Requires both sizes to be present with positive width and height, which keeps the
        // aspect-ratio divisions in Transformator away from zero.
        if (this.originalImageSizeOrNull == null || this.displaySizeOrNull == null)
            return false;

        if (this.originalImageSizeOrNull.Width <= 0 || this.originalImageSizeOrNull.Height <= 0)
            return false;

        if (this.displaySizeOrNull.Width <= 0 || this.displaySizeOrNull.Height <= 0)
            return false;

        return true;
    }
}
