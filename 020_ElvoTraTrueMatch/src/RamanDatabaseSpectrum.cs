/*
 * Wraps one IRamanDatabaseSpectrumAccessor as a database spectrum. Every property and data read
 * goes to the accessor on each access, and nothing is cached.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
	[ExcludeFromCodeCoverage]
	public class RamanDatabaseSpectrum : IModifiableRamanDatabaseSpectrum
	{
		private readonly IRamanDatabaseSpectrumAccessor SpectrumAccessor;

		public RamanDatabaseSpectrum(IRamanDatabaseSpectrumAccessor aSpectrumAccessor)
		{
			if (aSpectrumAccessor == null)
				throw new ArgumentNullException();
			SpectrumAccessor = aSpectrumAccessor;
		}
		#region IModifiableRamanDatabaseSpectrum
		/// <summary>
		/// Read live, so GetModifiableInterface returns this or null depending on the accessor's
		/// state at the moment of the call.
		/// </summary>
		public bool IsModifiable { get { return SpectrumAccessor.IsModifiable; } }

		public IModifiableRamanDatabaseSpectrum GetModifiableInterface()
		{
			if (SpectrumAccessor.IsModifiable)
				return this;
			return null;
		}
		#endregion

		#region IRamanDatabaseSpectrum
		public double ExcitationWavelength
		{
		    get => SpectrumAccessor.GetExcitationWavelength();
		}

			public Guid SpectrumId
				{
				get { return SpectrumAccessor.GetSpectrumId(); }
				}

			/// <summary>
			/// Passes the kind straight to the accessor and returns its result without checks.
			/// </summary>
			public DatabaseSpectrum GetSpectralDataOrNull(DatabaseSpectrumKind aSpectrumKind)
			{
				return SpectrumAccessor.ReadRamanData(aSpectrumKind);
			}
		#endregion
	}
}
