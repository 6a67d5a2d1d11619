/*
 * Holds the microplate dialog's editable settings with their limits and defaults, plus the preview
 * image. Image raises a property change only when a different bitmap is assigned.
 */
using System.Windows.Media.Imaging;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Microplate
{
  public class MicroplateDialogVM : VMBase
  {
    public EnumParameter<PlateType> TypeParam { get; } = new EnumParameter<PlateType>("Type", PlateType.Wells96);

    /// <summary>
    /// The defaults 9.0 and 6.5 satisfy the dialog's rule that well dimension stays below center
    /// distance.
    /// </summary>
    public DoubleParameter DistanceBetweenCentersParam { get; } = new DoubleParameter("Distance between Centers [mm]", 0.1, 100, 9.0);
    public DoubleParameter WellDimensionParam { get; } = new DoubleParameter("Internal Well Dimension [mm]", 0.1, 100, 6.5);


    public DoubleParameter OffsetXParam { get; } = new DoubleParameter("Offset X [mm]", -1000, 1000, 10);
    public DoubleParameter OffsetYParam { get; } = new DoubleParameter("Offset Y [mm]", -1000, 1000, 10);

    private WriteableBitmap image;
    public WriteableBitmap Image { get => image; set { if (image != value) { image = value; PropChanged(nameof(Image)); } } }
    
  }
}
