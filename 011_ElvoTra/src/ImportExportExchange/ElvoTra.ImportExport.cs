/*
 * Declares immutable record types for a spectrum with its spatial and spectral transformations and
 * optional metadata, plus integer sizes for cubes and images.
 */
using System.Runtime.CompilerServices;


namespace ElvoTra.ImportExportExchange 
{
    /// <summary>
    /// Record equality compares SpectrumData by array reference, not by its element values; omitted
    /// optional members default to null.
    /// </summary>
    public record Spectrum(float[] SpectrumData,
                       SpaceTransformation Location,
                       SpectrumTransformation SpectrumTransformation,
                       string Caption = null,
                       string Unit = null,
                       double? ExcitationWavelength = null,                       
                       PortableCSInfo PortableCSInfo = null);

    public record CubeSize(int SizeX, int SizeY, int SizeZ);
    public record ImageSize(int SizeX, int SizeY);
}
