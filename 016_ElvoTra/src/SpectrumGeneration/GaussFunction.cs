/*
 * Models Gaussian peaks for synthetic spectra. The static helpers convert between FWHM and
 * standard deviation, and between area and peak amplitude. MakeGaussPeakParameter turns a
 * projected line into peak parameters: the provider's width in pixels becomes σ, and the line
 * intensity is scaled by the integration-time ratio and used as the peak area. GaussFunctionObject
 * then evaluates the curve at any x.
 */
using System;
using ElvoTra.SpectrographMath;

namespace ElvoTra.SpectrumGeneration
{
    public static class GaussFunctionParameterConversion
    {
        public static double FWHM_To_StdDev(double aFWHM)
        {
            // The factor sqrt(8 ln 2) is about 2.3548, so an FWHM of 4.71 px gives σ ≈ 2.
            return aFWHM / Math.Sqrt(8 * Math.Log(2));
        }

        public static double StdDev_To_FWHM(double aStdDev)
        {
            return aStdDev * Math.Sqrt(8 * Math.Log(2));
        }

        public static double Area_To_Amplitude(double aArea, double aStdDev)
        {
            // Example: area 100 with σ 2 gives an amplitude of about 19.95.
            return aArea / aStdDev / Math.Sqrt(2 * Math.PI);
        }

        public static double Amplitude_To_Area(double aAmplitude, double aStdDev)
        {
            return aAmplitude * aStdDev * Math.Sqrt(2 * Math.PI);
        }
    }

    public class GaussPeakParameter : FunctionParameters
    {
        public readonly double Amplitude;
        public readonly double Position;
        public readonly double Width_StdDev;

        public GaussPeakParameter(double amplitude, double position, double width_stddev)
        {
            this.Amplitude = amplitude;
            this.Position = position;
            this.Width_StdDev = width_stddev;
        }

        public static GaussPeakParameter MakeGaussPeakParameter(ProjectedSpectralLine projectedSpectralLine, TimeSpan aIntegrationTime, ISpectralPeakWidthProvider peakWidthProvider)
        {
            double widthStdDev = GaussFunctionParameterConversion.FWHM_To_StdDev((double)peakWidthProvider.GetPeakWidth_Pixels_For_WavelengthAtPixel(projectedSpectralLine.WL, projectedSpectralLine.ProjectedToPixel));
            // Example: requesting 2 s against a line stored for 1 s doubles the peak area.
            double integrationTimeRatio = aIntegrationTime.TotalSeconds / projectedSpectralLine.IntegrationTime.TotalSeconds;
            return new GaussPeakParameter(GaussFunctionParameterConversion.Area_To_Amplitude((double)projectedSpectralLine.I * integrationTimeRatio, widthStdDev), projectedSpectralLine.ProjectedToPixel, widthStdDev);
        }
    }

    public class GaussFunctionObject : FunctionObject<GaussPeakParameter>
    {
        public GaussFunctionObject(GaussPeakParameter parameters) : base(parameters)
        {
            // At x = Position the value equals Amplitude; one σ away it drops to about 0.607 ×
            // Amplitude.
            function = (double x) => Parameters.Amplitude * Math.Exp(-0.5 * (x - Parameters.Position) * (x - Parameters.Position) / (Parameters.Width_StdDev * Parameters.Width_StdDev));
        }
    }
}
