/*
 * Models a one-dimensional CCD chip that turns spectral lines into a synthetic camera spectrum.
 * GetSpectrumFromLines gets pixel wavelengths from a spectrograph model and keeps the lines inside
 * that span. It then projects those lines onto pixels, builds one Gaussian per line, and sums them
 * per pixel. Each summed profile is converted to CCD counts, and the repeated spectra are
 * accumulated. The chip passes itself to the spectrograph and projection code as an
 * IOpticalRangeToPixelConversion, and each member of that interface forwards to a converter built
 * once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrumEvaluation;


namespace ElvoTra.SpectrumGeneration
{
    /// <summary>
    /// One dimensional instance of a SpectralCCDChip for spectrum generation
    /// </summary>
    public class SpectralCameraModel: IOpticalRangeToPixelConversion
    {
        /// <summary>
        /// Properties of this chip
        /// </summary>
        public readonly CCDProperties Properties;
        
        /// <summary>
        /// Set once from the pixel geometry and the optical-center pixel; all position, width and
        /// pixel queries route through it.
        /// </summary>
        private readonly IOpticalRangeToPixelConversion pixelToDistanceConverter;


        /// <summary>
        /// Creates a SpectralCameraModel with PixelNrAtOpticalCenter in the middle of the chip.
        /// </summary>
        public SpectralCameraModel(CCDPixelsInfos pixelInfos, CCDProperties properties) : this(pixelInfos, pixelInfos.NumberOfXPixels / 2, properties)
        {
        }

        /// <summary>
        /// Creates a SpectralCameraModel
        /// </summary>
        public SpectralCameraModel(CCDPixelsInfos pixelInfos, int PixelNrAtOpticalCenter, CCDProperties properties)
        {
            this.Properties = properties;
            // The optical-center pixel only reaches the converter; the two-argument constructor
            // passes NumberOfXPixels / 2, e.g. 512 for 1024 pixels.
            pixelToDistanceConverter = new CCDChip_PixelToDistanceConverter(pixelInfos, PixelNrAtOpticalCenter);
        }

        /// <summary>
        /// Model of an AndorNewton970 Camera
        /// </summary>
        public static SpectralCameraModel AndorNewton970
        {
            // Each read builds a new model, so callers never share an instance; the center pixel
            // comes from the two-argument constructor.
            get
            {
                return
                    new SpectralCameraModel(
                        new CCDPixelsInfos(1600, 128, 16, 16),
                        new CCDProperties(2, 12, 300, 1e-3, UInt16.MaxValue)
                        );
            }
        }


        /// <summary>
        /// Model of an AndorIDus401 Camera
        /// </summary>
        public static SpectralCameraModel AndorIDus401
        {
            get
            {
                return
                    new SpectralCameraModel(
                        new CCDPixelsInfos(1024, 128, 26, 26),
                        new CCDProperties(2, 12, 580d, 1e-3, UInt16.MaxValue)
                    );
            }
        }

        /// <summary>
        /// Generates a CCD signal which iluminate with a given spectrumLines from with position and integration time and have been spectral dispersed by a SpectralDispersion Model
        /// </summary>
        public IEnumerable<float> GetSpectrumFromLines(TimeSpan aIntegrationTime, int accumulations,
            IEnumerable<SpectralLine> spectralLines, ISpectralDispersion aSpectrographModel,
            SpectrographPosition aSpectrographPosition, ISpectralPeakWidthProvider aPeakWidthProvider, bool withNoise)
        {
            // Properties equal to CCDProperties.Invalid stop generation before any work, since the
            // conversion to CCD counts below uses them.
            if (Properties.Equals(CCDProperties.Invalid))
            {
                throw new ArgumentNullException("Cannot create Spectrum without CCD-Properties");
            }
            // Zero or negative accumulations would leave nothing to accumulate.
            if (accumulations <= 0)
            {
                throw new ArgumentException("accumulations must be > 0");
            }

            var allPixelWaveLenghts =
                aSpectrographModel.GetWavelenghtsOfAllPixels_ForSpectrumGeneration(aSpectrographPosition,
                    this);

            // Only the first and last pixel wavelengths are compared. Min and Max make the span
            // correct whether wavelength rises or falls along the chip; interior pixels are taken
            // to lie between them.
            var smallestWavelength = Math.Min(allPixelWaveLenghts.First().Value, allPixelWaveLenghts.Last().Value);
            var largestWavelength = Math.Max(allPixelWaveLenghts.First().Value, allPixelWaveLenghts.Last().Value);

            Func<SpectralLine, bool> LinesInFocus_WOBorder =
                delegate(SpectralLine aLine)
                {
                    // Both bounds are inclusive, so a line exactly at an end pixel's wavelength is
                    // kept.
                    return aLine.WL.Value >= smallestWavelength && aLine.WL.Value <= largestWavelength;
                };


            Func<ProjectedSpectralLine, bool> Line_ProjectedOntoSpectrum =
                delegate(ProjectedSpectralLine aProjectedLine)
                {
                    // Projected positions from 0 up to the pixel count, both inclusive, pass.
                    // Count() enumerates the converter's pixels again for every line tested.
                    return aProjectedLine.ProjectedToPixel >= 0 &&
                           aProjectedLine.ProjectedToPixel <= ((IOpticalRangeToPixelConversion)this).Pixels.Count();
                };


            //here starts the magic...
            //1. Select all Lines
            //2. Project Lines from SpectrographPosition on CCD Chip
            //3. Select only projected Lines which are intersecting the chip
            //4. make GaussPeakParameter
            //5. make GaussCurves
            var GaussFunctions =
                spectralLines.Where( LinesInFocus_WOBorder)
                    .Select(aLine => ProjectedSpectralLine.ProjectLineWithSpectrographToCamera(aLine,aSpectrographModel,aSpectrographPosition,this))
                    .Where( Line_ProjectedOntoSpectrum)
                    .Select( projectedSpectralLine => GaussPeakParameter.MakeGaussPeakParameter(projectedSpectralLine, aIntegrationTime,aPeakWidthProvider))
                    .Select( gaussParameters => new GaussFunctionObject(gaussParameters) )
                    .ToList();
            //.. ready at last - now splat it..
            
            var ManySingleSpectra = Enumerable.Range(0, accumulations).Select(_ =>
                ((IOpticalRangeToPixelConversion)this).Pixels.Select(pixel =>
                        GaussFunctions.Select(GaussFunction => GaussFunction.CalculateFunctionValue(pixel)).Sum())
                    .ToCCDSpectrum(Properties, withNoise).ToList());

            // ManySingleSpectra is lazy, so AccumulateSpectra drives it. Each of the accumulation
            // passes recomputes every pixel's Gaussian sum and calls ToCCDSpectrum afresh, with
            // noise when withNoise is set.
            var accumulatedSpectrum = SpectrumEvaluationFunctions.AccumulateSpectra(ManySingleSpectra, true);

            // Returned as AccumulateSpectra produced it.
            return accumulatedSpectrum;
            
        }


        #region IOpticalRangeToPixelConversion implementation
        /// <summary>
        /// These are explicit interface implementations, reachable only through the interface,
        /// which is why the code above casts this before reading Pixels.
        /// </summary>
        double IOpticalRangeToPixelConversion.OpticalPosition_umToPixel(double aPosition_um)
        {
            return this.pixelToDistanceConverter.OpticalPosition_umToPixel(aPosition_um);
        }

        double IOpticalRangeToPixelConversion.PixelToOpticalPosition_um(double aPixel)
        {
            return this.pixelToDistanceConverter.PixelToOpticalPosition_um(aPixel);
        }

        double IOpticalRangeToPixelConversion.OpticalWidth_umToPixels(double aWidth_um)
        {
            return this.pixelToDistanceConverter.OpticalWidth_umToPixels(aWidth_um);
        }

        /// <summary>
        /// GetSpectrumFromLines evaluates every Gaussian at each of these integer pixels, once per
        /// accumulation.
        /// </summary>
        IEnumerable<int> IOpticalRangeToPixelConversion.Pixels
        {
            get { return this.pixelToDistanceConverter.Pixels; }
        }
        #endregion
    }
}
