/*
 * Represents spectral lines with a name, wavelength, intensity, reference integration time and
 * free space around the line. Emission lines from CSV are expanded into one line per order ≥ 1:
 * the wavelength is multiplied by the order, the intensity is divided by it, and the name gets an
 * order suffix. Raman peaks are turned from a wavenumber shift into an absolute wavelength. Lines
 * can be picked by id and order suffix. ProjectedSpectralLine adds the pixel where an
 * ISpectralDispersion places the line.
 */
using MathNet.Numerics;
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectrumGeneration
{
    public class SpectralLine
    {
        public readonly string Name;
        public readonly Wavelength WL;
        public readonly Intensity I;
        public readonly TimeSpan IntegrationTime;
        public readonly double FreeSpaceAroundLine_nm;


        public static IEnumerable<SpectralLine> SpectralLinesFromEmissionLinesCSV(IEnumerable<EmissionLineCSV> emissionLines, IEnumerable<int> excitationOrders, TimeSpan referenceIntegrationTime)
        {
            // Evaluated once into a list, so re-enumerating does not rebuild the lines.
            return emissionLines.SelectMany((EmissionLineCSV aLine) => CreateLinesForExcitationOrders(aLine, excitationOrders, referenceIntegrationTime)).ToList();
        }

        public static IEnumerable<SpectralLine> SelectSpectralLinesByIdAndOrders(IEnumerable<SpectralLine> availableLines, IEnumerable<string> IdsToPick, IEnumerable<int> OrdersToSelect)
        {
            Func<string, IEnumerable<int>, IEnumerable<string>> MakeLineIdsWithOrderSuffix = (string id, IEnumerable<int> orders) =>
            {
                // With no orders, the bare id is searched instead of suffixed names.
                if (!orders.Any())
                {
                    return new string[] { id };
                }

                return orders.Select((int order) => NameWithOrder(id, order));
            };

            // Matching uses substring Contains, so several ids can hit the same line and
            // duplicates stay in the result. Example: id "Hg" with orders {1,2} searches
            // "Hg_1.Order" and "Hg_2.Order".
            return IdsToPick.SelectMany((string lineId) => MakeLineIdsWithOrderSuffix(lineId, OrdersToSelect)).SelectMany((string lineId) => availableLines.Where((SpectralLine availableLineId) => availableLineId.Name.Contains(lineId))).ToList();
        }

        public static IEnumerable<SpectralLine> SpectralLinesFromRamanPeaksCSV(IEnumerable<RamanPeaksCSV> ramanPeaks, double aLaserWavelength, TimeSpan referenceIntegrationTime)
        {
            // Converts the shift from cm⁻¹ to nm⁻¹ by dividing by 1e7. Example: laser 532 nm with
            // shift 1000 gives 1/(0.0018797 − 0.0001), about 561.9 nm. Free space is fixed at 1
            // nm, and the sequence is lazy.
            return ramanPeaks.Select((RamanPeaksCSV aPeakCSV) => new SpectralLine(aPeakCSV.RamanPeakID,
                new Wavelength(1.0 / (1 / aLaserWavelength - aPeakCSV.RamanShift / 10000000.0)),
                1, new Intensity(aPeakCSV.SignalStrength), referenceIntegrationTime));
        }

        private static IEnumerable<SpectralLine> CreateLinesForExcitationOrders(EmissionLineCSV aLine, IEnumerable<int> excitationOrders, TimeSpan referenceIntegrationTime)
        {
            List<SpectralLine> linesWithOrder = new List<SpectralLine>();
            // Orders below 1 are dropped. Example: 253.65 nm at order 2 becomes 507.3 nm with half
            // the intensity.
            excitationOrders.Where((int order) => order >= 1).ToList().ForEach(delegate (int order)
            {
                // Any exception while building one order's line drops that line silently and
                // continues with the next order.
                try
                {
                    string name = NameWithOrder(aLine.EmissionLineID, order);
                    double d = aLine.WavelengthNM * order;
                    double d2 = aLine.SignalStrengthNIST / (double)order;
                    SpectralLine spectralLine = new SpectralLine(name, new Wavelength(d), aLine.SearchRangeNM, new Intensity(d2), referenceIntegrationTime);
                    linesWithOrder.Add(spectralLine);
                }
                catch
                {
                }
            });
            return linesWithOrder;
        }

        private static string NameWithOrder(string aName, int aOrder)
        {
            // Example: "Hg" with order 2 gives "Hg_2.Order"; SelectSpectralLinesByIdAndOrders
            // relies on this exact format.
            return aName + string.Format("_{0}.Order", aOrder);
        }

        protected SpectralLine(string name, Wavelength wl, double freeSpace_nm, Intensity i, TimeSpan integrationTime)
        {
            this.Name = name;
            this.WL = wl;
            this.I = i;
            this.IntegrationTime = integrationTime;
            this.FreeSpaceAroundLine_nm = freeSpace_nm;
        }
    }

    public class ProjectedSpectralLine : SpectralLine
    {
        public readonly double ProjectedToPixel;

        /// <summary>
        /// The camera model is passed on to the dispersion, which decides whether it is used.
        /// </summary>
        public static ProjectedSpectralLine ProjectLineWithSpectrographToCamera(SpectralLine aLine, ISpectralDispersion spectrographModel, SpectrographPosition spectrographPosition, IOpticalRangeToPixelConversion cameraModel)
        {
            double aProjectedPixel = spectrographModel.GetPixelOfWavelength_ForSpectrumGeneration(aLine.WL, spectrographPosition, cameraModel);
            return new ProjectedSpectralLine(aLine, aProjectedPixel);
        }

        private ProjectedSpectralLine(SpectralLine aLine, double aProjectedPixel)
            : base(aLine.Name, aLine.WL, aLine.FreeSpaceAroundLine_nm, aLine.I, aLine.IntegrationTime)
        {
            this.ProjectedToPixel = aProjectedPixel;
        }
    }
}
