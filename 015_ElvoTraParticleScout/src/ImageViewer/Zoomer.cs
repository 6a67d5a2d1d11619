/*
 * Pure functions that produce new zoom parameters: shifting the center, zooming around a display
 * point, resetting, and clamping. The zoom center is a fraction of the image size, and the factor
 * is kept within 1..1000. Callers clamp after shifting or zooming because those steps do not clamp
 * themselves.
 */
namespace ElvoTra.ParticleScout.ImageViewer;

public static class Zoomer
{
    public static ZoomerParameter ShiftZoomCenter(ZoomerParameter parameter, RelativePosition aShift)
    {
        RelativePosition position = parameter.ZoomCenter;
        return new ZoomerParameter(
            new RelativePosition(position.XRelative + aShift.XRelative, position.YRelative + aShift.YRelative),
            parameter.ZoomFactor);
    }

    public static ZoomerParameter GetZoomerParameterInRange(ZoomerParameter parameter)
    {
        // The factor is clamped first because the allowed center range depends on it.
        double zoomFactor = adaptZoomFactorToValidRange(parameter.ZoomFactor);
        return new ZoomerParameter(adaptZoomCenterToValidRange(parameter.ZoomCenter, zoomFactor), zoomFactor);
    }

    /// <summary>
    /// The matrix passed in is the display-to-image inverse.
    /// </summary>
    public static ZoomerParameter ChangeZoomFactorOnDisplayPosition(TransformationMatrix transformationMatrix, double zoomFactorMultiplicator, double currentZoomFactor, ImagePoint displayZoomPosition, ImageSize displaySize, ImageSize imageSize)
    {
        Distance distanceScreenMiddleToZoomPosition = Transformator.TransformDistance(new Distance(new ImagePoint(displaySize.Width / 2, displaySize.Height / 2), displayZoomPosition), transformationMatrix);
        RelativePosition relativeOffsetFromImageMiddleToZoomPosition = Transformator.ConvertPointToRelativePoint(new ImagePoint(distanceScreenMiddleToZoomPosition.DeltaX, distanceScreenMiddleToZoomPosition.DeltaY), imageSize);
        RelativePosition relativePointOfClick = Transformator.ConvertPointToRelativePoint(Transformator.TransformPoint(displayZoomPosition, transformationMatrix), imageSize);

        // The new center is the clicked point minus its offset from the display middle, divided by
        // the multiplier. Example: a click at 0.6 with an offset of 0.2 and a multiplier of 2
        // gives a center of 0.5, so the point 0.1 away stays under the cursor.
        RelativePosition newRelativeZoomCenter = new RelativePosition(relativePointOfClick.XRelative - relativeOffsetFromImageMiddleToZoomPosition.XRelative / zoomFactorMultiplicator,
            relativePointOfClick.YRelative - relativeOffsetFromImageMiddleToZoomPosition.YRelative / zoomFactorMultiplicator );

        ZoomerParameter zoomerParameter = new ZoomerParameter(newRelativeZoomCenter, currentZoomFactor * zoomFactorMultiplicator);
            
        return zoomerParameter;
    }

    public static ZoomerParameter GetDefaultZoomParameters()
    {
        return new ZoomerParameter(new RelativePosition(0.5, 0.5), 1);
    }

    private static double adaptZoomFactorToValidRange(double aZoomFactor)
    {
        return getValueInsideRange(aZoomFactor, 1.0, 1000.0);
    }

    private static RelativePosition adaptZoomCenterToValidRange(RelativePosition aZoomCenter, double zoomFactor)
    {
        // At factor f the cut is 1/f of the image, so its center must lie at least 0.5/f from each
        // edge. For example, f = 4 allows 0.125..0.875, and f = 1 pins the center to 0.5.
        double minValue = 0.5 / zoomFactor;
        double maxValue = 1.0 - minValue;
        double xRel = getValueInsideRange(aZoomCenter.XRelative, minValue, maxValue);
        double yRel = getValueInsideRange(aZoomCenter.YRelative, minValue, maxValue);
        return new RelativePosition(xRel, yRel);
    }

    private static double getValueInsideRange(double value, double min, double max)
    {
        if (value < min)
            return min;
        if (value > max)
            return max;
        return value;
    }
}
