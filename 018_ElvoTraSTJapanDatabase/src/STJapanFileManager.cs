/*
 * Opens a spectral library that is stored as five companion files sharing one base name: a main
 * file of fixed-size pointer records plus spectrum, peak-table, information and chemical-structure
 * files. Open creates the five streams, checks the directory with the blacklist validator and
 * calls BuildInformationCacheFromMainFile. That method validates every header and fills
 * FilePointersCache with the records that pass both the user-selected bitmask and the access mask.
 * Each later read looks up a record in that cache and reads from the matching stream at the stored
 * offset. StreamLock guards the streams and open state, and the cache dictionary doubles as its
 * own lock; when both are held, StreamLock is always taken first.
 */
namespace ElvoTra.STJapanDatabase
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security;

    using ElvoTra.TrueMatch;
    using ElvoTra.TrueMatch.Contracts;

    /// <summary>
    /// Open must succeed before any Get...FromDatabaseId or category call, or these throw "Database
    /// not open". Close, which Dispose also calls, can be followed by another Open.
    /// </summary>
    public class STJapanFileManager : ISTJapanFileManager, IDisposable
    {
        /// <summary>
        /// Open passes these to Path.ChangeExtension on the supplied path, so any extension the
        /// caller gives is replaced. For example, "lib.xyz" becomes "lib.main", "lib.spct",
        /// "lib.peak", "lib.info" and "lib.chst".
        /// </summary>
        private static readonly string MainFileExtension = "main";
        private static readonly string SpectrumFileExtension = "spct";
        private static readonly string PeakTableFileExtension = "peak";
        private static readonly string InformationFileExtension = "info";
        private static readonly string ChemicalStructureFileExtension = "chst";

        /// <summary>
        /// Open points this at the main stream and Close detaches it again. ProvideAccessMask is
        /// read afresh on every filter check rather than being cached.
        /// </summary>
        private readonly IAdjustableMaskProvider AccessMaskProvider;
        private readonly IStreamFactory StreamFactory;
        private readonly ISTJapanSampleCategoryLookupTable CategoryLUT;

        /// <summary>
        /// Maps each accessible spectrum's identifier to its offsets in the four data files. It
        /// holds only entries that passed both bitmask filters during the last successful build,
        /// and it is empty while the database is closed or after a failed build.
        /// </summary>
        private readonly IDictionary<DatabaseIdentifier, STJapanFilePointerStruct> FilePointersCache;

        /// <summary>
        /// Serializes use of the five shared streams, so that one caller's read cannot move a
        /// stream's position in the middle of another caller's read.
        /// </summary>
        private readonly object StreamLock;

        private System.IO.Stream MainStream;
        private System.IO.Stream SpectrumStream;
        private System.IO.Stream PeakTableStream;
        private System.IO.Stream InformationStream;
        private System.IO.Stream ChemicalStructureStream;

        private string DatabaseFileName;
        private uint DatabaseVersion;
        private bool isOpen;
        /// <summary>
        /// Starts as ulong.MaxValue, so that until the caller narrows it the access mask alone
        /// decides what is visible. Close leaves it unchanged, so a selection made earlier also
        /// applies to the next Open.
        /// </summary>
        private ulong UserSelectedBitmask;

        /// <summary>
        /// Every one of the five file headers must carry exactly this version, or the cache build
        /// throws.
        /// </summary>
        private static readonly uint ExpectedStreamStructuresVersion = 1;

        public STJapanFileManager(IAdjustableMaskProvider aMaskProvider, IStreamFactory aStreamFactory, ISTJapanSampleCategoryLookupTable aCategoryLUT)
        {
            if (aMaskProvider == null)
            {
                throw new ArgumentNullException(nameof(aMaskProvider));
            }

            if (aStreamFactory == null)
            {
                throw new ArgumentNullException(nameof(aStreamFactory));
            }

            if (aCategoryLUT == null)
            {
                throw new ArgumentNullException(nameof(aCategoryLUT));
            }

            this.StreamLock = new object();

            this.MainStream = null;
            this.SpectrumStream = null;
            this.PeakTableStream = null;
            this.InformationStream = null;
            this.ChemicalStructureStream = null;
            this.DatabaseFileName = string.Empty;
            this.DatabaseVersion = 0;
            this.isOpen = false;

            this.StreamFactory = aStreamFactory;
            this.AccessMaskProvider = aMaskProvider;
            this.CategoryLUT = aCategoryLUT;
            // All bits set means no user restriction: ANDing with the access mask leaves that mask
            // unchanged.
            this.UserSelectedBitmask = ulong.MaxValue;

            this.FilePointersCache = new Dictionary<DatabaseIdentifier, STJapanFilePointerStruct>();
        }

        public DatabaseInfo DatabaseInfo
        {
            get
            {
                lock (this.StreamLock)
                {
                    if (this.IsOpen)
                    {
                        // The identifier GUID is derived from the file name alone, so any two
                        // databases opened under the same base name get the same GUID.
                        return new DatabaseInfo(STJapanDatabase_Helper.GetGuidFromString(this.DatabaseFileName), this.DatabaseFileName);
                    }

                    return new DatabaseInfo(Guid.Empty, string.Empty);
                }
            }
        }

        public void Close()
        {
            if (!this.IsOpen)
            {
                return;
            }

            // The cache is cleared under its own lock before StreamLock is taken, so the two locks
            // are never held together here.
            lock (this.FilePointersCache)
            {
                this.FilePointersCache.Clear();
            }

            lock (this.StreamLock)
            {
                // The provider is detached before the main stream is disposed, because the
                // provider was pointing at that stream.
                this.AccessMaskProvider.SetProvider(null);
                this.StreamFactory.DisposeStream(this.MainStream);
                this.MainStream = null;
                this.StreamFactory.DisposeStream(this.SpectrumStream);
                this.SpectrumStream = null;
                this.StreamFactory.DisposeStream(this.PeakTableStream);
                this.PeakTableStream = null;
                this.StreamFactory.DisposeStream(this.InformationStream);
                this.InformationStream = null;
                this.StreamFactory.DisposeStream(this.ChemicalStructureStream);
                this.ChemicalStructureStream = null;

                this.DatabaseFileName = string.Empty;
                this.DatabaseVersion = 0;

                this.isOpen = false;
            }
        }

        public void Dispose()
        {
            this.Close();
        }

        public StructuredDataStoreInformation GetStoreInformation()
        {
            lock (this.StreamLock)
            {
                if (this.IsOpen)
                {
                    return new StructuredDataStoreInformation("ST-JAPAN SPECTRAL DATABASE", this.DatabaseFileName, this.DatabaseVersion.ToString());
                }

                // When closed, the caller gets the default struct rather than an exception.
                return default(StructuredDataStoreInformation);
            }
        }

        public void Open(string aDatabaseFilePath)
        {
            lock (this.StreamLock)
            {
                // if already open, skip opening
                if (this.IsOpen)
                {
                    return;
                }

                try
                {
                    // ensure database isn't revoked
                    STJapan_BlacklistValidator.ValidateAccessFilesInDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(aDatabaseFilePath)));

                    // This strips one extension and keeps the bare name. For example,
                    // "C:\db\lib.main" gives "lib". The finally block below uses this name as its
                    // success flag.
                    this.DatabaseFileName = System.IO.Path.GetFileName(System.IO.Path.GetFileNameWithoutExtension(aDatabaseFilePath));
                    this.MainStream = this.StreamFactory.CreateStream(System.IO.Path.ChangeExtension(aDatabaseFilePath, MainFileExtension));
                    this.SpectrumStream = this.StreamFactory.CreateStream(System.IO.Path.ChangeExtension(aDatabaseFilePath, SpectrumFileExtension));
                    this.PeakTableStream = this.StreamFactory.CreateStream(System.IO.Path.ChangeExtension(aDatabaseFilePath, PeakTableFileExtension));
                    this.InformationStream = this.StreamFactory.CreateStream(System.IO.Path.ChangeExtension(aDatabaseFilePath, InformationFileExtension));
                    this.ChemicalStructureStream = this.StreamFactory.CreateStream(System.IO.Path.ChangeExtension(aDatabaseFilePath, ChemicalStructureFileExtension));

                    // The `as` cast yields null when the main stream does not implement
                    // IAccessMaskProvider, and the provider then receives null.
                    this.AccessMaskProvider.SetProvider(this.MainStream as IAccessMaskProvider);

                    // This re-enters StreamLock inside the build, which is allowed because Monitor
                    // locks are reentrant. Any exception from the build reaches the catch below.
                    this.BuildInformationCacheFromMainFile();
                }
                catch
                {
                    // Clearing the name makes the finally block mark the manager as closed. Each
                    // stream that did get created is disposed, and the exception is then rethrown
                    // unchanged.
                    this.DatabaseFileName = string.Empty;
                    this.AccessMaskProvider.SetProvider(null);
                    if (this.MainStream != null)
                    {
                        this.StreamFactory.DisposeStream(this.MainStream);
                    }

                    this.MainStream = null;

                    if (this.SpectrumStream != null)
                    {
                        this.StreamFactory.DisposeStream(this.SpectrumStream);
                    }

                    this.SpectrumStream = null;

                    if (this.PeakTableStream != null)
                    {
                        this.StreamFactory.DisposeStream(this.PeakTableStream);
                    }

                    this.PeakTableStream = null;

                    if (this.InformationStream != null)
                    {
                        this.StreamFactory.DisposeStream(this.InformationStream);
                    }

                    this.InformationStream = null;

                    if (this.ChemicalStructureStream != null)
                    {
                        this.StreamFactory.DisposeStream(this.ChemicalStructureStream);
                    }

                    this.ChemicalStructureStream = null;

                    throw;
                }
                finally
                {
                    // stream could have already been opened/locked, so check if opening was successful
                    this.isOpen = !string.IsNullOrEmpty(this.DatabaseFileName);
                }
            }
        }

        public bool IsOpen
        {
            get
            {
                lock (this.StreamLock)
                {
                    return this.isOpen;
                }
            }
        }

        public int AccessibleSpectraCount
        {
            get
            {
                lock (this.FilePointersCache)
                {
                    return this.FilePointersCache.Count;
                }
            }
        }

        public void SetSubstancesBitmask(ulong aBitmask)
        {
            lock (this.StreamLock)
            {
                // An unchanged mask returns early and skips the full rescan of the main file.
                if (aBitmask == this.UserSelectedBitmask)
                {
                    return;
                }

                this.UserSelectedBitmask = aBitmask;

                // When the database is closed, the new mask is only stored, and the next Open
                // builds the cache with it.
                if (this.IsOpen)
                {
                    this.BuildInformationCacheFromMainFile();
                }
            }
        }

        /// <summary>
        /// This takes no lock and reads the provider live. For example, a user mask of 0x6 and an
        /// access mask of 0x3 give 0x2, while passing false returns 0x3.
        /// </summary>
        public ulong GetAvailableSubstancesBitmask(bool applyUserSelection = true)
        {
            if (applyUserSelection)
            {
                return this.UserSelectedBitmask & this.AccessMaskProvider.ProvideAccessMask();
            }

            return this.AccessMaskProvider.ProvideAccessMask();
        }

        /// <summary>
        /// The keys are copied into a new list under the cache lock, so later rebuilds do not
        /// affect the caller's collection.
        /// </summary>
        public ICollection<DatabaseIdentifier> GetAvailableDBIDs()
        {
            lock (this.FilePointersCache)
            {
                // copy only keys, so the caller enumerates a stable snapshot
                return new List<DatabaseIdentifier>(this.FilePointersCache.Keys);
            }
        }

        /// <summary>
        /// This is a linear scan of the cached keys that returns the first one whose SampleID
        /// matches. Only spectra that passed the bitmask filters can be found.
        /// </summary>
        public DatabaseIdentifier DBIdFromSampleId(string aSampleId, string aSpectrumId = null)
        {
            lock (this.StreamLock)
            {
                if (!this.IsOpen)
                {
                    throw new Exception("Database not open");
                }

                // A string that does not parse as a GUID throws here, before the cache is
                // searched.
                Guid spGuid = new Guid(aSampleId);
                lock (this.FilePointersCache)
                {
                    try
                    {
                        // First throws InvalidOperationException when nothing matches, and the
                        // catch below turns that into the "No DatabaseId" message. The other
                        // exceptions in this block are not of that type, so they pass through
                        // unchanged.
                        DatabaseIdentifier ret = this.FilePointersCache.Keys.First(dbid => dbid.SampleID.Equals(spGuid));

                        if (ret.DatabaseID.Equals(Guid.Empty) || ret.SampleID.Equals(Guid.Empty) || ret.SpectrumID.Equals(Guid.Empty))
                        {
                            throw new Exception("... should not happen ...");
                        }

                        // A null or empty spectrum id skips the check, so the sample id alone
                        // decides the match.
                        if (!string.IsNullOrEmpty(aSpectrumId))
                        {
                            Guid spectrumGuid = new Guid(aSpectrumId);
                            if (!ret.SpectrumID.Equals(spectrumGuid))
                            {
                                throw new Exception("Spectrum Id does not match Sample Id's Spectrum");
                            }
                        }

                        return ret;
                    }
                    catch (InvalidOperationException)
                    {
                        throw new Exception("No DatabaseId for SampleId found");
                    }
                }
            }
        }

        public STJapanSpectrumStruct GetSpectrumFromDatabaseId(DatabaseIdentifier aDBID)
        {
            lock (this.StreamLock)
            {
                if (!this.IsOpen)
                {
                    throw new Exception("Database not open");
                }

                // This throws if the identifier is unknown or is no longer permitted by the
                // current masks. It is the same check the other three getters use before reading
                // their own stream.
                STJapanFilePointerStruct filePointers = this.GetFilePointerStructFromDatabaseId(aDBID);

                STJapanSpectrumStruct ret = STJapanSpectrumStruct.ReadFromStreamAtOffset(this.SpectrumStream, filePointers.FilePointerToSpectrum);
                return ret;
            }
        }

        public STJapanSpectrumInformation GetSpectrumInformationFromDatabaseId(DatabaseIdentifier aDBID)
        {
            lock (this.StreamLock)
            {
                if (!this.IsOpen)
                {
                    throw new Exception("Database not open");
                }

                STJapanFilePointerStruct filePointers = this.GetFilePointerStructFromDatabaseId(aDBID);

                STJapanSpectrumInformation ret = STJapanSpectrumInformation.ReadFromStreamAtOffset(this.InformationStream, filePointers.FilePointerToSpectrumInfo);
                return ret;
            }
        }

        public STJapanSpectrumPeakTable GetSpectrumPeakTableFromDatabaseId(DatabaseIdentifier aDBID)
        {
            lock (this.StreamLock)
            {
                if (!this.IsOpen)
                {
                    throw new Exception("Database not open");
                }

                STJapanFilePointerStruct filePointers = this.GetFilePointerStructFromDatabaseId(aDBID);
                STJapanSpectrumPeakTable ret = STJapanSpectrumPeakTable.ReadFromStreamAtOffset(this.PeakTableStream, filePointers.FilePointerToPeakTable);
                return ret;
            }
        }

        public STJapanChemicalStructure GetChemicalStructureFromDatabaseId(DatabaseIdentifier aDBID)
        {
            lock (this.StreamLock)
            {
                if (!this.IsOpen)
                {
                    throw new Exception("Database not open");
                }

                STJapanFilePointerStruct filePointers = this.GetFilePointerStructFromDatabaseId(aDBID);

                STJapanChemicalStructure ret = STJapanChemicalStructure.ReadFromStreamAtOffset(this.ChemicalStructureStream, filePointers.FilePointerToChemicalStructure);
                return ret;
            }
        }

        /// <summary>
        /// These category methods check only the open flag and take no lock. The lookup table they
        /// query was filled and counted during the last cache build.
        /// </summary>
        public ICollection<SampleCategory> GetSampleCategoriesByBitmask(ulong aBitmask)
        {
            if (!this.IsOpen)
            {
                throw new Exception("Database not open");
            }

            return this.CategoryLUT.GetCategoriesByBitmask(aBitmask);
        }

        public ICollection<SampleCategoryWithCount> GetSampleCategoriesWithCountByBitmask(ulong aBitmask)
        {
            if (!this.IsOpen)
            {
                throw new Exception("Database not open");
            }

            return this.CategoryLUT.GetCategoriesWithSpectraCountByBitmask(aBitmask);
        }

        public ulong GetBitmaskBySampleCategories(ICollection<Guid> SampleCategoryIds)
        {
            if (!this.IsOpen)
            {
                throw new Exception("Database not open");
            }

            return this.CategoryLUT.GetBitmaskByCategoryIds(SampleCategoryIds);
        }

        /// <summary>
        /// This reads the five headers, validates their versions and record counts, and then makes
        /// two filtering passes. The first pass keeps pointer records whose own bitmask overlaps
        /// the combined mask. The second pass keeps those whose information block's bitmask also
        /// overlaps it. It fills the cache and per-category counts, and sets DatabaseVersion only
        /// if every step succeeds.
        /// </summary>
        private void BuildInformationCacheFromMainFile()
        {
            // This stays false on any exception, so the finally block empties the cache and zeroes
            // the version before the exception propagates.
            bool success = false;
            try
            {
                lock (this.StreamLock)
                {
                    STJapanMainFileHeaderStruct mainHeader = STJapanMainFileHeaderStruct.ReadFromStream(this.MainStream);

                    STJapanSpectrumFileHeaderStruct spectrumHeader = STJapanSpectrumFileHeaderStruct.ReadFromStream(this.SpectrumStream);
                    STJapanPeakTableFileHeaderStruct peakTableHeader = STJapanPeakTableFileHeaderStruct.ReadFromStream(this.PeakTableStream);
                    STJapanInformationFileHeaderStruct informationHeader = STJapanInformationFileHeaderStruct.ReadFromStream(this.InformationStream);
                    STJapanChemicalStructureFileHeaderStruct ChemicalStructureHeader = STJapanChemicalStructureFileHeaderStruct.ReadFromStream(this.ChemicalStructureStream);

                    // some basic validation of all files
                    if (mainHeader.Version != ExpectedStreamStructuresVersion)
                    {
                        throw new Exception($"Main File has unexpected File Version: {mainHeader.Version}");
                    }

                    if (spectrumHeader.Version != ExpectedStreamStructuresVersion)
                    {
                        throw new Exception($"Spectrum File has unexpected File Version: {spectrumHeader.Version}");
                    }

                    if (peakTableHeader.Version != ExpectedStreamStructuresVersion)
                    {
                        throw new Exception($"Peak-Tables File has unexpected File Version: {peakTableHeader.Version}");
                    }

                    if (informationHeader.Version != ExpectedStreamStructuresVersion)
                    {
                        throw new Exception($"Information File has unexpected File Version: {informationHeader.Version}");
                    }

                    if (ChemicalStructureHeader.Version != ExpectedStreamStructuresVersion)
                    {
                        throw new Exception($"Chemical Structures File has unexpected File Version: {ChemicalStructureHeader.Version}");
                    }

                    // All four data files must hold exactly as many records as the main header
                    // declares, because each pointer record addresses one entry in each file.
                    if (spectrumHeader.NumberOfSpectraInFile != mainHeader.TotalNumberOfDatasetsInLibrary)
                    {
                        throw new Exception($"Main File specifies different number of datasets ({mainHeader.TotalNumberOfDatasetsInLibrary}) than Spectrum File ({spectrumHeader.NumberOfSpectraInFile})");
                    }

                    if (peakTableHeader.NumberOfPeakTablesInFile != mainHeader.TotalNumberOfDatasetsInLibrary)
                    {
                        throw new Exception($"Main File specifies different number of datasets ({mainHeader.TotalNumberOfDatasetsInLibrary}) than Peak-Table File ({peakTableHeader.NumberOfPeakTablesInFile})");
                    }

                    if (informationHeader.NumberOfInformationBlocksInFile != mainHeader.TotalNumberOfDatasetsInLibrary)
                    {
                        throw new Exception($"Main File specifies different number of datasets ({mainHeader.TotalNumberOfDatasetsInLibrary}) than Information File ({informationHeader.NumberOfInformationBlocksInFile})");
                    }

                    if (ChemicalStructureHeader.NumberOfChemicalStructuresInFile != mainHeader.TotalNumberOfDatasetsInLibrary)
                    {
                        throw new Exception($"Main File specifies different number of datasets ({mainHeader.TotalNumberOfDatasetsInLibrary}) than Chemical Structures File ({ChemicalStructureHeader.NumberOfChemicalStructuresInFile})");
                    }

                    // ok, fill the lookup table for categories by database file version
                    this.CategoryLUT.FillByDatabaseVersion(mainHeader.Version);

                    // start reading the pointers
                    List<STJapanFilePointerStruct> filePointers = new List<STJapanFilePointerStruct>((int)mainHeader.TotalNumberOfDatasetsInLibrary);

                    // Counts how many accepted spectra fall into each category returned by the
                    // lookup table. A category with no accepted spectra gets no entry.
                    IDictionary<SampleCategory, uint> SpectraInCategories = new Dictionary<SampleCategory, uint>();

                    // seek to right after main header
                    this.MainStream.Seek(STJapanMainFileHeaderStruct.HeaderStructureSize, System.IO.SeekOrigin.Begin);
                    // Records are read back to back from just after the header. Record i starts at
                    // HeaderStructureSize plus i times the struct's marshalled size.
                    for (long i = 0; i < mainHeader.TotalNumberOfDatasetsInLibrary; i++)
                    {
                        // The record size comes from the struct's marshalled layout, so it must
                        // match the on-disk record length exactly.
                        int pointerSize = Marshal.SizeOf(typeof(STJapanFilePointerStruct));

                        byte[] buffer = new byte[pointerSize];
                        // read bytes of pointer struct
                        if (this.MainStream.Read(buffer, 0, pointerSize) != pointerSize)
                        {
                            throw new Exception($"Could not read complete File Pointer Struct at PointerIndex {i}");
                        }

                        // interpret as file pointer struct
                        STJapanFilePointerStruct currPointer = STJapanFilePointerStruct.FromBytes(buffer);

                        // now check if this library member is included by user bitmask and global bitmask
                        ulong cBitmask = this.UserSelectedBitmask & this.AccessMaskProvider.ProvideAccessMask();
                        // For example, with a user mask of 0x6 and an access mask of 0x3, the
                        // combined mask is 0x2. A record with bitmask 0x4 is then skipped, while
                        // one with bitmask 0x12 is kept.
                        if ((currPointer.MemberOfLibraryBitMask & cBitmask) == 0)
                        {
                            // user doesn't want it - skip
                            continue;
                        }

                        filePointers.Add(currPointer);
                    }

                    // fill FilePointersCache
                    lock (this.FilePointersCache)
                    {
                        // Clearing the cache here discards entries from any earlier build, so
                        // after a bitmask change only the newly accepted spectra remain.
                        this.FilePointersCache.Clear();
                        foreach (STJapanFilePointerStruct fp in filePointers)
                        {
                            // Each accepted record costs one read from the information stream, at
                            // the offset stored in its pointer.
                            STJapanSpectrumInformation SpectrumInfo = STJapanSpectrumInformation.ReadFromStreamAtOffset(this.InformationStream, fp.FilePointerToSpectrumInfo);

                            // Here the information block's own bitmask must also overlap, so a
                            // spectrum is kept only when both the pointer and its information
                            // block carry a selected, accessible bit.
                            if ((SpectrumInfo.MemberOfLibraryBitMask & this.AccessMaskProvider.ProvideAccessMask() & this.UserSelectedBitmask) == 0)
                            {
                                // user doesn't want it - skip
                                continue;
                            }

                            DatabaseIdentifier dbid = STJapanDatabase_Helper.GetDBID_FromSpectrumInformation(this.DatabaseFileName, SpectrumInfo);
                            // Dictionary.Add throws on a duplicate identifier, which aborts the
                            // whole build and leaves the cache empty.
                            this.FilePointersCache.Add(dbid, fp);

                            // count spectra in categories
                            this.CategoryLUT.GetCategoriesByBitmask(SpectrumInfo.MemberOfLibraryBitMask).ToList()
                                .ForEach(aCat =>
                                    {
                                        // A spectrum is counted once in each category that the
                                        // lookup table returns for its bitmask. For example, a
                                        // spectrum in two categories adds one to both of them.
                                        if (!SpectraInCategories.ContainsKey(aCat))
                                        {
                                            SpectraInCategories.Add(aCat, 0);
                                        }

                                        ++SpectraInCategories[aCat];
                                    });
                        }
                    }

                    // The counts reflect only the spectra that passed both filters, not the whole
                    // library.
                    this.CategoryLUT.SetSpectraCountInCategories(SpectraInCategories);
                    this.DatabaseVersion = mainHeader.Version;

                    success = true;
                }
            }
            finally
            {
                if (!success)
                {
                    lock (this.FilePointersCache)
                    {
                        this.FilePointersCache.Clear();
                    }

                    this.DatabaseVersion = 0;
                }
            }
        }

        /// <summary>
        /// The cache lookup runs under the cache lock, but the bitmask check afterwards does not
        /// hold it.
        /// </summary>
        private STJapanFilePointerStruct GetFilePointerStructFromDatabaseId(DatabaseIdentifier aDBID)
        {
            STJapanFilePointerStruct filePointers;
            lock (this.FilePointersCache)
            {
                if (!this.FilePointersCache.ContainsKey(aDBID))
                {
                    throw new Exception($"Database Id {aDBID} unknown");
                }

                filePointers = this.FilePointersCache[aDBID];
            }

            {
                // The mask is evaluated at call time rather than at build time, so a provider that
                // now reports a narrower mask still blocks the read. Only the pointer's bitmask is
                // checked here.
                ulong cBitmask = this.UserSelectedBitmask & this.AccessMaskProvider.ProvideAccessMask();
                if ((filePointers.MemberOfLibraryBitMask & cBitmask) == 0)
                {
                    throw new Exception($"Spectrum with Id {aDBID} not accessible");
                }
            }

            return filePointers;
        }
    }
}
