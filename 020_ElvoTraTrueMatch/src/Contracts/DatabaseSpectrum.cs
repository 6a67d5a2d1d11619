/*
 * Base record for database spectra, holding identifier, caption, excitation wavelength and
 * intensities, with NumValues taken from YData's length.
 */
namespace ElvoTra.TrueMatch.Contracts;

public abstract record DatabaseSpectrum(DatabaseIdentifier Identifier, string Caption, double ExcitationWavelength, float[] YData)
{
    public DatabaseIdentifier Identifier { get; init; } = Identifier;
    public double ExcitationWavelength { get; init; } = ExcitationWavelength;

    public float[] YData { get; init; } = YData;
    /// <summary>
    /// Fixed at construction: a with-expression that replaces YData copies the old count.
    /// </summary>
    public int NumValues { get; init; } = YData.Length;
    public string Caption { get; set; } = Caption;
}
