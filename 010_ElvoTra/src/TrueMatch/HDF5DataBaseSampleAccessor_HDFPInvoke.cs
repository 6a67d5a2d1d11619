/*
 * Gives access to one sample group in an already opened HDF5 database file. The sample is
 * identified by its id string, and each operation resolves the group's path through
 * HDF5DatabaseFileDefinitions. Each method opens the groups it needs and closes them in a finally
 * block. Modifying methods first reject a read-only file, then wrap the change in DoBeforeDBChange
 * and DoAfterDBChange calls on the shared change strategy. Spectrum and properties accessors are
 * not built here; they come from the injected factory, which receives only id strings or paths.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ElvoTra.TrueMatch.Contracts;
using HDF.PInvoke;
using System.Runtime.InteropServices;

using ElvoTra.HDF5Database;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Holds no open HDF5 handles between calls, so an instance stays valid as long as the file id
    /// it was given stays open.
    /// </summary>
    public class HDF5DataBaseSampleAccessor_HDFPInvoke : IRamanDatabaseSampleAccessor
    {
        #region private members
        /// <summary>
        /// HDF5 file id supplied by the caller and used as the root for every path lookup; this
        /// class never closes it.
        /// </summary>
        private readonly Int64 DBFileId;
        private readonly bool ReadOnly;
        private readonly String SampleIdString;
        private readonly IRamanDatabaseAccessorsFactory DBAccessorsFactory;
        private readonly IDatabaseChange DBChangeStrategy;
        #endregion
        #region Constructor
        public HDF5DataBaseSampleAccessor_HDFPInvoke(Int64 aFileId, bool IsFileReadOnly, string aSampleIdString, IRamanDatabaseAccessorsFactory AccessorsFactory, IDatabaseChange aDBChangeStrategy = null)
        {
            // Both arguments are checked before any field is set; the thrown exceptions carry no
            // message or parameter name.
            if(String.IsNullOrEmpty(aSampleIdString))
            {
                throw new ArgumentException();
            }
            if(AccessorsFactory == null)
            {
                throw new ArgumentNullException();
            }

            this.DBFileId = aFileId;
            this.ReadOnly = IsFileReadOnly;
            this.DBAccessorsFactory = AccessorsFactory;
            this.DBChangeStrategy = aDBChangeStrategy;
            // After construction DBChangeStrategy is never null, so later methods call its hooks
            // without checking.
            if(this.DBChangeStrategy == null)
            {
                this.DBChangeStrategy = new DBChangeDoNothing();
            }
            // Stored as given; only GetSampleID requires it to parse as a Guid, so a non-Guid
            // string passes the constructor and fails there later.
            this.SampleIdString = aSampleIdString;
        }
        #endregion
        #region Sample Group operations
        public bool IsModifiable
        {
            get
            {
                return !ReadOnly;
            }
        }

        public void SetSampleName(string aName)
        {
            // The read-only check runs before DoBeforeDBChange, so a rejected call never starts a
            // change that would need closing.
            if (ReadOnly)
            {
                throw new System.AccessViolationException("HDF5 file is opened read only");
            }
            this.DBChangeStrategy.DoBeforeDBChange();

            // An id of 0 means "not opened yet", and the finally block closes only ids that were
            // assigned.
            Int64 SampleGroupPId = 0;
            try
            {
                string tPathName = HDF5DatabaseFileDefinitions.GetSampleGroupPathName(this.SampleIdString);
                SampleGroupPId = H5G.open(this.DBFileId, tPathName);
                // The "." object name addresses the opened group itself, so the attribute goes on
                // the sample group; a negative return means failure.
                if (HDF5PInvoke.H5LTset_attribute_string(SampleGroupPId, ".",HDF5DatabaseFileDefinitions.SampleNameAttribute, aName) < 0)
                {
                    throw new Exception("Cannot set Sample name Attribute");
                }
            }
            finally
            {
                if (SampleGroupPId != 0)
                {
                    H5G.close(SampleGroupPId);
                }
                // Runs even when opening or writing failed, so every DoBeforeDBChange in this
                // method is paired with an after call.
                this.DBChangeStrategy.DoAfterDBChange();
            }
        }

        public string GetSampleName()
        {
            Int64 SampleGroupPId = 0;
            try
            {
                string tPathName = HDF5DatabaseFileDefinitions.GetSampleGroupPathName(this.SampleIdString);
                SampleGroupPId = H5G.open(this.DBFileId, tPathName);
                // The value 1000 is passed to ReadStringAttribute as its length limit.
                return HDF5PInvoke.ReadStringAttribute(SampleGroupPId, ".", HDF5DatabaseFileDefinitions.SampleNameAttribute, 1000);
            }
            finally
            {
                if (SampleGroupPId != 0)
                {
                    H5G.close(SampleGroupPId);
                }
            }
        }

        public System.Guid GetSampleID()
        {
            // The Guid constructor throws FormatException if the stored id string is not in a Guid
            // format.
            return new Guid(this.SampleIdString);
        }

        /// <summary>
        /// Create-or-open: an existing spectrum group is reused rather than rejected, and the
        /// Spectra group is created on first use.
        /// </summary>
        public IRamanDatabaseSpectrumAccessor AddSpectrum(System.Guid aSpectrumId)
        {
            if (ReadOnly)
            {
                throw new System.AccessViolationException("HDF5 file is opened read only");
            }
            this.DBChangeStrategy.DoBeforeDBChange();

            Int64 SampleGroupPId = 0;
            Int64 SpectraGroupId=0;
            Int64 SpectrumGroupId=0;
            try
            {
                string tPathNameSampleGroup = HDF5DatabaseFileDefinitions.GetSampleGroupPathName(this.SampleIdString);
                SampleGroupPId = H5G.open(this.DBFileId, tPathNameSampleGroup);
                // H5L.exists returns a positive value when the link exists; zero and negative
                // error codes both lead to creating the group.
                if (H5L.exists(SampleGroupPId, HDF5DatabaseFileDefinitions.SpectraGroupName) <= 0)
                {
                    SpectraGroupId = H5G.create(SampleGroupPId, HDF5DatabaseFileDefinitions.SpectraGroupName);
                }
                else
                {
                    SpectraGroupId = H5G.open(SampleGroupPId, HDF5DatabaseFileDefinitions.SpectraGroupName);
                }

                // Guid.ToString() gives the hyphenated 36-character form, for example
                // "0f8fad5b-d9cb-469f-a165-70867728950e", which becomes the group name that
                // GetSpectraIDs later parses back.
                String SpectrumIdString = aSpectrumId.ToString();
                if (H5L.exists(SpectraGroupId, SpectrumIdString) > 0)
                {
                    SpectrumGroupId = H5G.open(SpectraGroupId, SpectrumIdString);
                }
                else
                {
                    SpectrumGroupId = H5G.create(SpectraGroupId, SpectrumIdString);
                }
                // The group handles only ensure that the group exists; the returned accessor is
                // built from the id strings and works independently of them.
                return this.DBAccessorsFactory.CreateSpectrumAccessor(this.SampleIdString, SpectrumIdString);
            }
            finally
            {
                // Handles are closed from innermost to outermost, in reverse order of opening.
                if (SpectrumGroupId != 0)
                {
                    H5G.close(SpectrumGroupId);
                }
                if (SpectraGroupId != 0)
                {
                    H5G.close(SpectraGroupId);
                }
                if (SampleGroupPId != 0)
                {
                    H5G.close(SampleGroupPId);
                }

                this.DBChangeStrategy.DoAfterDBChange();
            }
        }

        /// <summary>
        /// Read-only lookup with no change hooks; a missing Spectra group gives a plain Exception,
        /// while a missing spectrum gives DatabaseSpectrumDoesNotExistException.
        /// </summary>
        public IRamanDatabaseSpectrumAccessor GetSpectrum(System.Guid aSpectrumId)
        {
            Int64 SampleGroupPId = 0;
            Int64 SpectraGroupId = 0;
            try
            {
                string tPathNameSampleGroup = HDF5DatabaseFileDefinitions.GetSampleGroupPathName(this.SampleIdString);
                SampleGroupPId = H5G.open(this.DBFileId, tPathNameSampleGroup);
                if (H5L.exists(SampleGroupPId, HDF5DatabaseFileDefinitions.SpectraGroupName) <= 0)
                {
                    throw new Exception("Spectra Group does not exist");
                }
                SpectraGroupId = H5G.open(SampleGroupPId, HDF5DatabaseFileDefinitions.SpectraGroupName);

                String SpectrumIdString = aSpectrumId.ToString();
                if (H5L.exists(SpectraGroupId, SpectrumIdString) <= 0)
                {
                    throw new DatabaseSpectrumDoesNotExistException("Spectrum " + SpectrumIdString + " does not exist.");
                }
                return this.DBAccessorsFactory.CreateSpectrumAccessor(this.SampleIdString, SpectrumIdString);
            }
            finally
            {
                if (SpectraGroupId != 0)
                {
                    H5G.close(SpectraGroupId);
                }
                if (SampleGroupPId != 0)
                {
                    H5G.close(SampleGroupPId);
                }
            }
        }

        /// <summary>
        /// Unlike GetSpectrum, a missing spectrum is reported here as ArgumentException.
        /// </summary>
        public void RemoveSpectrum(System.Guid aSpectrumId)
        {
            if (ReadOnly)
            {
                throw new System.AccessViolationException("HDF5 file is opened read only");
            }
            Int64 SampleGroupPId = 0;
            Int64 SpectraGroupId = 0;
            this.DBChangeStrategy.DoBeforeDBChange();
            try
            {
                String tPathNameSampleGroup = HDF5DatabaseFileDefinitions.GetSampleGroupPathName(this.SampleIdString);
                SampleGroupPId = H5G.open(this.DBFileId, tPathNameSampleGroup);
                if (H5L.exists(SampleGroupPId, HDF5DatabaseFileDefinitions.SpectraGroupName) <= 0)
                {
                    throw new System.Exception("Spectra Group does not exist");
                }
                SpectraGroupId = H5G.open(SampleGroupPId, HDF5DatabaseFileDefinitions.SpectraGroupName);
                String tSpectrumIdString = aSpectrumId.ToString();

                if (H5L.exists(SpectraGroupId,tSpectrumIdString) <= 0)
                {
                    throw new System.ArgumentException("Spectrum \"" + tSpectrumIdString + "\" not found !");
                }
                // Removes the link named after the spectrum id from the Spectra group; the return
                // code is not checked.
                H5L.delete(SpectraGroupId, tSpectrumIdString);
            }
            finally
            {
                if (SpectraGroupId != 0)
                {
                    H5G.close(SpectraGroupId);
                }
                if (SampleGroupPId != 0)
                {
                    H5G.close(SampleGroupPId);
                }
                this.DBChangeStrategy.DoAfterDBChange();
            }
        }

        /// <summary>
        /// Returns an empty list, not an error, when the sample has no Spectra group yet.
        /// </summary>
        public System.Collections.Generic.ICollection<Guid> GetSpectraIDs()
        {
            ICollection<Guid> SpectraIds = new List<Guid>();
            Int64 SpectraGroupId = 0;

            try
            {
                // The path is resolved from the file root, so no sample group handle is needed.
                string TmpSpectraGroupName = HDF5DatabaseFileDefinitions.GetSpectraGroupNameWithinSampleGroup(this.SampleIdString);

                if (H5L.exists(this.DBFileId, TmpSpectraGroupName) <= 0)
                {
                    // if link does not exist, sample does not contain groups, but that should be ok.
                    return SpectraIds;
                }
                SpectraGroupId = H5G.open(this.DBFileId, TmpSpectraGroupName);

                H5G.info_t tInfo = new H5G.info_t();
                H5G.get_info(SpectraGroupId, ref tInfo);
                // Names longer than this buffer are skipped rather than truncated.
                const int tCapacity = 4000;
                StringBuilder ObjName = new StringBuilder(tCapacity);
                for (UInt64 tIndex = 0; tIndex < tInfo.nlinks; tIndex++)
                {
                    ObjName.Clear();
                    // Links are visited by index in increasing name order, so ids come back sorted
                    // by their string form; a negative result signals an error.
                    Int64 tNameLength = H5L.get_name_by_idx(SpectraGroupId, ".", H5.index_t.NAME, H5.iter_order_t.INC, tIndex, ObjName, new IntPtr(ObjName.Capacity)).ToInt64();
                    // Skips any link whose name could not be read or would not fit in the buffer.
                    if(tNameLength < 0 || tNameLength > tCapacity)
                    {
                        continue;
                    }

                    H5O.info_t tObjInfo = new H5O.info_t();
                    if (H5O.get_info_by_name(SpectraGroupId, ObjName.ToString(), ref tObjInfo) < 0)
                    {
                        continue;
                    }
                    // Only child groups count as spectra; datasets or other objects in the Spectra
                    // group are ignored.
                    if (tObjInfo.type != H5O.type_t.GROUP)
                    {
                        continue;
                    }

                    // new Guid throws FormatException if a child group's name is not a Guid
                    // string, which aborts the whole listing.
                    SpectraIds.Add(new Guid(ObjName.ToString()));
                }
                return SpectraIds;
            }
            finally
            {
                if(SpectraGroupId != 0)
                {
                    H5G.close(SpectraGroupId);
                }
            }
        }
        #endregion
        
        #region Sample properties
        /// <summary>
        /// Touches no HDF5 handles; it only computes the properties object path and lets the
        /// factory build the accessor.
        /// </summary>
        public IRamanDatabaseCustomPropertiesAccessor GetPropertiesAccessor()
        {

            string tTagetPathInFile = HDF5DatabaseFileDefinitions.GetSamplePropertiesObjectNameWithinSampleGroup(this.SampleIdString);
            return this.DBAccessorsFactory.CreatePropertiesAccessor(tTagetPathInFile);
        }
        #endregion

        #region Category Membership
        /// <summary>
        /// Category membership is not supported for HDF5 files; both modifying calls always throw.
        /// </summary>
        public void AddToCategory(System.Guid aCategory)
        {
            throw new NotImplementedException("HDF5 Databases does not support categories yet");
        }

        public void RemoveFromCategory(System.Guid aCategory)
        {
            throw new NotImplementedException("HDF5 Databases does not support categories yet");
        }
        
        /// <summary>
        /// Returns null rather than an empty collection, so callers must check for null before
        /// iterating.
        /// </summary>
        public System.Collections.Generic.ICollection<SampleCategory> GetCategoryMembership()
        {
            return null;
        }
        #endregion
    }
}
