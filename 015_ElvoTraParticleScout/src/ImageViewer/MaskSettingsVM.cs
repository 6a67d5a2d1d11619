using System;
using ElvoTra.Base;
using OpenCvSharp;

namespace ElvoTra.ParticleScout.ImageViewer;

/// <summary>
/// The color in which the particle mask is drawn over the image.
/// </summary>
public class MaskSettingsVM : VMBase
{
    private MaskColor maskColor = MaskColor.Red;

    public event Action? OnMaskSettingsChanged;

    public MaskColor MaskColor
    {
        get => maskColor;
        set
        {
            if (maskColor == value)
                return;
            maskColor = value;
            PropChanged();
            OnMaskSettingsChanged?.Invoke();
        }
    }

    /// <summary>
    /// The color as OpenCV scalar in RGB order, as the images of the viewer hold it.
    /// </summary>
    public Scalar GetMaskColor()
    {
        return maskColor switch
        {
            MaskColor.White => new Scalar(255, 255, 255),
            MaskColor.Yellow => new Scalar(255, 255, 0),
            MaskColor.Green => new Scalar(0, 255, 0),
            MaskColor.Blue => new Scalar(0, 0, 255),
            _ => new Scalar(255, 0, 0),
        };
    }
}
