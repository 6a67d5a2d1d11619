/*
 * Connects the watershed settings view model to mask computation. Each settings change is copied
 * into the configuration. If the background or detection level changed, the preview switches to a
 * plain threshold mask of that level, and a two-second timer can switch it back to the full
 * watershed. Consumers react to OnPreviewMaskSettingsChanged by calling CalculatePreviewMask,
 * which builds the mask for the current mode and sets the view model's displayed-mask label to
 * match. An externally computed threshold is stored by SetAutoThresholdValue and applied only when
 * the view model's auto-values command runs.
 */
using ElvoTra.Base;
using ElvoTra.Base.ImageAlgorithm.Watershed;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.FindParticles.Algorithm;
using System;
using System.Threading;
using System.Windows.Threading;
using ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects;

namespace ElvoTra.ParticleScout.FindParticles.CreateMask
{
  class WatershedIntegrator
  {
    /// <summary>
    /// DispatcherTimer ticks on the dispatcher thread that created it.
    /// </summary>
    private readonly DispatcherTimer timer;
    private readonly WatershedSettingsConfiguration configuration;

    /// <summary>
    /// True while a threshold preview replaces the watershed mask; showBackground then selects the
    /// background level over the detection level.
    /// </summary>
    private bool watershedShowThreshold;
    private bool showBackground;
    private double autoThreshold;


    public WatershedIntegrator(WatershedSettingsConfiguration aConfiguration)
    {
      configuration = aConfiguration;
      VM = new WatershedSettingsVM(toSettings(configuration), new ActionCommand(() => calculateAutoValues()));
      // This is set before subscribing, so the notification raised by the setter does not yet
      // reach watershedSettingsChanged or rewrite the configuration.
      VM.LinkRegionFactor = configuration.LinkRegionFactors;
      VM.OnSettingsChanged += watershedSettingsChanged;
      timer = createTimer();
    }

    public WatershedSettingsVM VM { get; }

    public event Action OnPreviewMaskSettingsChanged;

    private DispatcherTimer createTimer()
    {
      var aTimer = new DispatcherTimer();
      aTimer.Interval = TimeSpan.FromSeconds(2);
      // The timer fires once: it leaves threshold mode, stops itself, and notifies consumers so
      // that they recompute the watershed mask.
      aTimer.Tick += (o, e) =>
      {
        watershedShowThreshold = false;
        aTimer.Stop();
        previewMaskSettingsChanged();
      };
      return aTimer;
    }

    private void previewMaskSettingsChanged()
    {
      OnPreviewMaskSettingsChanged?.Invoke();
    }

    public void SetAutoThresholdValue(double aAutoThreshold)
    {
      this.autoThreshold = aAutoThreshold;
    }

    private void calculateAutoValues()
    {
      // autoThreshold is 0 until SetAutoThresholdValue has been called.
      VM.SetBackgroundThresholdAndFireOnSettingsChanged(autoThreshold);
    }

    private void watershedSettingsChanged(WatershedSettingsChangedArgs args)
    {
      updateConfig(configuration, args.NewValue, VM.LinkRegionFactor);
      // Changing only the region factors leaves both flags false, so the preview falls back to the
      // watershed mask.
      var showBackgroundOld = args.NewValue.BackgroundLevel != args.OldValue.BackgroundLevel;
      var showDetectionOld = args.NewValue.DetectionLevel != args.OldValue.DetectionLevel;
      var showSomethingChanged = showBackgroundOld || showDetectionOld;

      watershedShowThreshold = showSomethingChanged;
      showBackground = showBackgroundOld;
      // Restarting a running timer measures the two seconds from the latest change. The else
      // branch cancels any pending revert when threshold mode ends or auto-hide is off.
      if (args.AutoHideMaskAfter2Seconds  && watershedShowThreshold)
      {
        if (timer.IsEnabled)
        {
          timer.Stop();
          timer.Start();
        }
        else
        {
          timer.Start();
        }
      }
      else
      {
        timer.Stop();
      }
      previewMaskSettingsChanged();
    }

    public ImageMask CalculatePreviewMask(RgbImage image, ImageMask? exclusionMaskOrNull, bool brightParticles, CancellationToken ct)
    {
      var settings = VM.GetSettings();

      ImageMask previewMask;
      // With bright particles and the detection level shown, invertValues goes from false to true
      // and the threshold is background plus detection, for example 20+15=35. With dark particles
      // it goes from true to false and the threshold is 20-15=5.
      if (watershedShowThreshold)
      {
        bool invertValues = !brightParticles;
        var threshold = settings.BackgroundLevel;
        if (!showBackground)
        {
          invertValues = !invertValues;
          threshold = brightParticles 
            ? threshold + settings.DetectionLevel 
            : threshold - settings.DetectionLevel;
        }
        previewMask = ThresholdCalculator.CreateMask(image, exclusionMaskOrNull, threshold, invertValues);
      }
      else
      {
        var aWaterSettings = settings;
        // The last argument is true for dark particles.
        previewMask = new ImageMask(WatershedCalculator.CalculateMask(image.RgbMat, exclusionMaskOrNull?.Value, aWaterSettings, ct, !brightParticles));
      }
      // The label is set after the mask is built, so it names the mode that was just used.
      updateVMDisplayedMask();
      return previewMask;
    }

    private void updateVMDisplayedMask()
    {
      if (watershedShowThreshold)
      {
        if (showBackground)
        {
          VM.SetDisplayedMask(WatershedDisplayMask.BackgroundLevel);
        }
        else
        {
          VM.SetDisplayedMask(WatershedDisplayMask.DetectionLevel);
        }
      }
      else
      {
        VM.SetDisplayedMask(WatershedDisplayMask.Watershed);
      }
    }

    public void Clear()
    {
      // Only the pending revert is cancelled; watershedShowThreshold keeps its current value.
      timer.Stop();
    }

    /// <summary>
    /// The configuration stores the region factors as fractions; the view model scales them to
    /// percent.
    /// </summary>
    private static WatershedSettings toSettings(WatershedSettingsConfiguration aConfig) => 
      new(aConfig.BackgroundLevel, aConfig.LocalRegionFactor, aConfig.MasterRegionFactor,aConfig.DetectionLevel);


    private static void updateConfig(WatershedSettingsConfiguration aConfig, WatershedSettings aSettings, bool aLinkRegionFactors)
    {
      aConfig.BackgroundLevel = aSettings.BackgroundLevel;
      aConfig.DetectionLevel = aSettings.DetectionLevel;
      aConfig.LocalRegionFactor = aSettings.LocalRegionFactor;
      aConfig.MasterRegionFactor = aSettings.MasterRegionFactor;
      aConfig.LinkRegionFactors = aLinkRegionFactors;
    }


  }
}
