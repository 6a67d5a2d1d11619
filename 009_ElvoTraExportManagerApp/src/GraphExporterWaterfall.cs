/*
 * Builds a waterfall plot from several single-spectrum graphs or from one series graph, and shows
 * it in an export dialog. The constructor checks that all graphs share one X calibration and
 * splits series graphs into one spectrum per Width index. It then sets the range, step and offset
 * parameters before attaching their handlers, so setup triggers no redraws. Range and step changes
 * are clamped to keep about 300 spectra on screen. calculateSpectra then selects, crops,
 * optionally trims and offsets the spectra, and updateSpectra hands them to the viewer. Offset and
 * Rayleigh settings are read from, and written back to, the shared user export options.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ElvoTra.Base;
using static ElvoTra.Base.MathStatistics;
using ElvoTra.Base.Persistence.WipFileReader;
using ElvoTra.Base.UI.GraphViewer;

namespace ElvoTra.ExportManagerApp
{
  internal class GraphExporterWaterfall
  {
    private readonly SpectrumWithCaption[] spectra;
    /// <summary>
    /// Cap on displayed spectra; it is also the divisor that scales the X offset per spectrum, and
    /// half of it scales the Y offset.
    /// </summary>
    private const int maxNumDisplaySpectra = 300;

    /// <summary>
    /// True only when every object is a graph and the selection is either two or more single graphs
    /// or exactly one series graph. Mixes, a lone single graph, other object types and an empty
    /// array are rejected.
    /// </summary>
    public static bool CanExport(ObjectBase[] aObjs)
    {
      int numSingle = aObjs.OfType<TDGraph>().Where(x => x.ImageSize.IsSingle).Count();
      int numSeries = aObjs.OfType<TDGraph>().Where(x => x.ImageSize.IsSeries).Count();

      bool oneMultipleSelect = numSingle > 1 && numSeries == 0;
      bool oneSeriesSelect = numSingle == 0 && numSeries == 1;

      return aObjs.Any() && aObjs.Length == numSingle + numSeries && (oneMultipleSelect || oneSeriesSelect);
    }

    public static void ShowDialog(TDGraph[] aGraphs)
    {
      try
      {
        ExportGraphOptions options = UserSettingsConfig.Instance.ExportGraphOptions;
        bool oldShowLegend = options.ShowLegend;
        // The legend is off while the dialog is open; the previous value is restored after
        // ShowDialog returns.
        options.ShowLegend = false;
        GraphExporterWaterfall t = new GraphExporterWaterfall(aGraphs);
        GraphExporterWaterfallView view = new GraphExporterWaterfallView() { DataContext = t.VM };
        DialogHelper.ShowDialog(view, "Graph Waterfall Export", 1000, 800, new WindowOpenInfo(WindowOpenPosition.CenterScreen));
        options.ShowLegend = oldShowLegend;
      }
      catch (System.OperationCanceledException e)
      {
        // Validation failures from the constructor, such as unequal X axes, arrive here and are
        // shown as a warning instead of the dialog.
        DialogHelper.ShowWarning(e.Message);
      }
    }

    public readonly GraphExporterWaterfallVM VM = new GraphExporterWaterfallVM();
    private readonly GraphViewerVM graphViewerVM = new GraphViewerVM();

    public GraphExporterWaterfall(TDGraph[] aGraphs)
    {
      GraphExporter.ThrowIfNoSpectralXAxis(aGraphs);
      throwIfNotAllEqualXAxes(aGraphs);

      spectra = createSpectra(aGraphs);
      VM.TotalNumSpectra.Value = spectra.Length;

      this.graphViewerVM.ExportGraphOptions = UserSettingsConfig.Instance.ExportGraphOptions;
      this.graphViewerVM.IsExport = true;
      this.graphViewerVM.SetIgnoreZoomRangeAndHideRayleigh();
      this.graphViewerVM.InitialYAxisMode = YAxisMode.SameY;
      this.graphViewerVM.HideRayleigh = false;
      this.graphViewerVM.ShowHideRayleigh = false;
      VM.ExportVM = new Export(this.graphViewerVM).VM;

      // Saved values are loaded silently and before the handlers are attached, so restoring them
      // neither redraws nor writes them back.
      loadOptions();
      VM.RemoveRayleighData.OnParameterChanged += () => paramChanged();
      VM.XOffset.OnParameterChanged += () => paramChanged();
      VM.YOffset.OnParameterChanged += () => paramChanged();

      VM.DataRange.SetMinMax(1, spectra.Length);
      // The step can go up to a tenth of the spectrum count, but never below 1; with 25 spectra
      // the maximum is 2.
      VM.DataStep.SetMinMax(1, System.Math.Max(1, spectra.Length / 10));
      VM.DataRange.ValueMin.Value = 1;
      VM.DataRange.ValueMax.Value = spectra.Length;
      VM.DataStep.Value = 1;
      // This runs before the range handler is attached, so with 1000 spectra the dialog opens with
      // step ceil(1000 / 300) = 4 instead of drawing all of them.
      adjustStepIfTooManySpectra();
      VM.DataRange.OnParameterChanged += () => rangeChanged();
      VM.DataStep.OnParameterChanged += () => stepChanged();

      // The spectral pixel range comes from the shortest spectrum, so all spectra have at least
      // this many pixels.
      int numX = spectra.Min(x => x.YData.Length);
      VM.SpectralRange.SetMinMax(1, numX);
      VM.SpectralRange.ValueMin.Value = 1;
      VM.SpectralRange.ValueMax.Value = numX;
      VM.SpectralRange.OnParameterChanged += () => spectralRangeChanged();

      // Single initial draw, made once all parameters are set.
      updateSpectra();
    }

    private SpectrumWithCaption[] createSpectra(TDGraph[] aGraphs)
    {
      // Spectra keep the graph order, and within a series graph the Width index order; the 1-based
      // DataRange indices refer to this order.
      var reversed = aGraphs.SelectMany(x =>
      {
        var aYData = x.GetDataOrLoad();
        double[] decimalXAxis = GraphExporter.GetXData1CM(x);
        var scan = x.ImageSize;
        // A series graph stores Width spectra back to back in one float array of SizeGraph floats
        // each, so spectrum i starts at byte i * SizeGraph * 4. All spectra of a graph share the
        // same X array.
        if (scan.Width > 1)
        {
          return Enumerable.Range(0, scan.Width).Select(i =>
          {
            var newYData = new float[x.SizeGraph];
            System.Buffer.BlockCopy(aYData, i * x.SizeGraph * 4, newYData, 0, x.SizeGraph * 4);
            return new SpectrumWithCaption(x.Caption, newYData, decimalXAxis);
          }).ToArray();
        }
        else
          return new[] { new SpectrumWithCaption(x.Caption, aYData, decimalXAxis) };
      });

      return reversed.ToArray();
    }

    private void paramChanged()
    {
      saveOptions();
      updateSpectra();
    }

    /// <summary>
    /// Keeps the pixel window at least 4 wide, first by raising the maximum and then by lowering
    /// the minimum by whatever is still missing. With 100 pixels and 98..99 selected, max is set to
    /// 101. If it is re-read as 100, the size is 3 and min drops to 97.
    /// </summary>
    private void spectralRangeChanged()
    {
      int min = VM.SpectralRange.ValueMin.Value;
      int max = VM.SpectralRange.ValueMax.Value;
      int size = max - min + 1;
      if (size < 4)
      {
        int newMax = max + 4 - size;
        VM.SpectralRange.ValueMax.ValueSilent = newMax;
        max = VM.SpectralRange.ValueMax.Value;
        size = max - min + 1;
        if (size < 4)
        {
          int newMin = min - (4 - size);
          VM.SpectralRange.ValueMin.ValueSilent = newMin;
        }
      }

      updateSpectra();
    }

    private void stepChanged()
    {
      // The step handler adjusts the range and the range handler adjusts the step, so each change
      // is absorbed by the other parameter.
      adjustRangeMaxIfTooManySpectra();
      updateSpectra();
    }

    /// <summary>
    /// If the range divided by the step (integer division) exceeds 300, the maximum is pulled down
    /// to min - 1 + 300 * step. With min 1, step 2 and max 1000, 1000 / 2 = 500 &gt; 300, so max
    /// becomes 600.
    /// </summary>
    private void adjustRangeMaxIfTooManySpectra()
    {
      int step = VM.DataStep.Value;
      int min = VM.DataRange.ValueMin.Value;
      if (((VM.DataRange.ValueMax.Value - min + 1) / step) > maxNumDisplaySpectra)
      {
        int newMax = min - 1 + maxNumDisplaySpectra * step;
        VM.DataRange.ValueMax.ValueSilent = newMax;
      }
    }

    private void rangeChanged()
    {
      adjustStepIfTooManySpectra();
      updateSpectra();
    }

    /// <summary>
    /// Raises the step to ceil(count / 300) instead of shrinking the range. With range 1..1000, the
    /// step becomes 4 and 250 spectra remain.
    /// </summary>
    private void adjustStepIfTooManySpectra()
    {
      int step = VM.DataStep.Value;
      int min = VM.DataRange.ValueMin.Value;
      int max = VM.DataRange.ValueMax.Value;
      if (((max - min + 1) / step) > maxNumDisplaySpectra)
      {
        int newStep = (int)System.Math.Ceiling((max - min + 1) / (double)maxNumDisplaySpectra);
        VM.DataStep.ValueSilent = newStep;
      }
    }

    private void loadOptions()
    {
      ExportGraphOptions options = UserSettingsConfig.Instance.ExportGraphOptions;
      VM.XOffset.ValueSilent = options.WaterfallOffsetX;
      VM.YOffset.ValueSilent = options.WaterfallOffsetY;
      VM.RemoveRayleighData.ValueSilent = options.RemoveRayleighData;
    }

    /// <summary>
    /// Writes into the shared settings object, so the next waterfall dialog starts with these
    /// values.
    /// </summary>
    private void saveOptions()
    {
      ExportGraphOptions options = UserSettingsConfig.Instance.ExportGraphOptions;
      options.WaterfallOffsetX = VM.XOffset.Value;
      options.WaterfallOffsetY = VM.YOffset.Value;
      options.RemoveRayleighData = VM.RemoveRayleighData.Value;
    }

    private void updateSpectra()
    {
      var displaySpectra = calculateSpectra(spectra).Select(x =>
        new DisplaySpectrum()
        {
          Spectrum = x,
          DisplayKind = DisplaySpectrumKind.Line,
          FillColor = Colors.White,
          LineColor = Colors.Blue
        }).ToArray();
      graphViewerVM.DataSeriesList = new ObservableCollection<DisplaySpectrum>(displaySpectra);
    }

    private SpectrumWithCaption[] calculateSpectra(SpectrumWithCaption[] aSpectra)
    {
      int min = VM.DataRange.ValueMin.Value;
      int max = VM.DataRange.ValueMax.Value;
      int step = VM.DataStep.Value;
      // Indices are 1-based and the step counts from the range start, so range 3..10 with step 3
      // keeps spectra 3, 6 and 9.
      aSpectra = aSpectra.Skip(min - 1).Take(max - min + 1).Where((x, i) => i % step == 0).ToArray();

      int aSpectralMin = VM.SpectralRange.ValueMin.Value;
      int aSpectralMax = VM.SpectralRange.ValueMax.Value;
      // Crops each spectrum to the pixel window. Byte offsets use 8 per double and 4 per float, so
      // pixel 1 starts at byte 0. The result is built without the caption argument.
      int aSize = aSpectralMax - aSpectralMin + 1;
      aSpectra = aSpectra.Select(x =>
      {
        double[] aXData = new double[aSize];
        float[] aYData = new float[aSize];

        System.Buffer.BlockCopy(x.XData, (aSpectralMin - 1) * 8, aXData, 0, aSize * 8);
        System.Buffer.BlockCopy(x.YData, (aSpectralMin - 1) * 4, aYData, 0, aSize * 4);

        return new SpectrumWithCaption(aYData, aXData);
      }).ToArray();

      // Rayleigh trimming runs after cropping, so it works on the selected pixel window only.
      if (VM.RemoveRayleighData.Value)
        aSpectra = aSpectra.Select(x => removeRayleighPeak(x)).ToArray();

      MinMax<double>[] xMinMax = aSpectra.Select(x => MathStatistics.GetMinMax(x.XData)).ToArray();
      MinMax<float>[] yMinMax = aSpectra.Select(x => MathStatistics.GetMinMax(x.YData)).ToArray();

      // Ranges span all selected spectra together, so each index step shifts every spectrum by the
      // same amount.
      double aXRange = xMinMax.Max(x => x.Max) - xMinMax.Min(x => x.Min);
      float aYRange = yMinMax.Max(x => x.Max) - yMinMax.Min(x => x.Min);

      double aXOffsetFactor = VM.XOffset.Value;
      float aYOffsetFactor = VM.YOffset.Value;
      int aCount = aSpectra.Length;
      // The sequence is walked in reverse, but i is mapped back to the original index. Spectrum k
      // is shifted by k * xRange / 300 * XOffset and k * yRange / 150 * YOffset; with xRange 3000
      // and factor 1, k = 10 shifts X by 100. The output lists the last spectrum first.
      var withOffsetReversed = aSpectra.Reverse().Select((x, i) =>
      {
        i = aCount - i - 1;
        double aXOffset = i * aXRange / (double)maxNumDisplaySpectra * aXOffsetFactor;
        float aYOffset = (float)(i * aYRange / (maxNumDisplaySpectra / 2f) * aYOffsetFactor);
        double[] aXData = x.XData.Select(e => e + aXOffset).ToArray();
        float[] aYData = x.YData.Select(y => (float)(y + aYOffset)).ToArray();
        return new SpectrumWithCaption(x.Caption, aYData, aXData);
      });
      return withOffsetReversed.ToArray();
    }

    /// <summary>
    /// Drops the pixels before the first one whose X lies in 50..100000, using index 0 when the
    /// helper returns null. If fewer than 4 pixels would remain, the spectrum is returned
    /// unchanged.
    /// </summary>
    private static SpectrumWithCaption removeRayleighPeak(SpectrumWithCaption x)
    {
      int aFirstPixelNumber = ArrayRangeHelper.GetArrayPixelRange(x.XData, new DoubleRange(50, 100000))?.FirstPixelIndex ?? 0;
      if (x.XData.Length - aFirstPixelNumber < 4)
        return x;

      double[] aXData = x.XData.Skip(aFirstPixelNumber).ToArray();
      float[] aYData = x.YData.Skip(aFirstPixelNumber).ToArray();
      return new SpectrumWithCaption(x.Caption, aYData, aXData);
    }

    /// <summary>
    /// Compares every graph's X polynomial with the first graph's, requiring the same length and
    /// exactly equal coefficients. Any difference throws OperationCanceledException, which
    /// ShowDialog reports as a warning.
    /// </summary>
    private static void throwIfNotAllEqualXAxes(TDGraph[] aGraphs)
    {
      TDSpectralTransformation t = aGraphs.First().SpectralXTrans;
      bool areAllEqual = true;

      for (int i = 1; i < aGraphs.Length; i++)
      {
        TDSpectralTransformation otherT = aGraphs[i].SpectralXTrans;
        if (t.Polynom.Length != otherT.Polynom.Length)
        {
          areAllEqual = false;
          break;
        }

        for (int j = 0; j < t.Polynom.Length; j++)
        {
          if (t.Polynom[j] != otherT.Polynom[j])
          {
            areAllEqual = false;
            break;
          }
        }

        if (areAllEqual == false)
          break;
      }

      if (areAllEqual == false)
        throw new System.OperationCanceledException("All single spectra must have equal X-Axis");
    }
  }
}
