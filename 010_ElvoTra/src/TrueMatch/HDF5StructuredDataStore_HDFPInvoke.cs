/*
 * Wraps an HDF5 file as a Raman spectra database. The abstract base owns the file handle and a
 * library reference count. The derived class opens or creates the file, verifies its root
 * attributes and its info and samples groups, and serves samples through accessor objects. Most
 * data operations throw while FileId is zero, so a file must be opened or created first, and
 * Dispose sets it back to zero. Sample listings walk the links of the samples group and hand each
 * name to a callback that builds an accessor and passes it to the injected sample factory. Adding
 * and removing samples are bracketed by the change strategy's before and after hooks.
 */
using HDF.PInvoke;
using System;
using System.Collections.Generic;
using System.Text;
using ElvoTra.HDF5Database;
using System.Linq;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;


namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Holds the shared HDF5 state: an open file handle, the access mode, and a process-wide count
    /// of open files that decides when the native library is closed.
    /// </summary>
    public abstract class HDF5StructuredDataStore_HDFPInvoke : IDisposable, IStructuredDataStore
    {
        /// <summary>
        /// Handle from H5F.open or H5F.create. Zero means no file is open, and the data methods
        /// test for that before touching HDF5.
        /// </summary>
        protected Int64 FileId = 0;
        /// <summary>
        /// Starts true, so a store that was never opened reports itself as not modifiable. It is
        /// later set from the open mode, or to false on creation.
        /// </summary>
        protected bool ReadOnly = true;
        /// <summary>
        /// Static, so shared by every instance. It goes up once per successful open or create and
        /// down in Dispose, where reaching zero or below closes the HDF5 library.
        /// </summary>
        protected static int UsageCounter = 0; // in case --- should we have many open
        

        /// <summary>
        /// Each construction calls H5.open, before any file call is made through this instance.
        /// </summary>
        protected HDF5StructuredDataStore_HDFPInvoke() : base()
        {
            // Need to Load the HDF5 Dll ... dont know why this needs to be done manually, but anyway perhaps at least now we can see how that works
            H5.open();  
       
        }



        // IDisposable
        //

        public void Dispose()
        {
            // This guard makes repeated Dispose calls harmless: after the first call FileId is
            // zero, so nothing is closed or decremented again.
            if (FileId != 0)
            {
                H5F.close(FileId);

                // Interlocked keeps the shared counter consistent when stores on different threads
                // are disposed at once. For example, with two open stores the first dispose takes
                // it to 1 and only the second closes the library.
                if (Interlocked.Decrement(ref UsageCounter) <= 0) H5.close();

                // Resetting to zero marks the store as closed, so later calls fail the FileId
                // checks.
                FileId = 0;
            }
        }

        /// <summary>
        /// Reads the structure string, the file's own name and the structure version from the root
        /// group and packs them into one information object. The root handle is closed in finally
        /// whatever happens.
        /// </summary>
        public StructuredDataStoreInformation GetStoreInformation()
        {
            if (FileId == 0) throw new ObjectDisposedException(this.ToString());

            long rootId = H5G.open(FileId, "/");
            try
            {
                string fileStructureString = HDF5PInvoke.ReadStringAttribute(rootId, "."
                                                                            ,HDF5DatabaseFileDefinitions.DatabaseStructureAttribute);
                // The first call passes no buffer, so HDF5 only returns the name length. A
                // negative value is an error, and anything above 16384 is refused before
                // allocating.
                long stringsize = H5F.get_name(rootId, null, IntPtr.Zero).ToInt64();
                if ((stringsize < 0) || (stringsize > 16384))
                    throw new Exception("Could not read File Storage");

                // One extra slot is for the C terminator: a 20-character name needs capacity 21,
                // which is also the size passed in the second call.
                StringBuilder strB = new StringBuilder((int)stringsize + 1);
                stringsize = H5F.get_name(rootId, strB, (IntPtr)strB.Capacity).ToInt64();
                if (stringsize < 0)
                    throw new Exception("Could not read File Storage");
                float fileStructureVersion;

                // The version is stored as a float attribute and formatted with three decimals in
                // invariant culture, so 1 becomes "1.000" regardless of locale.
                if (HDF5PInvoke.H5LTget_attribute_float(rootId, ".",HDF5DatabaseFileDefinitions.DatabaseVersionAttribute, out fileStructureVersion) < 0)
                    throw new Exception("Could not read File Structure Version");

                return new StructuredDataStoreInformation(fileStructureString
                                                         , strB.ToString()
                                                         , fileStructureVersion.ToStringInvariant("F3"));
            }
            finally
            {
                H5G.close(rootId);
            }
        }


    }

    /// <summary>
    /// Concrete database over one HDF5 file with a fixed layout: a root carrying structure and
    /// version attributes, an info group with name and id attributes, and a samples group holding
    /// one subgroup per sample, named by its GUID.
    /// </summary>
    public class HDF5DataBaseFile_HDFPInvoke : HDF5StructuredDataStore_HDFPInvoke, IDatabaseFile, IModifiableRamanDatabase, IRamanDatabaseAccessorsFactory
    {
        private readonly IDatabaseSampleFactory DBSampleFactory;
        private readonly IDatabaseChange DBChangeStrategy;
        /// <summary>
        /// Filled on the first read of DatabaseInfo and never cleared afterwards.
        /// </summary>
        private DatabaseInfo databaseInfo;

        #region Construction, opening/creation and closure
        /// <summary>
        /// The sample factory is required. A missing change strategy is replaced by
        /// DBChangeDoNothing, so later hook calls need no null checks.
        /// </summary>
        public HDF5DataBaseFile_HDFPInvoke(IDatabaseSampleFactory aSampleFactory, IDatabaseChange aDBChangeStrategy = null)
        {
            if (aSampleFactory is null)
                throw new ArgumentNullException();

            DBSampleFactory = aSampleFactory;
            DBChangeStrategy = aDBChangeStrategy;
            
            if (DBChangeStrategy is null)
                DBChangeStrategy = new DBChangeDoNothing();
        }

        /// <summary>
        /// Opens an existing file and rejects it unless the root group, the info and samples
        /// groups, the expected structure string, the exact version value, and the name and id
        /// attributes are all present. On any failure FileId is back to zero and the exception
        /// propagates.
        /// </summary>
        public void OpenDatabaseFile(string aFilePath, bool ReadWrite)
        {
            if (FileId != 0) throw new OpenHDF5DatabaseException("Database already open");
            if (!System.IO.File.Exists(aFilePath)) throw new OpenHDF5DatabaseException(string.Concat("File not found \"", aFilePath, "\""));

            long rootId = 0;
            long infoGroupId = 0;
            long samplesGroupId = 0;

            try
            {
                // ReadOnly is set before opening so that the chosen HDF5 access flag and the later
                // IsModifiable answer agree.
                ReadOnly = !ReadWrite;
                FileId = H5F.open(aFilePath, ReadOnly ? H5F.ACC_RDONLY : H5F.ACC_RDWR);
                if (FileId < 0) throw new OpenHDF5DatabaseException($"H5F could not open file \"{aFilePath}\" [{(ReadWrite ? "r/w" : "ro")}]");


                // check some details of the structure     
                rootId = H5G.open(FileId, "/");
                if (rootId < 0) throw new OpenHDF5DatabaseException("Cannot verify File-Structure");
                infoGroupId = H5G.open(rootId, HDF5DatabaseFileDefinitions.DBInfoGroupName);
                samplesGroupId = H5G.open(rootId, HDF5DatabaseFileDefinitions.SamplesGroupName);
                if ((infoGroupId < 0) || (samplesGroupId < 0)) throw new OpenHDF5DatabaseException("Cannot verify File-Structure");

                // check if Attributes match
                string structureString = HDF5PInvoke.ReadStringAttribute(rootId, ".", HDF5DatabaseFileDefinitions.DatabaseStructureAttribute);
                if (structureString != HDF5DatabaseFileDefinitions.DatabaseStructureValue)
                {
                    H5F.close(FileId);
                    throw new OpenHDF5DatabaseException(String.Format("File Structure Attribute does not match (File has {0})", structureString));

                }
                float fileStructureVersion;
                // The float comparison is exact, so a file written with any other version value is
                // rejected.
                if (HDF5PInvoke.H5LTget_attribute_float(rootId, ".", HDF5DatabaseFileDefinitions.DatabaseVersionAttribute, out fileStructureVersion) < 0
                    || fileStructureVersion != HDF5DatabaseFileDefinitions.DatabaseVersionValue)
                {
                    H5F.close(FileId);
                    throw new OpenHDF5DatabaseException(String.Format("File Structure Version does not match (File is {0})", fileStructureVersion));
                }
                // The name and id attributes are opened only to prove they exist and are closed at
                // once; their handles are tested afterwards.
                long resultAttrName = H5A.open_by_name(infoGroupId, ".", HDF5DatabaseFileDefinitions.DBInfoNameAttribute);
                H5A.close(resultAttrName);
                long resultAttrId = H5A.open_by_name(infoGroupId, ".", HDF5DatabaseFileDefinitions.DBInfoIdAttribute);
                H5A.close(resultAttrId);
                if (resultAttrName < 0 || resultAttrId < 0) throw new OpenHDF5DatabaseException("Database Name and/or Id missing");

                // Counted only after every check has passed, so a rejected file leaves the shared
                // counter unchanged.
                Interlocked.Increment(ref UsageCounter);

            }
            catch
            {
                // Undoes the partial open so the instance can be used for another attempt.
                if (FileId != 0) H5F.close(FileId);
                FileId = 0;
                throw;
            }
            finally
            {
                // I know this is cumbersome, but better to trap everything in the finally block - should enhance stability of the code => safety
                if (samplesGroupId != 0) H5G.close(samplesGroupId);
                if (infoGroupId != 0) H5G.close(infoGroupId);
                if (rootId != 0) H5G.close(rootId);

                // Only the flushing strategy needs the file handle. It receives the handle once
                // the file is open, so its hooks can act on this file.
                if (FileId != 0) 
                    if (DBChangeStrategy is HDF5DatabaseChangeFlushImmediatelyToFile)
                        (DBChangeStrategy as HDF5DatabaseChangeFlushImmediatelyToFile).FileId = FileId;
            }
        }
        /// <summary>
        /// Builds a new database file with the full layout and the attributes that OpenDatabaseFile
        /// checks. It refuses existing paths, so the truncate flag only ever applies to a fresh
        /// file.
        /// </summary>
        public void CreateDatabaseFile(String aFilePath, Guid aDatabaseId, String aDatabaseName)
        {
            if (FileId != 0) throw new Exception("Database already open");
            if (System.IO.File.Exists(aFilePath)) throw new Exception("Cannot create Database at \"" + aFilePath + "\". It exists already");

            long rootId = 0;
            long infoGroupId = 0;
            long samplesGroupId = 0;


            try
            {
                FileId = H5F.create(aFilePath, H5F.ACC_TRUNC); // also access_mode rwc
                if (FileId < 0) throw new Exception(string.Format("Cannot create File {0}", aFilePath));

                // A created file is always writable, so ReadOnly is forced off whatever the
                // earlier state was.
                ReadOnly = false;

                rootId = H5G.open(FileId, "/");
                if (rootId < 0) throw new Exception("Cannot access File root Group");

                // Groups are created by name relative to the file; these are the same names
                // OpenDatabaseFile opens.
                infoGroupId = H5G.create(FileId, HDF5DatabaseFileDefinitions.DBInfoGroupName);
                samplesGroupId = H5G.create(FileId, HDF5DatabaseFileDefinitions.SamplesGroupName);

                if ((infoGroupId < 0) || (samplesGroupId < 0)) throw new Exception("Cannot define File Structure");

                if (HDF5PInvoke.H5LTset_attribute_string(rootId, ".", HDF5DatabaseFileDefinitions.DatabaseStructureAttribute, HDF5DatabaseFileDefinitions.DatabaseStructureValue) < 0) throw new SetAttributeException(HDF5DatabaseFileDefinitions.DatabaseStructureAttribute);
                // The version is written as a one-element float array, and the count argument of 1
                // matches that length.
                if (HDF5PInvoke.H5LTset_attribute_float(rootId, ".", HDF5DatabaseFileDefinitions.DatabaseVersionAttribute, new float[] { HDF5DatabaseFileDefinitions.DatabaseVersionValue }, (IntPtr)1) < 0) throw new SetAttributeException(HDF5DatabaseFileDefinitions.DatabaseVersionAttribute);

                // The id is stored as the Guid's string form, which DatabaseInfo later parses back
                // with new Guid.
                if (HDF5PInvoke.H5LTset_attribute_string(infoGroupId, ".", HDF5DatabaseFileDefinitions.DBInfoIdAttribute, aDatabaseId.ToString()) < 0) throw new SetAttributeException(HDF5DatabaseFileDefinitions.DBInfoIdAttribute);
                if (HDF5PInvoke.H5LTset_attribute_string(infoGroupId, ".", HDF5DatabaseFileDefinitions.DBInfoNameAttribute, aDatabaseName) < 0) throw new SetAttributeException(HDF5DatabaseFileDefinitions.DBInfoNameAttribute);

                Interlocked.Increment(ref UsageCounter);
            }
            catch (SetAttributeException aSetAttrEx)
            {
                if (FileId != 0) H5F.close(FileId);

                FileId = 0;
                // Attribute failures are rewrapped with the attribute name in the message, keeping
                // the original as the inner exception. The file is closed first, so FileId is zero
                // afterwards.
                throw new Exception(string.Format("Cannot set Group Attribute {0}", aSetAttrEx.Message), aSetAttrEx);
            }
            catch
            {
                if (FileId != 0) H5F.close(FileId);

                FileId = 0;
                throw;
            }
            finally
            {
                // I know this is cumbersome, but better to trap everything in the finally block - should enhance stability of the code => safety
                if (rootId != 0) H5G.close(rootId);
                if (infoGroupId != 0) H5G.close(infoGroupId);
                if (samplesGroupId != 0) H5G.close(samplesGroupId);

                if (FileId != 0)
                    if (DBChangeStrategy is HDF5DatabaseChangeFlushImmediatelyToFile)
                        (DBChangeStrategy as HDF5DatabaseChangeFlushImmediatelyToFile).FileId = FileId;

                
                // Runs in finally, so the after-change hook fires whether creation succeeded or
                // failed.
                DBChangeStrategy.DoAfterDBChange();
            }
        }
        #endregion

        #region IModifiableRamanDatabase.

        /// <summary>
        /// Reflects only the mode, so a store opened read/write still reports true after Dispose.
        /// </summary>
        public bool IsModifiable => !ReadOnly;
        /// <summary>
        /// Returns null both for read-only and for closed stores, so callers need a null check
        /// rather than a try/catch.
        /// </summary>
        public IModifiableRamanDatabase GetModifiableInterface()
        {
            if (ReadOnly) return null;
            if (FileId == 0) return null;

            return this;
        }

        #endregion

        #region Database

        /// <summary>
        /// Reads the name and id from the info group's attributes on first access and caches them.
        /// An id that is not a valid GUID string makes the Guid constructor throw.
        /// </summary>
        public DatabaseInfo DatabaseInfo
        {
            get
            {
                if (!(databaseInfo is null)) return databaseInfo;
                if (FileId == 0) throw new Exception("No open Database");

                long rootId = H5G.open(FileId, "/");
                try
                {
                    var dbName = HDF5PInvoke.ReadStringAttribute(rootId, HDF5DatabaseFileDefinitions.DBInfoGroupName, HDF5DatabaseFileDefinitions.DBInfoNameAttribute);
                    var guidString = HDF5PInvoke.ReadStringAttribute(rootId, HDF5DatabaseFileDefinitions.DBInfoGroupName, HDF5DatabaseFileDefinitions.DBInfoIdAttribute);

                    databaseInfo = new DatabaseInfo(new Guid(guidString), dbName);
                    return databaseInfo;
                }
                finally
                {
                    if (rootId != 0) H5G.close(rootId);
                }
            }
        }
        #endregion

        #region Handling Samples

        /// <summary>
        /// Walks the links of the samples group in name-index order and passes each name to
        /// aAction. The walk stops early when aAction returns false, when a name cannot be read, or
        /// when a name is longer than the buffer. Cancellation throws between items.
        /// </summary>
        private void enumerateSamples(Func<string, bool> aAction, IProgress<IProgressReportPercentage> aProgress = null, CancellationToken? ct = null)
        {

            long samplesGroupId = 0;

            try
            {
                samplesGroupId = H5G.open(FileId, HDF5DatabaseFileDefinitions.SamplesGroupName);
                if (samplesGroupId < 0) throw new Exception("Samples Group not found");

                H5G.info_t HDFGroupInfo = new H5G.info_t();
                H5G.get_info(samplesGroupId, ref HDFGroupInfo);

                // The buffer capacity is also the size passed to HDF5. A reported length above it
                // ends the walk instead of using a truncated name.
                const int maxNameSize = 4000;
                StringBuilder sb = new StringBuilder(maxNameSize);

                // The progress total is the link count, with one step per processed sample; with
                // 10 samples, each callback advances it by a tenth.
                var progressReporter = new ProgressReportSteps((int)HDFGroupInfo.nlinks, aProgress);

                for (UInt64 i = 0; i < HDFGroupInfo.nlinks; ++i)
                {
                    sb.Clear();
                    Int64 iNameLength = H5L.get_name_by_idx(samplesGroupId, ".", H5.index_t.NAME, H5.iter_order_t.NATIVE, i, sb, (IntPtr)sb.Capacity).ToInt64();
                    // Zero or negative means no name or an error; either ends the loop, keeping
                    // what was gathered so far.
                    if (iNameLength <= 0)
                        break;
                    if (iNameLength > maxNameSize)
                        return;

                    if (!aAction(sb.ToString()))
                        return;
                    // Checked after the callback, so the current sample is already processed when
                    // cancellation throws.
                    if (ct != null) ct.Value.ThrowIfCancellationRequested();
                    progressReporter.AddToCurrentStep(1);
                }

               
            }
            finally
            {
                if (samplesGroupId != 0) H5G.close(samplesGroupId);
            }
        }

        /// <summary>
        /// Collects the spectrum of the requested kind from every sample, skipping spectra that
        /// lack it, and stamps each with this database's id and the owning sample's id.
        /// </summary>
        public ICollection<DatabaseSpectrum> GetRamanData(DatabaseSpectrumKind aSpectrumKind, IProgress<IProgressReportPercentage> aProgress = null, CancellationToken? ct = null)
        {
            if (FileId == 0) throw new Exception("No open Database");

            List<DatabaseSpectrum> SpectralDataList = new List<DatabaseSpectrum>();

            enumerateSamples((aSampleGUIDString) =>
            {
                // Need to create a sample accessor for the internal logic to work
                IRamanDatabaseSampleAccessor sampleAccessor = CreateSampleAccessor(aSampleGUIDString);
                IRamanDatabaseSample Sample = DBSampleFactory(sampleAccessor);

                foreach (IRamanDatabaseSpectrum spectraFromSample in Sample.GetSpectra())
                {
                    DatabaseSpectrum NewSpectrum = spectraFromSample.GetSpectralDataOrNull(aSpectrumKind);
                    if (!(NewSpectrum is null))
                    {
                        // DatabaseInfo is cached after its first read, so only the first spectrum
                        // reads the attributes from the file.
                        NewSpectrum.Identifier.DatabaseID = DatabaseInfo.DatabaseID;
                        NewSpectrum.Identifier.SampleID = Sample.SampleInfo.SampleID;
                        SpectralDataList.Add(NewSpectrum);
                    }
                }

                return true;
            }, aProgress, ct);

            return SpectralDataList;
        }
        /// <summary>
        /// Builds one sample object per link in the samples group through the injected factory.
        /// </summary>
        public ICollection<IRamanDatabaseSample> GetAllSamples(IProgress<IProgressReportPercentage> aProgress = null, CancellationToken? ct = null)
        {
            if (FileId == 0) throw new Exception("No open Database");

            List<IRamanDatabaseSample> SampleList = new List<IRamanDatabaseSample>();

            enumerateSamples((aSampleGUIDString) =>
            {
                // Need to create a sample accessor for the internal logic to work
                var accessor = CreateSampleAccessor(aSampleGUIDString);  // aSampleGUIDString is the GUID
                var sample = DBSampleFactory(accessor);
                SampleList.Add(sample);

                return true;
            }, aProgress, ct);

            return SampleList;
        }
        /// <summary>
        /// Returns null when the sample is absent or when the sample reports the spectrum as
        /// missing; other exceptions still propagate.
        /// </summary>
        public DatabaseSpectrum GetRamanDataByIDOrNull(DatabaseIdentifier aIdentifier, DatabaseSpectrumKind aSpectrumKind)
        {
            if (FileId == 0) throw new Exception("No open Database");

            var sample = GetSampleByIDOrNull(aIdentifier.SampleID);
            if (sample is null) return null;

            try
            {
                return sample.GetSpectralDataByID(aIdentifier.SpectrumID, aSpectrumKind);
            }
            catch (DatabaseSpectrumDoesNotExistException)
            {
                return null;
            }
        }
        /// <summary>
        /// Tests for the GUID-named link first, so an unknown id gives null instead of an HDF5
        /// error. The samples group handle is closed before the sample is returned.
        /// </summary>
        public IRamanDatabaseSample GetSampleByIDOrNull(Guid aSampleID)
        {
            if (FileId == 0) throw new Exception("No open Database");
            IRamanDatabaseSample sample = null;

            long samplesGroupId = 0;

            try
            {
                // Need to create a sample accessor for the internal logic to work
                samplesGroupId = H5G.open(FileId, HDF5DatabaseFileDefinitions.SamplesGroupName);
                if (samplesGroupId < 0) throw new Exception("Samples Group not found");

                // H5L.exists returns a positive value when the link is present, zero when it is
                // absent and a negative value on error; only a positive result builds the sample.
                if (H5L.exists(samplesGroupId, aSampleID.ToString()) > 0)
                {
                    var accessor = CreateSampleAccessor(aSampleID.ToString());
                    sample = DBSampleFactory(accessor);
                }

            }
            finally
            {
                if (samplesGroupId != 0) H5G.close(samplesGroupId);
            }
            return sample;
        }
        /// <summary>
        /// Categories are not stored in this format, so both category queries return empty lists,
        /// while the filter throws.
        /// </summary>
        public ICollection<SampleCategory> GetSampleCategories()
        {
            return new List<SampleCategory>();
        }
        public ICollection<SampleCategoryWithCount> GetSampleCategoriesAndCount()
        {
            return new List<SampleCategoryWithCount>();
        }
        public void ApplySampleCategoryFilter(ICollection<Guid> CategoriesOfInterest)
        {
            throw new NotImplementedException("HDF5 Databases does not support categories yet");
        }
        #region HDF5ContentEdition
        /// <summary>
        /// Creates a GUID-named subgroup and writes the sample's name through a new accessor. An
        /// empty or whitespace name and a duplicate id are rejected before anything is written.
        /// </summary>
        public IModifiableRamanDatabaseSample AddSample(Guid aSampleID, string SampleName)
        {
            if (FileId == 0) throw new Exception("No open Database");
            if (ReadOnly) throw new AccessViolationException("Database is read-only");
            if (String.IsNullOrWhiteSpace(SampleName)) throw new ArgumentException("Sample Name is null/Whitespace");

            // The before hook runs only after the argument checks. The matching after hook is in
            // finally, so it fires even if creation throws.
            DBChangeStrategy.DoBeforeDBChange();

            Int64 samplesGroupId = 0;
            Int64 sampleId = 0;
            try
            {
                samplesGroupId = H5G.open(FileId, HDF5DatabaseFileDefinitions.SamplesGroupName);
                if (H5L.exists(samplesGroupId, aSampleID.ToString()) > 0) throw new Exception("Sample Id-Group already exists");

                sampleId = H5G.create(samplesGroupId, aSampleID.ToString());
                if (sampleId < 0) throw new Exception("Cannot create Sample Group");

                var accessor = CreateSampleAccessor(aSampleID.ToString());
                accessor.SetSampleName(SampleName);

                // The return value is built while the new group is still open; the finally block
                // closes both handles right after.
                return DBSampleFactory(accessor);
            }
            finally
            {
                if (sampleId != 0) H5G.close(sampleId);
                if (samplesGroupId != 0) H5G.close(samplesGroupId);

                DBChangeStrategy.DoAfterDBChange();
            }

        }
        /// <summary>
        /// Opens the sample group only to confirm it exists, throwing rather than returning null
        /// for an unknown id. Unlike AddSample, it calls no change hooks.
        /// </summary>
        public IModifiableRamanDatabaseSample GetModifiableSample(DatabaseIdentifier aIdentifier)
        {
            if (FileId == 0) throw new Exception("No open File");
            if (ReadOnly) throw new AccessViolationException("Database is read-only");


            Int64 samplesGroupId = 0;
            Int64 sampleId = 0;
            try
            {
                samplesGroupId = H5G.open(FileId, HDF5DatabaseFileDefinitions.SamplesGroupName);
                if (samplesGroupId < 0) throw new Exception("Sample Group not found");

                sampleId = H5G.open(samplesGroupId, aIdentifier.SampleID.ToString());
                if (sampleId < 0) throw new Exception("Sample Group not found");

                var accessor = CreateSampleAccessor(aIdentifier.SampleID.ToString());
                return DBSampleFactory(accessor);
            }
            finally
            {
                if (sampleId != 0) H5G.close(sampleId);
                if (samplesGroupId != 0) H5G.close(samplesGroupId);
            }


        }
        /// <summary>
        /// Deletes the sample's link from the samples group. An id that is not present is ignored,
        /// but the before and after hooks still run.
        /// </summary>
        public void RemoveSample(Guid aSampleID)
        {
            if (FileId == 0) throw new Exception("No open File");
            if (ReadOnly) throw new AccessViolationException("Database is read-only");

            DBChangeStrategy.DoBeforeDBChange();

            Int64 samplesGroupId = 0;

            try
            {

                samplesGroupId = H5G.open(FileId, HDF5DatabaseFileDefinitions.SamplesGroupName);
                if (samplesGroupId < 0)
                    throw new Exception("Samples Group not found");

                if (H5L.exists(samplesGroupId, aSampleID.ToString()) > 0)
                    H5L.delete(samplesGroupId, aSampleID.ToString());

            }
            finally
            {
                if (samplesGroupId != 0) H5G.close(samplesGroupId);

                DBChangeStrategy.DoAfterDBChange();
            }
        }
        /// <summary>
        /// Same walk as GetAllSamples, allowed only while the store is writable.
        /// </summary>
        public ICollection<IModifiableRamanDatabaseSample> GetAllModifiableSamples(IProgress<IProgressReportPercentage> aProgress = null, CancellationToken? ct = null)
        {
            if (FileId == 0) throw new Exception("No open File");
            if (ReadOnly) throw new AccessViolationException("Database is read-only");


            var allSamples = new List<IModifiableRamanDatabaseSample>();

            enumerateSamples((aSampleGUIDString) =>
            {
                // Need to create a sample accessor for the internal logic to work
                var accessor = CreateSampleAccessor(aSampleGUIDString);  // aSampleGUIDString is the GUID
                allSamples.Add(DBSampleFactory(accessor));

                return true;
            }, aProgress, ct);

            return allSamples;
        }
        public void AddSampleCategory(SampleCategory aCategory)
        {
            throw new NotImplementedException("HDF5 Databases does not support categories yet");
        }
        public void RemoveSampleCategory(Guid aCategoryID)
        {
            throw new NotImplementedException("HDF5 Databases does not support categories yet");
        }
        #endregion
        #endregion

        #region Database Access
        /// <summary>
        /// Accessors receive the FileId and ReadOnly values current when they are created, so an
        /// accessor made after Dispose gets a FileId of zero.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public IRamanDatabaseSampleAccessor CreateSampleAccessor(string aSampleId)
        {
            return new HDF5DataBaseSampleAccessor_HDFPInvoke(FileId, ReadOnly, aSampleId, this, DBChangeStrategy);
        }
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public IRamanDatabaseSpectrumAccessor CreateSpectrumAccessor(string aSampleId, string aSpectrumId)
        {
            // Spectrum accessors also get the database id, read through DatabaseInfo, which throws
            // if no database is open and nothing is cached yet.
            return new HDF5DataBaseSpectrumAccessor_HDFPInvoke(FileId, ReadOnly, aSampleId, aSpectrumId, DatabaseInfo.DatabaseID.ToString(), DBChangeStrategy);
        }
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public IRamanDatabaseCustomPropertiesAccessor CreatePropertiesAccessor(string aPropertiesId)
        {
            return new HDF5DataBaseCustomPropertiesAccessor_HDFPInvoke(FileId, ReadOnly, aPropertiesId, DBChangeStrategy);
        }
        #endregion
    }
}
