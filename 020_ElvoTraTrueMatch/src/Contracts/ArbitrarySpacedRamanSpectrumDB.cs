/*
 * Raman spectrum record that stores its x positions explicitly, as one nanometer value per point,
 * beside the intensities kept by the base record, and deconstructs into the five constructor
 * values.
 */
using System.Collections.Generic;

namespace ElvoTra.TrueMatch.Contracts;

public record ArbitrarySpacedRamanSpectrumDB : DatabaseSpectrum
{
    public double[] XDataNanometer { get; init; }
    /// <summary>
    /// A public field that the constructor does not set, so it is null until a caller assigns it.
    /// </summary>
    public Dictionary<string, object> MetaData;


    public ArbitrarySpacedRamanSpectrumDB(DatabaseIdentifier Identifier, string Caption, double ExcitationWavelength, double[] XDataNanometer, float[] YData) : base(Identifier, Caption, ExcitationWavelength, YData)
    {
        this.XDataNanometer = XDataNanometer;
    }

    public void Deconstruct(out DatabaseIdentifier Identifier, out string Caption, out double ExcitationWavelength, out double[] XDataNanometer, out float[] YData)
    {
        (Identifier, Caption, ExcitationWavelength, XDataNanometer, YData) = (this.Identifier, this.Caption, this.ExcitationWavelength, this.XDataNanometer, this.YData);
    }
}
