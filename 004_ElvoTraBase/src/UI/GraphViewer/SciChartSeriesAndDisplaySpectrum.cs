/*
 * Pairs a DisplaySpectrum with the SciChart data series and renderable series that draw it. The
 * constructor fills the XyDataSeries from the spectrum's X and Y data. It then picks a line,
 * mountain or scatter renderer from DisplayKind and binds that renderer to the series.
 * UpdateXySeries reloads the data when the spectrum changes, while the renderer keeps pointing at
 * the same series object.
 */
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;
using System;

namespace ElvoTra.Base.UI.GraphViewer
{
    public class SciChartSeriesAndDisplaySpectrum
    {
        public readonly XyDataSeries<double, float> XYSeries;
        public readonly DisplaySpectrum Spectrum;
        public readonly BaseRenderableSeries RenderableSeries;

        public SciChartSeriesAndDisplaySpectrum(DisplaySpectrum aSpectrum)
        {
            XYSeries = new XyDataSeries<double, float>();
            // Lets X values be appended in any order, since the spectrum data need not be sorted.
            XYSeries.AcceptsUnsortedData = true;

            Spectrum = aSpectrum;
            UpdateXySeries();

            if (aSpectrum.DisplayKind == DisplaySpectrumKind.Line)
            {
                RenderableSeries = new FastLineRenderableSeries();
            }
            else if (aSpectrum.DisplayKind == DisplaySpectrumKind.MountainLine)
            {
                RenderableSeries = new FastMountainRenderableSeries();
            }
            else if (aSpectrum.DisplayKind == DisplaySpectrumKind.Points)
            {
                RenderableSeries = new XyScatterRenderableSeries()
                {
                    PointMarker = new EllipsePointMarker(),
                };
            }
            else
            {
                // Any DisplayKind other than the three handled ones aborts construction.
                throw new Exception("Not Implemented");
            }

            RenderableSeries.AntiAliasing = false;   //defaultmässig schneaid
            RenderableSeries.DataSeries   = XYSeries;
        }

        public void UpdateXySeries()
        {
            // Replaces all points rather than merging. With no spectrum data the series is left
            // empty and its name null.
            XYSeries.Clear();
            
            if (Spectrum.Spectrum != null)
            {
                XYSeries.Append(Spectrum.Spectrum.XData, Spectrum.Spectrum.YData);
            }

            XYSeries.SeriesName = Spectrum.Spectrum?.Caption;
        }
    }
}
