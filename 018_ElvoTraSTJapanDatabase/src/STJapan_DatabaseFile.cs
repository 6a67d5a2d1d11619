/*
 * Presents an opened ST Japan library file as a read-only Raman database, delegating all file work
 * to an ISTJapanFileManager and building samples through the injected sample factory.
 * OpenDatabaseFile must succeed before any read or filter method; each of them checks IsOpen first
 * and throws otherwise. Reads go from the file manager's list of database identifiers to one
 * STJapanDatabaseAccessor per sample, which the factory turns into a sample object. The category
 * filter is a bitmask held by the file manager and set through ApplySampleCategoryFilter;
 * creation, writing and custom properties are refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.TrueMatch;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.STJapanDatabase
{
    class STJapan_DatabaseFile : IStructuredDataStore, IDatabaseFile, IDisposable, IRamanDatabase, IGetModifiableInterface<IModifiableRamanDatabase>, IRamanDatabaseAccessorsFactory
    {
        /// <summary>
        /// Owned by this object: Dispose disposes it.
        /// </summary>
        private readonly ISTJapanFileManager FileManager;
        private readonly IDatabaseSampleFactory DBSampleFactory;

        #region Constructor and Deconstructor

        /// <summary>
        /// Both dependencies are required; a null throws before any field is set.
        /// </summary>
        public STJapan_DatabaseFile(ISTJapanFileManager aFileManager, IDatabaseSampleFactory aSampleFactory)
        {
            if (aFileManager == null)
                throw new ArgumentNullException("aFileManager");
            if (aSampleFactory == null)
                throw new ArgumentNullException("aSampleFactory");

            FileManager = aFileManager;
            DBSampleFactory = aSampleFactory;
        }

        #region IDisposable Support
        private bool disposedValue = false; // Dient zur Erkennung redundanter Aufrufe.

        /// <summary>
        /// Only the first call disposes the file manager and later calls do nothing; with no
        /// finalizer, the file manager is released only through an explicit Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    FileManager.Dispose();
                }
                disposedValue = true;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
        }
        #endregion

        #endregion

        #region IStructuredDataStore

        StructuredDataStoreInformation IStructuredDataStore.GetStoreInformation()
        {
            return FileManager.GetStoreInformation();
        }
        #endregion

        #region IDatabaseFile Implementierung

        bool IDatabaseFile.IsModifiable
        {
            get { return false; }
        }

        void IDatabaseFile.CreateDatabaseFile(string aFilePath, Guid aDatabaseId, string aDatabaseName)
        {
            throw new NotSupportedException("ST Japan Databases cannot be created");
        }

        void IDatabaseFile.OpenDatabaseFile(string aFilePath, bool ReadWrite)
        {
            if (string.IsNullOrEmpty(aFilePath))
                throw new ArgumentException("aFilePath must not be empty/null");

            // Any read-write request is rejected before the file manager is touched.
            if (ReadWrite == true)
                throw new ArgumentException("ST Japan Databases can only be opened Read-Only");

            FileManager.Open(aFilePath);
        }

        #endregion

        #region IRamanDatabase
        DatabaseInfo IRamanDatabase.DatabaseInfo
        {
            get { return FileManager.DatabaseInfo; }
        }

        ICollection<DatabaseSpectrum> IRamanDatabase.GetRamanData(DatabaseSpectrumKind aSpectrumKind, IProgress<IProgressReportPercentage> aProgress, CancellationToken? ct)
        {
            if (!FileManager.IsOpen)
                throw new Exception("No open Database");

            List<DatabaseSpectrum> RamanData = new List<DatabaseSpectrum>();

            // Fetched once; the progress total is the number of samples, not of spectra.
            var AvailableDBIDs = FileManager.GetAvailableDBIDs();
            var progressIdentifier = new ProgressReportSteps(AvailableDBIDs.Count, aProgress);

            int Counter = 0;
            foreach (DatabaseIdentifier aDBID in AvailableDBIDs)
            {
                IRamanDatabaseSampleAccessor SampleAccessor = CreateSampleAccessor(aDBID.SampleID.ToString());
                // The factory builds the sample from the accessor; GetSampleByIDOrNull and
                // GetAllSamples build samples the same way.
                IRamanDatabaseSample Sample = DBSampleFactory.Invoke(SampleAccessor);

                foreach (IRamanDatabaseSpectrum aSpectrum in Sample.GetSpectra())
                {
                    // Spectra that have no data of the requested kind return null and are skipped.
                    DatabaseSpectrum DBSpec = aSpectrum.GetSpectralDataOrNull(aSpectrumKind);

                    if (DBSpec != null)
                    {
                        // The identifier is overwritten with the open file's database ID and the
                        // owning sample's ID before the spectrum is collected.
                        DBSpec.Identifier.DatabaseID = FileManager.DatabaseInfo.DatabaseID;
                        DBSpec.Identifier.SampleID = Sample.SampleInfo.SampleID;
                        RamanData.Add(DBSpec);
                    }
                }

                ++Counter;

                // Cancellation is checked after each sample, so a request takes effect only once
                // the current sample is done.
                if (ct != null)
                    ct.Value.ThrowIfCancellationRequested();
                // Progress advances in steps of 100 samples: with 250 samples, 100 is added after
                // the 100th and after the 200th, and the last 50 are not reported here.
                if (Counter % 100 == 0)
                    progressIdentifier.AddToCurrentStep(100);
            }
            return RamanData;
        }

        DatabaseSpectrum IRamanDatabase.GetRamanDataByIDOrNull(DatabaseIdentifier aIdentifier, DatabaseSpectrumKind aSpectrumKind)
        {
            if (!FileManager.IsOpen)
                throw new Exception("No open Database");

            // An unknown identifier throws instead of returning null; the spectrum is then read
            // through an accessor resolved from the identifier's sample ID.
            if (!FileManager.GetAvailableDBIDs().Contains(aIdentifier))
                throw new Exception("Sample with given Identifier not found");


            IRamanDatabaseSpectrumAccessor SpectrumAccessor = CreateSpectrumAccessor(aIdentifier.SampleID.ToString(), aIdentifier.SpectrumID.ToString());
            return SpectrumAccessor.ReadRamanData(aSpectrumKind);
        }


        IRamanDatabaseSample IRamanDatabase.GetSampleByIDOrNull(Guid aSampleID)
        {
            if (!FileManager.IsOpen)
                throw new Exception("No open Database");

            // Takes the first identifier whose sample ID matches; when none does, the method
            // returns null instead of throwing.
            DatabaseIdentifier SampleDBID = FileManager.GetAvailableDBIDs().FirstOrNull(dbid => dbid.SampleID.Equals(aSampleID));

            if (SampleDBID == null)
                return null;

            IRamanDatabaseSampleAccessor SampleAccessor = CreateSampleAccessor(SampleDBID.SampleID.ToString());
            return DBSampleFactory.Invoke(SampleAccessor);
        }

        ICollection<IRamanDatabaseSample> IRamanDatabase.GetAllSamples(IProgress<IProgressReportPercentage> aProgress, CancellationToken? ct)
        {
            if (!FileManager.IsOpen)
                throw new Exception("No open Database");


            var AvailableDBIDs = FileManager.GetAvailableDBIDs();
            var progressIdentifier = new ProgressReportSteps(AvailableDBIDs.Count, aProgress);

            // Capacity is the identifier count, since exactly one sample is built per identifier.
            List<IRamanDatabaseSample> AllSamples = new List<IRamanDatabaseSample>(AvailableDBIDs.Count);

            int Counter = 0;

            foreach (DatabaseIdentifier aDBID in AvailableDBIDs)
            {
                // Here cancellation is checked before each sample is built, so a cancelled token
                // stops before any work on the next sample.
                if (ct != null)
                    ct.Value.ThrowIfCancellationRequested();

                IRamanDatabaseSampleAccessor SampleAccess = CreateSampleAccessor(aDBID.SampleID.ToString());
                IRamanDatabaseSample Sample = DBSampleFactory.Invoke(SampleAccess);
                AllSamples.Add(Sample);

                ++Counter;

                if (Counter % 100 == 0)
                    progressIdentifier.AddToCurrentStep(100);
            }

            return AllSamples;
        }

        ICollection<SampleCategory> IRamanDatabase.GetSampleCategories()
        {
            if (!FileManager.IsOpen)
                throw new Exception("No open Database");


            // Both category queries decode the same bitmask of available substances, this one
            // without and the next one with spectra counts.
            ulong AvailableBitmask = FileManager.GetAvailableSubstancesBitmask(false);
            return FileManager.GetSampleCategoriesByBitmask(AvailableBitmask);
        }

        ICollection<SampleCategoryWithCount> IRamanDatabase.GetSampleCategoriesAndCount()
        {
            if (!FileManager.IsOpen)
                throw new Exception("No open Database");

            ulong AvailableBitmask = FileManager.GetAvailableSubstancesBitmask(false);
            return FileManager.GetSampleCategoriesWithCountByBitmask(AvailableBitmask);
        }

        void IRamanDatabase.ApplySampleCategoryFilter(ICollection<Guid> CategoriesOfInterest)
        {
            if (!FileManager.IsOpen)
                throw new Exception("No open Database");

            // null means no filter: all 64 bits set select every library. An empty collection
            // selects none with mask 0, otherwise the mask is built from the given category IDs.
            if (CategoriesOfInterest == null)
                FileManager.SetSubstancesBitmask(ulong.MaxValue);            
            else if (CategoriesOfInterest.Count == 0)
                FileManager.SetSubstancesBitmask(0);
            else
            {
                ulong NewFilterBitmask = FileManager.GetBitmaskBySampleCategories(CategoriesOfInterest);
                FileManager.SetSubstancesBitmask(NewFilterBitmask);
            }
        }

        #endregion

        #region IGetModifiableInterface
        bool IGetModifiableInterface<IModifiableRamanDatabase>.IsModifiable
        {
            get { return false; }
        }

        /// <summary>
        /// For ST Japan Databases, no Modifiable Interface exists
        /// </summary>
        /// <returns></returns>
        IModifiableRamanDatabase IGetModifiableInterface<IModifiableRamanDatabase>.GetModifiableInterface()
        {
            // Callers get null here, in line with IsModifiable returning false on both interfaces.
            return null;
        }
        #endregion

        #region IRamanDatabaseAccessorsFactory
        public IRamanDatabaseSampleAccessor CreateSampleAccessor(string aSampleId)
        {
            // The sample ID string is resolved to a full identifier by the file manager, and the
            // accessor reads through the same file manager this object owns.
            DatabaseIdentifier SampleDBID = FileManager.DBIdFromSampleId(aSampleId, null);
            return new STJapanDatabaseAccessor(FileManager, SampleDBID);
        }

        public IRamanDatabaseSpectrumAccessor CreateSpectrumAccessor(string aSampleId, string aSpectrumId)
        {
            DatabaseIdentifier SpectraDBID = FileManager.DBIdFromSampleId(aSampleId, null);
            return new STJapanDatabaseAccessor(FileManager, SpectraDBID);
        }

        public IRamanDatabaseCustomPropertiesAccessor CreatePropertiesAccessor(string aPropertiesId)
        {
            // No custom properties accessor exists for this database; each call throws
            // NotSupportedException.
            throw new NotSupportedException("ST Japan Databases have no custom properties");
        }
        #endregion
    }
}
