/*
 * Raman spectrum on an evenly spaced wavenumber axis: a LinearStepsTransformation gives start and
 * step, the constructor derives the final wavenumber from them and the point count, and sample
 * categories default to empty.
 */
using System;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch.Contracts;

public record EquidistantRamanSpectrum : DatabaseSpectrum
{
    public LinearStepsTransformation TransWavenumbers { get; init; }
    public System.Guid[] SampleCategories { get; init; }
    public double LastXWavenumbers { get; init; }

    public EquidistantRamanSpectrum(DatabaseIdentifier Identifier, string Caption, double ExcitationWavelength, float[] YData, LinearStepsTransformation TransWavenumbers,System.Guid[] SampleCategories = null) : base(Identifier, Caption, ExcitationWavelength, YData)
    {
        this.TransWavenumbers = TransWavenumbers;
        // A null argument becomes an empty array, so the constructor never leaves this null.
        this.SampleCategories = SampleCategories ?? new System.Guid[0];
        // The last point sits at index Length-1, e.g. StartX 200, StepX 2 and 1024 values give 200
        // + 2*1023 = 2246; a with-expression changing YData or TransWavenumbers keeps the old
        // value.
        this.LastXWavenumbers = this.TransWavenumbers.StartX + this.TransWavenumbers.StepX * (this.YData.Length - 1);
    }

    public void Deconstruct(out DatabaseIdentifier Identifier, out string Caption, out double ExcitationWavelength, out float[] YData, out LinearStepsTransformation TransWavenumbers, out System.Guid[] SampleCategories)
    {
        (Identifier, Caption, ExcitationWavelength, YData, TransWavenumbers, SampleCategories) = (this.Identifier, this.Caption, this.ExcitationWavelength, this.YData, this.TransWavenumbers, this.SampleCategories);
    }
}
