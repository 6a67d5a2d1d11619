/*
 * Enumerations for HQI measure kinds and wavelet transform settings. HQIKind carries persistence
 * identifiers and display descriptions, while the wavelet enums are plain.
 */
using System;


namespace ElvoTra.Base
{
	/// <summary>
	/// The type's save attribute has Version = 3, and each member has its own save identifier and
	/// an ElvoTraDescription display text.
	/// </summary>
	[Persistence.ElvoTraSave("687F1F87-C7D2-4AE5-9BC4-96AEB413A9BB", Version = 3)]
	public enum HQIKind
	{
		[ElvoTraDescription("Correlation Coefficient")]
		[Persistence.ElvoTraSave("89D2F18E-59F7-4C1D-B641-771312DE039E")]
		CorrelationCoefficient,
		[ElvoTraDescription("Absolute Difference")]
		[Persistence.ElvoTraSave("A2140E55-9302-4E8B-98E9-4ADA2EA3B64A")]
		AbsoluteDifference,
		[ElvoTraDescription("Least Squares")]
		[Persistence.ElvoTraSave("A9D0B231-C443-46AF-A72C-835698031FD0")]
		LeastSquares,
		[ElvoTraDescription("Euclidean Distance")]
		[Persistence.ElvoTraSave("55CF1516-A322-43DA-B147-2DAF32F15642")]
		EuclideanDistance,
		/// <summary>
		/// Peaks, Hilbert and PearsonsCorrelation are marked FirstVersion = 3; the four earlier
		/// members have no FirstVersion.
		/// </summary>
		[ElvoTraDescription("Peaks")]
		[Persistence.ElvoTraSave("3E0C5B8B-2F49-4E7C-9E55-6A1B7C2D9F41", FirstVersion = 3)]
		Peaks,
		[ElvoTraDescription("Hilbert")]
		[Persistence.ElvoTraSave("B7A4D0E2-95C3-4F1A-8D6E-0C2F4B7A9E13", FirstVersion = 3)]
		Hilbert,
		[ElvoTraDescription("Pearson's Correlation")]
		[Persistence.ElvoTraSave("5D2E8A41-7C3B-4B9F-A0E6-3F1D9C8B2A57", FirstVersion = 3)]
		PearsonsCorrelation,
	}


	public enum WaveletBoundaryPolicy
	{
		Periodic,
		PeriodicMirror,
		PeriodicPointReflection,
		ContinueBorder,
	}
	public enum WaveletKind
	{
		Haar,
		Daubechie4,
		Daubechie8,
		Daubechie16,
		Symlet2,
		Symlet4,
		Symlet8,
		Symlet16
	}


}
