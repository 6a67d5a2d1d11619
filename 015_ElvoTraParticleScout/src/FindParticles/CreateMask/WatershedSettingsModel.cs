/*
 * Provides the change notification and the view model behind the watershed settings. The view
 * model exposes four numeric parameters in user-facing units, with the two region factors in
 * percent. Each edit rebuilds a WatershedSettings snapshot, converting percent to fractions, and
 * raises OnSettingsChanged with the previous and new snapshots. An optional link keeps the two
 * region factors equal. A label records which mask is currently displayed, and a dummy subclass
 * supplies fixed sample values.
 */
using ElvoTra.Base;
using ElvoTra.Base.ImageAlgorithm;
using ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects;
using System;
using System.Windows.Input;

namespace ElvoTra.ParticleScout.FindParticles.CreateMask
{
  public class WatershedSettingsChangedArgs
  {
    /// <summary>
    /// The only raise point in this view model passes true for AutoHideMaskAfter2Seconds.
    /// </summary>
    public WatershedSettingsChangedArgs(WatershedSettings aOldValue, WatershedSettings aNewValue, bool aAutoHideMaskAfter2Seconds)
    {
      OldValue = aOldValue;
      NewValue = aNewValue;
      AutoHideMaskAfter2Seconds = aAutoHideMaskAfter2Seconds;
    }

    public WatershedSettings OldValue { get; }
    public WatershedSettings NewValue { get; }
    public bool AutoHideMaskAfter2Seconds { get; }
  }

  public class WatershedSettingsVM : VMBase
  {
    private bool linkRegionFactor;
    private string displayedMask;

    /// <summary>
    /// This is the last snapshot raised; it becomes OldValue on the next change.
    /// </summary>
    private WatershedSettings settings;

    public WatershedSettingsVM(WatershedSettings aSettings, ICommand aCalculateAutoValuesCommand)
    {
      BackgroundLevel = new DoubleParameter("Background Threshold", 0,255,0) { StringFormat = "F2" };
      DetectionLevel = new DoubleParameter("Detection Threshold", 0,255,0) { StringFormat = "F2" };
      MasterRegionFactor = new DoubleParameter("Separation Threshold [%]", 0,100,0) { StringFormat = "F2" };
      LocalRegionFactor = new DoubleParameter("Mask Threshold [%]", 0, 100, 0) { StringFormat = "F2" };
      linkRegionFactor = true;
      CalculateAutoValuesCommand = aCalculateAutoValuesCommand;
      settings = aSettings;
      BackgroundLevel.ValueSilent = aSettings.BackgroundLevel;
      DetectionLevel.ValueSilent = aSettings.DetectionLevel;
      // Fractions are scaled into the 0–100 range, so 0.6 appears as 60.
      MasterRegionFactor.ValueSilent = aSettings.MasterRegionFactor * 100;
      LocalRegionFactor.ValueSilent = aSettings.LocalRegionFactor * 100;

      BackgroundLevel.SetIncrements(1, 5);
      DetectionLevel.SetIncrements(1, 5);
      LocalRegionFactor.SetIncrements(1, 5);
      MasterRegionFactor.SetIncrements(1, 5);

      BackgroundLevel.OnParameterChanged += () => watershedSettingsChanged();
      DetectionLevel.OnParameterChanged += () => watershedSettingsChanged();
      LocalRegionFactor.OnParameterChanged += () => localRegionFactorChanged();
      MasterRegionFactor.OnParameterChanged += () => masterRegionFactorChanged();
    }

    public event Action<WatershedSettingsChangedArgs> OnSettingsChanged;

    public ICommand CalculateAutoValuesCommand { get; }

    public DoubleParameter BackgroundLevel { get; }

    public DoubleParameter DetectionLevel { get; }

    public DoubleParameter MasterRegionFactor { get; }

    public DoubleParameter LocalRegionFactor { get; }

    public bool LinkRegionFactor
    {
      get => linkRegionFactor;
      set
      {
        if (linkRegionFactor != value)
        {
          linkRegionFactor = value;
          PropChanged(nameof(LinkRegionFactor));
          // Turning the link on copies Master into Local. A change is raised either way.
          masterRegionFactorChanged();
        }
      }
    }

    public string DisplayedMask
    {
      get => displayedMask;
      set
      {
        if (displayedMask != value)
        {
          displayedMask = value;
          PropChanged(nameof(DisplayedMask));
        }
      }
    }

    public void SetDisplayedMask(WatershedDisplayMask aMask)
    {
      switch (aMask)
      {
        case WatershedDisplayMask.BackgroundLevel:
          DisplayedMask = BackgroundLevel.Name;
          break;
        case WatershedDisplayMask.DetectionLevel:
          DisplayedMask = DetectionLevel.Name;
          break;
        // This branch handles Watershed and any other enum value.
        default:
          DisplayedMask = "Watershed";
          break;
      }
    }

    public WatershedSettings GetSettings()
    {
      return getSettings();
    }

    private void watershedSettingsChanged()
    {
      // The old snapshot must be captured before it is overwritten, or both arguments would hold
      // the new values.
      var oldValue = settings;
      settings = getSettings();
      OnSettingsChanged?.Invoke(new WatershedSettingsChangedArgs(oldValue, settings, true));
    }

    private void localRegionFactorChanged()
    {
      // If Local is set to 40 while the factors are linked, Master also becomes 40 before a single
      // change is raised.
      if (linkRegionFactor)
        MasterRegionFactor.ValueSilent = LocalRegionFactor.Value;

      watershedSettingsChanged();
    }

    private void masterRegionFactorChanged()
    {
      if (linkRegionFactor)
        LocalRegionFactor.ValueSilent = MasterRegionFactor.Value;

      watershedSettingsChanged();

    }

    /// <summary>
    /// The region factors are divided by 100, so 60 becomes 0.6.
    /// </summary>
    private WatershedSettings getSettings()
    {
      return new WatershedSettings(
        BackgroundLevel.Value,
        LocalRegionFactor.Value /100,
        MasterRegionFactor.Value/100,
        DetectionLevel.Value
      );
    }

    public void SetBackgroundThresholdAndFireOnSettingsChanged(double aAutoThreshold)
    {
      BackgroundLevel.Value = aAutoThreshold;
    }
  }

  internal class WaterShedSettingsVMDummy : WatershedSettingsVM
  {
    /// <summary>
    /// The sample values are background 20, both region factors 0.6 (shown as 60), detection 15,
    /// and a command that does nothing.
    /// </summary>
    public WaterShedSettingsVMDummy() : base(new(20, 0.6, 0.6, 15), new ActionCommand(() => { })) {}
  }
}
