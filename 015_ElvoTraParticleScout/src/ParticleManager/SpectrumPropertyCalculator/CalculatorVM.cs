/*
 * Holds the settings and graph series for computing spectrum properties and previewing them. Every
 * parameter change is forwarded to the single OnChanged event, so a subscriber recomputes once per
 * edit no matter which setting moved. The four DisplaySpectrum series are registered with the
 * graph viewer in the constructor and are public fields, so their data is set from outside this
 * class, as are ResultString, IsError and SelectedParticleName. GetOffsetOptions turns the chosen
 * offset kind and its settings into an options object.
 */
using System;
using System.Windows.Media;
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;

namespace ElvoTra.ParticleScout.ParticleManager.SpectrumPropertyCalculator
{
  class CalculatorVM : VMBase
  {
    public GraphViewerVM GraphViewerVM { get; } = new GraphViewerVM();

    /// <summary>
    /// Readonly, so the instances added to DataSeriesList stay the same objects; updates must go
    /// through these fields.
    /// </summary>
    public readonly DisplaySpectrum GraphSpectrum = new DisplaySpectrum();
    public readonly DisplaySpectrum GraphRamanSignal = new DisplaySpectrum();
    public readonly DisplaySpectrum GraphRollingCircleOffset = new DisplaySpectrum();
    public readonly DisplaySpectrum GraphSignalOffset = new DisplaySpectrum();       


    public IntParameter SelectedParticleNumber { get; } = new IntParameter("Selected Preview");

    public FloatParameter NoiseFactor { get; } = new FloatParameter("Noise Threshold Factor", aMinimum: 1, aMaximum: 100, aInitialValue: 6);
    public IntParameter ShapeSizeWavenumbers { get; } = new IntParameter("Shape Subtraction Size [1/cm]", aMinimum: 1, aMaximum: 100000, aInitialValue: 400);

    public FloatParameter OversaturationThreshold { get; } = new FloatParameter("Oversaturation Threshold", aMinimum: 1, aMaximum: 1e30f, aInitialValue: 55000);

    public DoubleRangeParameter SignalRangeWavenumbers { get; } = new DoubleRangeParameter("Range for Signal [1/cm]");
    public DoubleRangeParameter OversaturationRangeWavenumbers { get; } = new DoubleRangeParameter("Range for Oversaturation [1/cm]");
    
    public FloatParameter UserDefinedOffset { get; } = new FloatParameter("User Defined Offset");
    public DoubleRangeParameter OffsetRange { get; } = new DoubleRangeParameter("Range for Offset Average [1/cm]");

    public EnumParameter<OffsetKind> SelectedOffsetKind { get; } = new EnumParameter<OffsetKind>("Offset Kind", OffsetKind.Minimum);


    public CalculatorVM()
    {
      // Default ranges are set before any handler is attached, so they do not raise OnChanged.
      SignalRangeWavenumbers.SetRangeSilent(300, 4000);
      OversaturationRangeWavenumbers.SetRangeSilent(100, 4000);
      OffsetRange.SetRangeSilent(-200, -50);

      // The null-conditional invoke lets parameters change before anyone subscribes.
      NoiseFactor.OnParameterChanged += () => OnChanged?.Invoke();
      ShapeSizeWavenumbers.OnParameterChanged += () => OnChanged?.Invoke();
      OversaturationThreshold.OnParameterChanged += () => OnChanged?.Invoke();
      SignalRangeWavenumbers.OnParameterChanged += () => OnChanged?.Invoke();
      OversaturationRangeWavenumbers.OnParameterChanged += () => OnChanged?.Invoke();
      UserDefinedOffset.OnParameterChanged += () => OnChanged?.Invoke();
      OffsetRange.OnParameterChanged += () => OnChanged?.Invoke();
      SelectedOffsetKind.OnParameterChanged += () => OnChanged?.Invoke();
      SelectedParticleNumber.OnParameterChanged += () => OnChanged?.Invoke();

      GraphViewerVM.InitialYAxisMode = YAxisMode.SameY;
      
      // A transparent line with a half-alpha lime fill leaves the Raman signal with no outline,
      // only its fill colour.
      GraphRamanSignal.LineColor = Colors.Transparent;
      GraphRamanSignal.FillColor = Colors.Lime.ColorWithAlpha(0.5);
      GraphRamanSignal.DisplayKind = DisplaySpectrumKind.MountainLine;
      // Series go into DataSeriesList in this order: Raman signal, spectrum, rolling circle
      // offset, signal offset.
      GraphViewerVM.DataSeriesList.Add(GraphRamanSignal);
      
      GraphSpectrum.LineColor = Colors.Red;
      GraphViewerVM.DataSeriesList.Add(GraphSpectrum);
      
      GraphRollingCircleOffset.LineColor = Colors.Blue;
      GraphRollingCircleOffset.FillColor = Color.FromRgb(200, 200, 255);
      GraphRollingCircleOffset.DisplayKind = DisplaySpectrumKind.MountainLine;
      GraphViewerVM.DataSeriesList.Add(GraphRollingCircleOffset);
      
      GraphSignalOffset.LineColor = Colors.Gray;
      GraphSignalOffset.FillColor = Color.FromRgb(200, 200, 200);
      GraphSignalOffset.DisplayKind = DisplaySpectrumKind.MountainLine;
      GraphViewerVM.DataSeriesList.Add(GraphSignalOffset);


    }

    /// <summary>
    /// Raised with no arguments; subscribers read the current values from the parameters
    /// themselves.
    /// </summary>
    public event Action OnChanged;


    private string resultString;
    public string ResultString { get => resultString; set { if (resultString != value) { resultString = value; PropChanged(nameof(ResultString)); } } }

    private bool isError;
    public bool IsError { get => isError; set { if (isError != value) { isError = value; PropChanged(nameof(IsError)); } } }

    private string selectedParticleName;
    public string SelectedParticleName { get => selectedParticleName; set { if (selectedParticleName != value) { selectedParticleName = value; PropChanged(nameof(SelectedParticleName)); } } }

    /// <summary>
    /// Each call returns a new options object built from the current values; e.g. RangeAverage with
    /// the default range yields -200 to -50.
    /// </summary>
    public SignalOffsetOptions GetOffsetOptions()
    {
      switch (SelectedOffsetKind.Value)
      {
        case OffsetKind.Minimum:
          return new SignalOffsetOptionsMinimum();

        case OffsetKind.UserDefined:
          return new SignalOffsetOptionsUserDefinedValue(UserDefinedOffset.Value);

        case OffsetKind.RangeAverage:
          return new SignalOffsetOptionsRangeAverage(new DoubleRange(OffsetRange.ValueMin.Value, OffsetRange.ValueMax.Value));
      }

      // Reached for any OffsetKind without a case.
      throw new Exception("Not implemented");
    }
  }
}
