using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.TrueMatch;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.STJapanDatabase
{
    /// <summary>
    /// Read-only accessor of one library entry. An entry is one sample with one spectrum, so the
    /// same object serves as sample, spectrum and properties accessor; its properties are the
    /// entry's information (Key=Value) as strings.
    /// </summary>
    public class STJapanDatabaseAccessor : IRamanDatabaseSampleAccessor, IRamanDatabaseSpectrumAccessor, IRamanDatabaseCustomPropertiesAccessor
    {
        /// <summary>
        /// Information key of the entry's name, used as sample name and spectrum caption.
        /// </summary>
        private const string NameInformationKey = "NAME";

        private readonly ISTJapanFileManager FileManager;
        private readonly DatabaseIdentifier DBID;

        public STJapanDatabaseAccessor(ISTJapanFileManager aFileManager, DatabaseIdentifier aDBID)
        {
            FileManager = aFileManager ?? throw new ArgumentNullException(nameof(aFileManager));
            DBID = aDBID ?? throw new ArgumentNullException(nameof(aDBID));
        }

        private IReadOnlyDictionary<string, string> Information => FileManager.GetSpectrumInformationFromDatabaseId(DBID).InformationDict;

        private static NotSupportedException ReadOnlyException() => new NotSupportedException("ST Japan Databases are read-only");

        public bool IsModifiable => false;

        #region IRamanDatabaseSampleAccessor
        public void SetSampleName(string aName) => throw ReadOnlyException();

        public string GetSampleName()
        {
            return Information.TryGetValue(NameInformationKey, out string name) ? name : string.Empty;
        }

        public Guid GetSampleID() => DBID.SampleID;

        public IRamanDatabaseSpectrumAccessor AddSpectrum(Guid aSpectrumId) => throw ReadOnlyException();

        public IRamanDatabaseSpectrumAccessor GetSpectrum(Guid aSpectrumId)
        {
            if (aSpectrumId != DBID.SpectrumID)
                throw new DatabaseSpectrumDoesNotExistException("Spectrum " + aSpectrumId + " does not exist.");
            return this;
        }

        public void RemoveSpectrum(Guid aSpectrumId) => throw ReadOnlyException();

        public ICollection<Guid> GetSpectraIDs() => new List<Guid> { DBID.SpectrumID };

        public IRamanDatabaseCustomPropertiesAccessor GetPropertiesAccessor() => this;

        public void AddToCategory(Guid aCategoryId) => throw ReadOnlyException();

        public void RemoveFromCategory(Guid aCategoryId) => throw ReadOnlyException();

        public ICollection<SampleCategory> GetCategoryMembership()
        {
            return FileManager.GetSampleCategoriesByBitmask(FileManager.GetSpectrumInformationFromDatabaseId(DBID).MemberOfLibraryBitMask);
        }
        #endregion

        #region IRamanDatabaseSpectrumAccessor
        public double GetExcitationWavelength() => FileManager.GetSpectrumFromDatabaseId(DBID).ExcitationWavelength;

        public Guid GetSpectrumId() => DBID.SpectrumID;

        public void WriteRamanData(DatabaseSpectrum aData, DatabaseSpectrumKind aSpectrumKind) => throw ReadOnlyException();

        public void DeleteRamanData(DatabaseSpectrumKind aSpectrumKind) => throw ReadOnlyException();

        /// <summary>
        /// The library stores equidistant spectra over relative wavenumbers; the original,
        /// arbitrary-spaced form is made from it on the spectrum's own points in nanometers.
        /// </summary>
        public DatabaseSpectrum ReadRamanData(DatabaseSpectrumKind aSpectrumKind)
        {
            STJapanSpectrumStruct spectrum = FileManager.GetSpectrumFromDatabaseId(DBID);
            var identifier = new DatabaseIdentifier { DatabaseID = DBID.DatabaseID, SampleID = DBID.SampleID, SpectrumID = DBID.SpectrumID };
            var equidistant = new EquidistantRamanSpectrum(identifier, GetSampleName(), spectrum.ExcitationWavelength, spectrum.YValues.ToArray(),
                new LinearStepsTransformation(spectrum.FirstX, spectrum.StepX), GetCategoryMembership().Select(c => c.CategoryID).ToArray());

            switch (aSpectrumKind)
            {
                case DatabaseSpectrumKind.EquidistantSearchSpectrum:
                    return equidistant;
                case DatabaseSpectrumKind.ArbitrarySpacedOriginalSpectrum:
                    return EquidistantHelper.CreateArbitrarySpacedRamanSpectrum(equidistant);
                default:
                    return null;
            }
        }
        #endregion

        #region IRamanDatabaseCustomPropertiesAccessor
        public ICustomPropertyModifier GetModifiableInterface() => null;

        public ICollection<string> GetPropertyKeys() => Information.Keys.ToList();

        public ICollection<Tuple<string, Type>> GetPropertyKeysTypes() => Information.Keys.Select(k => Tuple.Create(k, typeof(string))).ToList();

        public PropertyType GetProperty<PropertyType>(string Key) => (PropertyType)GetPropertyAsObject(Key);

        public object GetPropertyAsObject(string Key) => Information[Key];

        public IDictionary<string, object> GetPropertiesAsObjects() => Information.ToDictionary(kv => kv.Key, kv => (object)kv.Value);

        public void SetProperty(string Key, object Value) => throw ReadOnlyException();

        public void DeleteProperty(string Key) => throw ReadOnlyException();

        public void CommitChanges() => throw ReadOnlyException();
        #endregion
    }
}
