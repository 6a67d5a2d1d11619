/*
 * Presents one database sample on top of an IRamanDatabaseSampleAccessor, turning spectrum
 * accessors into spectrum objects through the IDatabaseSpectrumFactory delegate. The sample info,
 * modifiability flag and spectrum count are cached. They are filled in the constructor, the count
 * is refreshed after each add or delete, and the name is updated by SetSampleName. All other reads
 * and writes pass straight through to the accessor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
	[ExcludeFromCodeCoverage]
	public class RamanDatabaseSample : IModifiableRamanDatabaseSample
	{
		private readonly IRamanDatabaseSampleAccessor SampleAccessor;
		private readonly IDatabaseSpectrumFactory SpectrumFactory;

		public RamanDatabaseSample(IRamanDatabaseSampleAccessor DBAccessor, IDatabaseSpectrumFactory aSpectrumFactory)
		{
			if (DBAccessor == null)
				throw new ArgumentNullException();
			if (aSpectrumFactory == null)
				throw new ArgumentNullException();

			SampleAccessor = DBAccessor;
			SpectrumFactory = aSpectrumFactory;

			// Fills the cached properties at construction, so the accessor must already answer ID,
			// name and spectrum queries here.
			updateSampleInfos();
		}

		private void updateSampleInfos()
		{
			IsModifiable = SampleAccessor.IsModifiable;
			SampleInfo = new DatabaseSampleInfo(SampleAccessor.GetSampleID(), SampleAccessor.GetSampleName());
			var tmp = SampleAccessor.GetSpectraIDs();
			// Counts with LongCount and casts to ulong; the same recount follows every add and
			// delete.
			SpectraCount = (ulong)tmp.LongCount();
		}

		#region protected
		public bool IsModifiable { get; private set; }

		public IModifiableRamanDatabaseSample GetModifiableInterface()
		{
			// Checks the accessor's current flag rather than the cached IsModifiable, which is
			// only read at construction.
			if (SampleAccessor.IsModifiable)
				return this;
			return null;
		}
		#endregion protected

		#region IRamanDatabaseSample Members
		public DatabaseSampleInfo SampleInfo { get; private set; }

		public ulong SpectraCount { get; private set; }

		/// <summary>
		/// Builds a new list on every call, with one factory call per spectrum ID. A sample without
		/// spectra yields an empty list.
		/// </summary>
		public ICollection<IRamanDatabaseSpectrum> GetSpectra()
		{
			List<IRamanDatabaseSpectrum> tmp = new List<IRamanDatabaseSpectrum>();
			foreach (Guid i in SampleAccessor.GetSpectraIDs())
			{
				IRamanDatabaseSpectrumAccessor spectrumAccessor = SampleAccessor.GetSpectrum(i);
				tmp.Add(SpectrumFactory(spectrumAccessor));
			}
			return tmp;
		}

		public ICollection<Guid> GetSpectraIDs()
		{
			return SampleAccessor.GetSpectraIDs();
		}

		public IRamanDatabaseSpectrum GetSpectrumByID(Guid aSpectrumId)
		{
			IRamanDatabaseSpectrumAccessor spectrumAccessor = SampleAccessor.GetSpectrum(aSpectrumId);
			return SpectrumFactory(spectrumAccessor);
		}

		public DatabaseSpectrum GetSpectralDataByID(Guid aSpectrumId, DatabaseSpectrumKind aSpectrumKind)
		{
			return SampleAccessor.GetSpectrum(aSpectrumId).ReadRamanData(aSpectrumKind);
		}

		public ICustomPropertyReader GetPropertyReader()
		{
			return SampleAccessor.GetPropertiesAccessor();
		}

		public ICollection<SampleCategory> GetCategoryMembership()
		{
			return SampleAccessor.GetCategoryMembership();
		}

		#endregion

		#region IModifiableRamanDatabaseSample
		public void SetSampleName(string aName)
		{
			SampleAccessor.SetSampleName(aName);
			// Keeps the existing SampleID and replaces only the name in the cached struct.
			SampleInfo = new DatabaseSampleInfo(SampleInfo.SampleID, aName);
		}

		public void AddSpectralData(DatabaseSpectrum aSpectrum, DatabaseSpectrumKind aSpectrumKind)
		{
			// The new spectrum entry is keyed by the spectrum's own SpectrumID and receives the
			// data under the given kind.
			SampleAccessor.AddSpectrum(aSpectrum.Identifier.SpectrumID).WriteRamanData(aSpectrum, aSpectrumKind);

			// The count is re-read from the accessor rather than incremented, so it matches
			// whatever the accessor now holds.
			var tmp = SampleAccessor.GetSpectraIDs();
			SpectraCount = (ulong)tmp.LongCount();
		}

		public void DeleteSpectrum(Guid aSpectrumId)
		{
			SampleAccessor.RemoveSpectrum(aSpectrumId);
			var tmp = SampleAccessor.GetSpectraIDs();
			SpectraCount = (ulong)tmp.LongCount();
		}

		/// <summary>
		/// Returns the same accessor object as GetPropertyReader, typed as the modifying interface.
		/// </summary>
		public ICustomPropertyModifier GetPropertyModifier()
		{
			return SampleAccessor.GetPropertiesAccessor();
		}

		public void AddSampleToCategory(Guid aCategoryID)
		{
			SampleAccessor.AddToCategory(aCategoryID);
		}

		public void RemoveSampleFromCategory(Guid aCategoryID)
		{
			SampleAccessor.RemoveFromCategory(aCategoryID);
		}
		#endregion

	}
}
