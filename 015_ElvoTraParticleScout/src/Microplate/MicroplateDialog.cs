/*
 * Lets the user lay out a microplate grid from the sample positioner's current XY position and
 * turns it into a new project. The constructor hooks each view-model parameter to updateImage,
 * which rebuilds the whole ProjectData (particles and preview image) on every change via
 * CreateProjectData and createParams. ShowDialog reads the positioner once, shows the view, and on
 * OK builds the project data again.
 */
using System;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.ImageAlgorithm;
using ElvoTra.Base.ImageAlgorithm.MatHelper;
using ElvoTra.COM.Positioner;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Microplate
{
  public class MicroplateDialog
  {
    public MicroplateDialogVM VM { get; } = new MicroplateDialogVM();

    /// <summary>
    /// Positioner reading taken when the dialog opens; the user offsets are added to it.
    /// </summary>
    private readonly RealPositionXY currentSamplePos;

    public MicroplateDialog(RealPositionXY aPosXY)
    {
      currentSamplePos = aPosXY;

      VM.TypeParam.OnParameterChanged += () => updateImage();

      // The two guards keep well dimension strictly below center distance, so with the defaults
      // 6.5 and 9.0 a well dimension of 9.0 or a distance of 6.5 is refused.
      VM.WellDimensionParam.OnIsNewValueAllowed += aValue => aValue < VM.DistanceBetweenCentersParam.Value;
      VM.WellDimensionParam.OnParameterChanged += () => updateImage();
      
      VM.DistanceBetweenCentersParam.OnIsNewValueAllowed += aValue => aValue > VM.WellDimensionParam.Value;
      VM.DistanceBetweenCentersParam.OnParameterChanged += () => updateImage();

      VM.OffsetXParam.OnParameterChanged += () => updateImage();
      VM.OffsetYParam.OnParameterChanged += () => updateImage();

      // Draws the first preview, since no parameter has changed yet.
      updateImage();
    }

    private void updateImage()
    {
      var projectData = CreateProjectData();
      if (projectData.ImageWithCoordinatesOrNull != null)
      {
        // The RgbMat is disposed after conversion; the view keeps only the converted bitmap.
        using (var bitmap = projectData.ImageWithCoordinatesOrNull.RgbMat)
        {
          VM.Image = ImageConverter.ConvertToWriteableBitmap(VM.Image, bitmap);
        }
      }
    }

    public ProjectData CreateProjectData()
    {
      var param = createParams();

      var particles = MicroplateHelper.CreateWells(param).Select(x => MicroplateHelper.CreateParticle(x, param.DimMu)).ToList();
      var image = MicroplateHelper.CreateImage(param);

      return new ProjectData(particles, image);
    }

    private MicroplateParams createParams()
    {
      var plate = createPlateSize(VM.TypeParam.Value);

      // The mm values are multiplied by 1000 for the helper, e.g. 9.0 mm becomes 9000.
      var wellDimMu = VM.WellDimensionParam.Value * 1000;
      var centerDistanceMu = VM.DistanceBetweenCentersParam.Value * 1000;

      // Offsets are relative to the stored position: X 5000 plus 10 mm gives 15000.
      var offsetXmicron = currentSamplePos.X + (VM.OffsetXParam.Value * 1000);
      var offsetYMicron = currentSamplePos.Y + (VM.OffsetYParam.Value * 1000);
      var offset = new RealPositionXY(offsetXmicron, offsetYMicron);

      return new MicroplateParams(plate, offset, centerDistanceMu, wellDimMu);
    }

    private static Plate createPlateSize(PlateType aType)
    {
      switch (aType)
      {
        case PlateType.Wells96:
          return new Plate(12, 8);

        case PlateType.Wells384:
          return new Plate(24, 16);

        case PlateType.Wells1536:
          return new Plate(48, 32);
      }

      // Reached for any PlateType without a case.
      throw new Exception("Not Implemented");
    }


    public static bool ShowDialog(ParticleScoutMain aMain)
    {
      var positioner = aMain.SamplePositionerOrNull;
      if (positioner == null)
      {
        DialogHelper.ShowWarning("No Sample Positioner found.");
        return false;
      }

      var currentPosition = positioner.GetCurrentPosition();

      var dialog = new MicroplateDialog(new RealPositionXY(currentPosition.X, currentPosition.Y));
      var view = new MicroplateDialogView { DataContext = dialog.VM };
      var dialogResult = DialogHelper.ShowDialog(view, "Microplate Items Creator", ElvoTraDialogResults.OKCancel, 800, 400);
      if (dialogResult.IsNoOrCancel())
        return false;

      // Built again from the final values rather than reusing the last preview.
      var projectData = dialog.CreateProjectData();
      return aMain.CreateNewProject(projectData);
    }
  }
}
