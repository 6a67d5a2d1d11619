/*
 * Declares the contracts for reading an ST Japan spectral database: unit enums, access-mask
 * providers, a file manager, a sample-category lookup table and a stream factory. The file manager
 * is opened on a database path and exposes store information. It works with a 64-bit substance
 * bitmask that SetSubstancesBitmask sets, and it fetches spectra, information, peak tables and
 * chemical structures by DatabaseIdentifier. The category lookup table maps between such bitmasks
 * and category Guids, with spectrum counts supplied through SetSpectraCountInCategories.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ElvoTra.STJapanDatabase
{
    public enum STJapanXUnit : uint
    {
        RelativeWavenumber = 0
    };

    public enum STJapanYUnit: uint
    {
        Intensity = 0
    };

    public interface IAccessMaskProvider
    {
        ulong ProvideAccessMask();
    }

    public interface IAdjustableMaskProvider : IAccessMaskProvider
    {
        /// <summary>
        /// Lets the mask behind ProvideAccessMask come from another IAccessMaskProvider supplied at
        /// run time.
        /// </summary>
        void SetProvider(IAccessMaskProvider aProvider);
    }

    public interface ISTJapanFileManager : IDisposable
    {
        void Open(string aDatabaseFilePath);

        bool IsOpen { get; }

        void Close();

        ElvoTra.TrueMatch.StructuredDataStoreInformation GetStoreInformation();

        void SetSubstancesBitmask(ulong aBitmask);

        ulong GetAvailableSubstancesBitmask(bool applyUserSelection = true);

        ElvoTra.TrueMatch.DatabaseInfo DatabaseInfo { get; }

        int AccessibleSpectraCount { get; }

        /// <summary>
        /// aSpectrumId is optional and defaults to null, so a caller may pass only the sample id.
        /// </summary>
        ElvoTra.TrueMatch.Contracts.DatabaseIdentifier DBIdFromSampleId(string aSampleId, string aSpectrumId = null);

        ICollection<ElvoTra.TrueMatch.Contracts.DatabaseIdentifier> GetAvailableDBIDs();

        STJapanSpectrumStruct GetSpectrumFromDatabaseId(ElvoTra.TrueMatch.Contracts.DatabaseIdentifier aDBID);

        STJapanSpectrumInformation GetSpectrumInformationFromDatabaseId(ElvoTra.TrueMatch.Contracts.DatabaseIdentifier aDBID);

        STJapanSpectrumPeakTable GetSpectrumPeakTableFromDatabaseId(ElvoTra.TrueMatch.Contracts.DatabaseIdentifier aDBID);

        STJapanChemicalStructure GetChemicalStructureFromDatabaseId(ElvoTra.TrueMatch.Contracts.DatabaseIdentifier aDBID);

        ICollection<ElvoTra.TrueMatch.SampleCategory> GetSampleCategoriesByBitmask(ulong aBitmask);
        ICollection<ElvoTra.TrueMatch.SampleCategoryWithCount> GetSampleCategoriesWithCountByBitmask(ulong aBitmask);

        ulong GetBitmaskBySampleCategories(ICollection<Guid> SampleCategoryIds);
    }

    public interface ISTJapanSampleCategoryLookupTable
    {
        void FillByDatabaseVersion(uint aDBVersion);

        void SetSpectraCountInCategories(IDictionary<ElvoTra.TrueMatch.SampleCategory, uint> SpectraInCategories);

        ICollection<ElvoTra.TrueMatch.SampleCategory> GetCategoriesByBitmask(ulong aBitmask);

        ICollection<ElvoTra.TrueMatch.SampleCategoryWithCount> GetCategoriesWithSpectraCountByBitmask(ulong aBitmask);

        ulong GetBitmaskByCategoryIds(ICollection<Guid> CategoryIds);
    }

    public interface IStreamFactory
    {
        Stream CreateStream(string path);
        /// <summary>
        /// Pairs with CreateStream, so the factory that opens a stream is also the one that
        /// releases it.
        /// </summary>
        void DisposeStream(Stream aStream);
    }
}
