/*
 * Pairs a batch of spectra with the X and Y sizes passed in. The constructor copies the sequence
 * into a new list and wraps it read-only, so later changes to the caller's list do not show
 * through.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ElvoTra.CCDService.Contracts;

namespace ElvoTra.SpectroscopyClient
{
    [ExcludeFromCodeCoverage]
    public class SpectralDataAndSize
    {
        public SpectralDataAndSize(IEnumerable<SpectralCCDData<ushort>> aData, int aSizeX, int aSizeY)
        {
            Data = aData.ToList().AsReadOnly();
            SizeX = aSizeX;
            SizeY = aSizeY;
        }

        public IReadOnlyList<SpectralCCDData<ushort>> Data { get; }
        public int SizeX { get; }
        public int SizeY { get; }
    }
}
