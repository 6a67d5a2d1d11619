/*
 * Serializable pair of a grating and a spectrograph position. It offers a shared invalid marker
 * and a factory-made one, both with a grating of invalid type and number and a center wavelength
 * of NaN.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.SpectrographService.Contracts
{
    [Serializable]
	[ExcludeFromCodeCoverage]
	public class GratingPosition
    {
		/// <summary>
		/// Equals is not overridden, so comparing with Invalid is by reference, and a copy made by
		/// deserialization would not match.
		/// </summary>
		public static readonly GratingPosition Invalid = new GratingPosition(new Grating(GratingType.invalid, GratingNr.invalid, 0, string.Empty, TurretNr.One), new SpectrographPosition(new ElvoTra.SpectrographMath.Wavelength(Double.NaN)));
		public static GratingPosition InvalidUHTSPosition(int uhtsStepPosition)
		{
			return new GratingPosition(new Grating(GratingType.invalid, GratingNr.invalid, 0, string.Empty, TurretNr.One), new UHTSSpectrographPosition(new ElvoTra.SpectrographMath.Wavelength(Double.NaN), uhtsStepPosition));
		}

		public readonly Grating Grating;
		public readonly SpectrographPosition SpectrographPosition;

		public GratingPosition(Grating aGrating, SpectrographPosition aPosition)
        {
			Grating = aGrating;
			SpectrographPosition = aPosition;
        }
		public override string ToString()
		{
			return $"{Grating}: {SpectrographPosition.CenterWavelength}";
		}
	}
}
