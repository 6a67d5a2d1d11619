/*
 * Reads, writes and deletes the Raman data of one spectrum group in an HDF5 database file. For
 * each DatabaseSpectrumKind, the group holds a float data dataset and a double scale dataset,
 * whose names come from the kind's name. One excitation wavelength attribute on the group is
 * shared by all kinds. WriteRamanData creates both datasets and tags them with class, subclass,
 * purpose and units attributes. ReadRamanData checks those tags and the dataset shapes, then
 * rebuilds either an equidistant spectrum from a two-value (start, step) scale or an arbitrarily
 * spaced spectrum from a per-point scale. Every method closes the HDF5 handles it opens in a
 * finally block, and the modifying methods call the change strategy's before and after hooks.
 */
using System;
using System.Linq;
using ElvoTra.TrueMatch.Contracts;
using ElvoTra.HDF5Database;
using HDF.PInvoke;
using System.Runtime.InteropServices;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// The file id is borrowed from the caller and never closed here; each call opens and closes
    /// its own group and dataset handles.
    /// </summary>
    public class HDF5DataBaseSpectrumAccessor_HDFPInvoke : IRamanDatabaseSpectrumAccessor
    {
        #region private members
        /// <summary>
        /// These two values are written into the subclass attribute and compared exactly when
        /// reading, so changing either makes existing files unreadable.
        /// </summary>
        private const string HDF5_ArbitrarySpacedRamanDataString = "ArbitrarySpacedRamanData";
        private const string HDF5_EquidistantRamanDataString = "EquidistantRamanData";
        private readonly Int64 DBFileId;
        private readonly bool ReadOnly;
        private readonly String SampleIdString;
        private readonly String SpectrumIdString;
        /// <summary>
        /// SpectrumId, SampleId and DatabaseId are parsed once in the constructor; they feed the id
        /// check in WriteRamanData and the DatabaseIdentifier returned by ReadRamanData.
        /// </summary>
        private readonly Guid SpectrumId;
        private readonly Guid SampleId;
        private readonly Guid DatabaseId;
        private readonly IDatabaseChange DBChangeStrategy;
        #endregion

        #region Constructor
        public HDF5DataBaseSpectrumAccessor_HDFPInvoke(Int64 aFileId, bool FileIsReadOnly, string aSampleIdString, String aSpectrumIdString, String aDBIdString, IDatabaseChange aDBChangeStrategy = null)
        {
            // Each id gets an empty check and then a TryParse; the TryParse can write straight
            // into the readonly Guid fields because this is the constructor.
            if (String.IsNullOrEmpty(aSampleIdString))
            {
                throw new ArgumentException("aSampleIdString must be a valid Guid");
            }
            if (!Guid.TryParse(aSampleIdString, out this.SampleId))
            {
                throw new ArgumentException("aSampleIdString must be a valid Guid");
            }
            if (String.IsNullOrEmpty(aSpectrumIdString))
            {
                throw new ArgumentException("aSpectrumIdString must be a valid Guid");
            }
            if (!Guid.TryParse(aSpectrumIdString, out this.SpectrumId))
            {
                throw new ArgumentException("aSpectrumIdString must be a valid Guid");
            }
            if (String.IsNullOrEmpty(aDBIdString))
            {
                throw new ArgumentException("aDBIdString must be a valid Guid");
            }
            if (!Guid.TryParse(aDBIdString, out this.DatabaseId))
            {
                throw new ArgumentException("aDBIdString must be a valid Guid");
            }

            // Falls back to a do-nothing strategy, so later hook calls never need a null check.
            this.DBChangeStrategy = aDBChangeStrategy;
            if (aDBChangeStrategy == null)
            {
                this.DBChangeStrategy = new DBChangeDoNothing();
            }
            this.DBFileId = aFileId;
            // The read-only flag is only recorded here; WriteRamanData and DeleteRamanData enforce
            // it themselves.
            this.ReadOnly = FileIsReadOnly;    
            this.SampleIdString = aSampleIdString;
            this.SpectrumIdString = aSpectrumIdString;
        }
        #endregion

        #region IRamanDatabaseSpectrumAccessor
        public bool IsModifiable
        {
            get
            {
                return !this.ReadOnly;
            }
        }

        /// <summary>
        /// Reads the wavelength attribute from the spectrum group; a missing attribute throws, but
        /// the return code of the read itself is not inspected.
        /// </summary>
        public double GetExcitationWavelength()
        {
            Int64 SpectrumGroupPId = 0;

            try
            {
                string tSpectrumGroupTargetName = HDF5DatabaseFileDefinitions.GetSpectrumGroupNameWithinSpectraGroup(this.SampleIdString, this.SpectrumIdString);
                SpectrumGroupPId = H5G.open(this.DBFileId, tSpectrumGroupTargetName);

                Double tExcitationWavelength;
                // H5LTfind_attribute returns 1 only when the attribute exists on the object.
                if (HDF5PInvoke.H5LTfind_attribute(SpectrumGroupPId, HDF5DatabaseFileDefinitions.ExcitationWavelengthAttributeName) == 1)
                {
                    HDF5PInvoke.H5LTget_attribute_double(SpectrumGroupPId, ".", HDF5DatabaseFileDefinitions.ExcitationWavelengthAttributeName, out tExcitationWavelength);
                }
                else
                {
                    throw new Exception("Excitation Wavelength Attribute not defined for Spectrum.");
                }
                return tExcitationWavelength;
            }
            finally
            {
                if (SpectrumGroupPId != 0)
                {
                    H5G.close(SpectrumGroupPId);
                }
            }
        }

        public Guid GetSpectrumId()
        {
            return this.SpectrumId;
        }

        /// <summary>
        /// Writes one kind of data into this spectrum; existing data of the same kind is never
        /// overwritten, so a caller must call DeleteRamanData first to replace it.
        /// </summary>
        public void WriteRamanData(DatabaseSpectrum aData, DatabaseSpectrumKind aSpectrumKind)
        {
            // All argument checks run before DoBeforeDBChange, so invalid input never triggers the
            // change hooks.
            if (this.ReadOnly)
            {
                throw new System.AccessViolationException("HDF5 file is opened read-only");
            }

            if (aData == null)
            {
                throw new ArgumentNullException();
            }
            // Only these two concrete spectrum types have a storage layout; any other subtype is
            // rejected before the file is touched.
            if (!(aData is EquidistantRamanSpectrum) && !(aData is ArbitrarySpacedRamanSpectrumDB))
            {
                throw new NotImplementedException("Raman Data type not yet implemented");
            }

            if (aData.NumValues <= 0)
            {
                throw new ArgumentException("Data must at least contain 1 element");
            }

            // The data must belong to the spectrum this accessor was created for, compared by
            // Guid.
            if (this.SpectrumId != aData.Identifier.SpectrumID)
            {
                throw new ArgumentException("Spectrum ID does not match");
            }

            if(aData.ExcitationWavelength <= 0.0)
            {
                throw new ArgumentException("Excitation Wavelength must be >0");
            }

            // The enum name becomes the purpose string; the data and scale dataset names are both
            // derived from it, so each kind gets its own pair of datasets in the group.
            string tSpectrumPurpose = aSpectrumKind.ToString();
            // In case the kind and the description is misusused things will become messy...
            HDF5DatabaseFileDefinitions.ValidateDataObjectPurposeString(tSpectrumPurpose);

            string tDataObjectName = HDF5DatabaseFileDefinitions.GetDataObjectWithPurposeName(HDF5DatabaseFileDefinitions.SpectralDataObjectBaseName, tSpectrumPurpose);
            string tSpectrumScaleObjectName = HDF5DatabaseFileDefinitions.GetDataObject_ScaleObjectName(tDataObjectName);

            this.DBChangeStrategy.DoBeforeDBChange();
            Int64 SpectrumGroupPId = 0;   
            
            Int64 Float32Type = 0;
            Int64 DataSpaceId = 0;

            Int64 SpectrumPId = 0;

            Int64 Float64Type = 0;
            Int64 ScaleSpaceId = 0;
            Int64 SpectrumScalePId = 0;

            try
            {
                string tSpectrumGroupTargetName = HDF5DatabaseFileDefinitions.GetSpectrumGroupNameWithinSpectraGroup(this.SampleIdString, this.SpectrumIdString);
                SpectrumGroupPId = H5G.open(this.DBFileId, tSpectrumGroupTargetName);

                // A pre-existing data dataset for this kind aborts the write before any attribute
                // or dataset is changed.
                if (H5L.exists(SpectrumGroupPId, tDataObjectName) > 0)
                {
                    throw new ArgumentException("Spectrum already contains spectral data with this purpose.");
                }

                // verify that this Spectrum stores other data with the same Excitation Wavelength. 
                // If this is the first data stored within this spectrum we need to set the attribute.
                if (HDF5PInvoke.H5LTfind_attribute(SpectrumGroupPId, HDF5DatabaseFileDefinitions.ExcitationWavelengthAttributeName) == 1)
                {
                    // Values are compared with exact equality: a stored 785.0 and an incoming
                    // 785.0000001 are treated as different and rejected.
                    Double tExcitationWavelength;
                    HDF5PInvoke.H5LTget_attribute_double(SpectrumGroupPId, ".", HDF5DatabaseFileDefinitions.ExcitationWavelengthAttributeName, out tExcitationWavelength);
                    if (tExcitationWavelength != aData.ExcitationWavelength)
                    {
                        throw new ArgumentException("Spectrum contains spectral data with different Excitation Wavelength.");
                    }
                }
                else
                {
                    // The attribute is written before any dataset is created, so it remains on the
                    // group if a later step in this method throws.
                    if (HDF5PInvoke.H5LTset_attribute_double(SpectrumGroupPId, ".", HDF5DatabaseFileDefinitions.ExcitationWavelengthAttributeName, new double[] { aData.ExcitationWavelength }, new IntPtr(1)) < 0)
                    {
                         throw new Exception("Spectrum Excitation-Wavelength cannot bet set.");
                    }
                }

                // The data is stored as native single-precision floats, and the same type is used
                // as the memory type in the write below.
                Float32Type = H5T.copy(H5T.NATIVE_FLOAT);
                // One-dimensional dataspace sized to the number of points; for example, 1024
                // values give dims {1024}.
                ulong[] dims = new ulong[1] {(ulong)aData.NumValues}; 
                DataSpaceId = H5S.create_simple(1, dims, null);
                SpectrumPId = H5D.create(SpectrumGroupPId, tDataObjectName, Float32Type, DataSpaceId);

                // The array is pinned so the garbage collector cannot move it while the native
                // write reads from its address; the pin is released right after.
                GCHandle tSpPinnedHandle = GCHandle.Alloc(aData.YData.ToArray(), GCHandleType.Pinned);
                // The two zeros select the whole memory and file space, and the final 0 uses
                // default transfer properties, so every element is written in one call.
                H5D.write(SpectrumPId, Float32Type, 0, 0, (Int64)0, tSpPinnedHandle.AddrOfPinnedObject());
                tSpPinnedHandle.Free();

                // ReadRamanData checks the class and subclass attributes before it accepts a
                // dataset.
                if (HDF5PInvoke.H5LTset_attribute_string(SpectrumPId, ".", HDF5DatabaseFileDefinitions.SpectrumClassAttributeName, HDF5DatabaseFileDefinitions.SpectrumClassAttributeValue) < 0)
                {
                    throw new Exception("Spectrum Class attribute cannot bet set.");
                }
                // Defaults to the arbitrary-spaced tag and switches only for the equidistant type,
                // which matches the type check made at the start.
                string tDatasetSubclass =  HDF5_ArbitrarySpacedRamanDataString;
                if(aData is EquidistantRamanSpectrum)
                {
                    tDatasetSubclass = HDF5_EquidistantRamanDataString; 
                }
                
                if (HDF5PInvoke.H5LTset_attribute_string(SpectrumPId, ".", HDF5DatabaseFileDefinitions.SpectrumSubClassAttributeName, tDatasetSubclass ) < 0)
                {
                    throw new Exception("Spectrum Sub-Class attribute cannot bet set.");
                }

                if (HDF5PInvoke.H5LTset_attribute_string(SpectrumPId, ".", HDF5DatabaseFileDefinitions.SpectrumPurposeAttributeName, tSpectrumPurpose) < 0)
                {
                    throw new Exception("Spectrum Purpose attribute cannot bet set.");
                }

                // Now create the scale object as a dataset, which will be attached to the spectrum
                if (aData is EquidistantRamanSpectrum)
                {
                    // An equidistant scale needs just two numbers, start and step, whatever the
                    // number of data points.
                    dims= new ulong[1] {2};
                    ScaleSpaceId = H5S.create_simple(1, dims, null);
                }
                else if (aData is ArbitrarySpacedRamanSpectrumDB)
                {
                    // An arbitrary scale stores one value per data point, so its length matches
                    // the data dataset.
                    dims= new ulong[1] {(ulong)aData.NumValues};
                    ScaleSpaceId = H5S.create_simple(1, dims, null);
                }
                else
                {
                    throw new Exception("Spectral Data type not yet implemented");
                }
                // Scale values are stored as native doubles, unlike the float data.
                Float64Type = H5T.copy(H5T.NATIVE_DOUBLE);
                SpectrumScalePId = H5D.create(SpectrumGroupPId, tSpectrumScaleObjectName, Float64Type, ScaleSpaceId);

                if (HDF5PInvoke.H5LTset_attribute_string(SpectrumScalePId, ".", HDF5DatabaseFileDefinitions.SpectrumScaleUnitsAtribute, HDF5DatabaseFileDefinitions.SpectrumScaleUnitsValue) < 0)
                {
                    throw new Exception("Spectrum Scale Units attribute cannot be set");
                }

                if (aData is EquidistantRamanSpectrum)
                {
                    EquidistantRamanSpectrum tEqData = aData as EquidistantRamanSpectrum;
                    // Stores {StartX, StepX}; for example, a start of 100.0 and a step of 0.5 are
                    // written as {100.0, 0.5}, and ReadRamanData rebuilds a
                    // LinearStepsTransformation from these two values.
                    double[] tScaleData = new double[2] { tEqData.TransWavenumbers.StartX, tEqData.TransWavenumbers.StepX };
                    tSpPinnedHandle = GCHandle.Alloc(tScaleData, GCHandleType.Pinned);
                    H5D.write(SpectrumScalePId, Float64Type, 0, 0, (Int64)0, tSpPinnedHandle.AddrOfPinnedObject());
                    tSpPinnedHandle.Free();

                    if (HDF5PInvoke.H5LTset_attribute_string(SpectrumScalePId, ".", HDF5DatabaseFileDefinitions.SpectrumScaleSubClassAttribute, HDF5DatabaseFileDefinitions.SpectrumScaleSubClassNThOrderPolynomAttributeValue) < 0)
                    {
                        throw new Exception("Spectrum Scale subclass attribute cannot bet set");
                    }
                }
                else if (aData is ArbitrarySpacedRamanSpectrumDB)
                {
                    // The write copies NumValues doubles from this array, the length of the scale
                    // dataspace created above.
                    double[] tScaleData = (aData as ArbitrarySpacedRamanSpectrumDB).XDataNanometer;
                    tSpPinnedHandle = GCHandle.Alloc(tScaleData, GCHandleType.Pinned);
                    H5D.write(SpectrumScalePId, Float64Type, 0, 0, (Int64)0, tSpPinnedHandle.AddrOfPinnedObject());
                    tSpPinnedHandle.Free();

                    if (HDF5PInvoke.H5LTset_attribute_string(SpectrumScalePId, ".", HDF5DatabaseFileDefinitions.SpectrumScaleSubClassAttribute, HDF5DatabaseFileDefinitions.SpectrumScaleSubClassLookupTableAttributeValue) < 0)
                    {
                        throw new Exception("Spectrum Scale subclass attribute cannot bet set");
                    }
                }

                // Marks the scale dataset as an HDF5 dimension scale named "Wavelength".
                if (HDF5PInvoke.H5DSset_scale(SpectrumScalePId, "Wavelength") < 0)
                {
                    throw new Exception("Spectrum Scale cannot be created");
                }
            }
            finally
            {
                // cleanup 
                if (SpectrumScalePId !=0)
                {
                    H5D.close(SpectrumScalePId);
                }
                if(ScaleSpaceId != 0 )
                {
                    H5S.close(ScaleSpaceId);
                }
                if (Float64Type != 0)
                {
                    H5T.close(Float64Type);
                }
                if (SpectrumPId != 0)
                {
                    H5D.close(SpectrumPId);
                }
                if (DataSpaceId != 0)
                {
                    H5S.close(DataSpaceId);
                }
                if (Float32Type != 0)
                {
                    H5T.close(Float32Type);
                }
                if(SpectrumGroupPId != 0)
                {
                    H5G.close(SpectrumGroupPId);
                }
                // Runs in the finally block, so the after hook is called even when the write fails
                // part way.
                this.DBChangeStrategy.DoAfterDBChange();
            }
        }

        /// <summary>
        /// Returns null when this spectrum has no data of the requested kind; structural problems
        /// such as missing groups, a missing scale or missing or unexpected attributes throw
        /// instead.
        /// </summary>
        public DatabaseSpectrum ReadRamanData(DatabaseSpectrumKind aSpectrumKind)
        {
            string tSpectrumPurpose = aSpectrumKind.ToString();
            // In case the kind and the description is misusused things will become messy...
            HDF5DatabaseFileDefinitions.ValidateDataObjectPurposeString(tSpectrumPurpose);

            Int64 SampleGroupPId = 0;
            Int64 SpectrumGroupPId = 0;
            Int64 SpectrumPId = 0;
            Int64 Float32Type = 0;
            Int64 DataSpaceId = 0;

            Int64 SpectrumScalePId = 0;
            Int64 Float64Type = 0;
            Int64 ScaleSpaceId = 0;

            string tDataObjectName = HDF5DatabaseFileDefinitions.GetDataObjectWithPurposeName(HDF5DatabaseFileDefinitions.SpectralDataObjectBaseName, tSpectrumPurpose);
            string tSpectrumScaleObjectName = HDF5DatabaseFileDefinitions.GetDataObject_ScaleObjectName(tDataObjectName);

            string tSampleGroupTargetName = HDF5DatabaseFileDefinitions.GetSampleGroupPathName(this.SampleIdString);
            // Both group paths are checked before the try block, so a missing group throws while
            // no handle is open.
            if (H5L.exists(this.DBFileId, tSampleGroupTargetName) <= 0)
            {
                throw new Exception("Sample Group does not exist.");
            }

            string tSpectrumGroupTargetName = HDF5DatabaseFileDefinitions.GetSpectrumGroupNameWithinSpectraGroup(this.SampleIdString, this.SpectrumIdString);
            if (H5L.exists(this.DBFileId, tSpectrumGroupTargetName) <= 0)
            {
                throw new Exception("Spectrum Group does not exist.");
            }

            try
            {
                SampleGroupPId = H5G.open(this.DBFileId, tSampleGroupTargetName);
                SpectrumGroupPId = H5G.open(this.DBFileId, tSpectrumGroupTargetName);

                // does this spectrum store the requested data? If not return null
                if (H5L.exists(SpectrumGroupPId, tDataObjectName) <= 0)
                {
                    return null;
                }

                if (H5L.exists(SpectrumGroupPId, tSpectrumScaleObjectName) <= 0)
                {
                    throw new Exception("Spectrum Scale Object is missing");
                }

                // The sample name is optional and defaults to an empty string when the sample
                // group has no name attribute.
                String tSampleName=String.Empty;
                if (HDF5PInvoke.H5LTfind_attribute(SampleGroupPId, HDF5DatabaseFileDefinitions.SampleNameAttribute) == 1)
                {
                    tSampleName = HDF5PInvoke.ReadStringAttribute(SampleGroupPId, ".", HDF5DatabaseFileDefinitions.SampleNameAttribute, 1000);
                }
                if (HDF5PInvoke.H5LTfind_attribute(SpectrumGroupPId, HDF5DatabaseFileDefinitions.ExcitationWavelengthAttributeName) != 1)
                {
                    throw new Exception("Exication Wavelength Attribute is missing");
                }
                Double tExcitationWavelength;
                if (HDF5PInvoke.H5LTget_attribute_double(SpectrumGroupPId, ".", HDF5DatabaseFileDefinitions.ExcitationWavelengthAttributeName, out tExcitationWavelength) < 0)
                {
                    throw new Exception("Cannot read Excitation Wavelength Attribute");
                }

                // The class and subclass attribute checks reject datasets that lack the tags
                // written by WriteRamanData.
                SpectrumPId = H5D.open(SpectrumGroupPId, tDataObjectName);
                if (HDF5PInvoke.H5LTfind_attribute(SpectrumPId, HDF5DatabaseFileDefinitions.SpectrumClassAttributeName) != 1)
                {
                    throw new Exception("Dataset Class Attribute missing");
                }
                if (HDF5PInvoke.ReadStringAttribute(SpectrumPId, ".", HDF5DatabaseFileDefinitions.SpectrumClassAttributeName, 1000) != HDF5DatabaseFileDefinitions.SpectrumClassAttributeValue)
                {
                    throw new Exception("Unexpected Dataset class");
                }
                if (HDF5PInvoke.H5LTfind_attribute(SpectrumPId, HDF5DatabaseFileDefinitions.SpectrumSubClassAttributeName) != 1)
                {
                    throw new Exception("Dataset Subclass Attribute missing");
                }
                string tDatasetSubclass = HDF5PInvoke.ReadStringAttribute(SpectrumPId, ".", HDF5DatabaseFileDefinitions.SpectrumSubClassAttributeName, 1000);
                if ( tDatasetSubclass != HDF5_EquidistantRamanDataString && tDatasetSubclass != HDF5_ArbitrarySpacedRamanDataString)
                {
                    throw new Exception("Unexpected Dataset type");
                }
                
                // The dataset's own stored type is taken and only its class is checked for
                // floating point; the same type id is then used as the memory type for the read.
                Float32Type = H5D.get_type(SpectrumPId);
                DataSpaceId = H5D.get_space(SpectrumPId);

                if (H5T.get_class(Float32Type) != H5T.class_t.FLOAT)
                {
                    throw new Exception("Wrong Spectrum dataformat");
                }

                if (H5S.get_simple_extent_ndims(DataSpaceId) != 1)
                {
                    throw new Exception("Wrong Spectrum dataformat");
                }

                ulong[] dims = new ulong[1];
                H5S.get_simple_extent_dims(DataSpaceId, dims, null);
                // dims is unsigned, so this test rejects only a zero-length dataset.
                if (dims[0] <= 0)
                {
                    throw new Exception("Wrong Spectrum dataformat");
                }
                // The element count sets the data array size and is later compared with the length
                // of an arbitrary-spaced scale.
                int tNumElements = (int)dims[0];
                float[] tSpectrumData = new float[tNumElements];
                // Pinned for the native read into the array, as in WriteRamanData.
                GCHandle tHandle = GCHandle.Alloc(tSpectrumData, GCHandleType.Pinned);
                H5D.read(SpectrumPId, Float32Type, 0, 0, (Int64)0, tHandle.AddrOfPinnedObject());
                tHandle.Free();

                // Now the scale object
                SpectrumScalePId = H5D.open(SpectrumGroupPId, tSpectrumScaleObjectName);
                Float64Type = H5D.get_type(SpectrumScalePId);
                ScaleSpaceId = H5D.get_space(SpectrumScalePId);

                if (H5T.get_class(Float64Type) != H5T.class_t.FLOAT)
                {
                    throw new Exception("Wrong Spectrum scale dataformat");
                }

                if (H5S.get_simple_extent_ndims(ScaleSpaceId) != 1)
                {
                    throw new Exception("Wrong Spectrum scale dataformat");
                }

                ulong[] tScaleDims = new ulong[1];
                H5S.get_simple_extent_dims(ScaleSpaceId, tScaleDims, null);
                if (tScaleDims[0] <= 0)
                {
                    throw new Exception("Wrong Spectrum scale dataformat");
                }

                // Builds the identifier from the Guids parsed in the constructor, not from
                // anything stored in the file.
                DatabaseIdentifier tDataIdentifier = new DatabaseIdentifier()
                {
                    SpectrumID = this.SpectrumId,
                    SampleID = this.SampleId,
                    DatabaseID = this.DatabaseId
                };

                // Finally create the objects to be returned
                if (tDatasetSubclass == HDF5_EquidistantRamanDataString)
                {
                    // An equidistant scale must be exactly {start, step}; any other length means
                    // the file does not match the layout written by WriteRamanData.
                    if (tScaleDims[0] != 2)
                    {
                        throw new Exception("Spectrum scale has invalid length");
                    }
                    double[] tScaleData = new double[2];
                    tHandle = GCHandle.Alloc(tScaleData, GCHandleType.Pinned);
                    H5D.read(SpectrumScalePId, Float64Type, 0, 0, (Int64)0, tHandle.AddrOfPinnedObject());
                    tHandle.Free();

                    LinearStepsTransformation tTrafo = new LinearStepsTransformation(tScaleData[0], tScaleData[1]);
                    return new EquidistantRamanSpectrum(tDataIdentifier, tSampleName, tExcitationWavelength, tSpectrumData, tTrafo);
                }
                else if (tDatasetSubclass == HDF5_ArbitrarySpacedRamanDataString)
                {
                    // For arbitrary spacing, each data point needs its own scale value; for
                    // example, 1024 intensities require 1024 scale entries.
                    if ((int)tScaleDims[0] != tNumElements)
                    {
                        throw new Exception("Spectrum scale has invalid length");
                    }
                    double[] tScaleData = new double[tNumElements];
                    tHandle = GCHandle.Alloc(tScaleData, GCHandleType.Pinned);
                    H5D.read(SpectrumScalePId, Float64Type, 0, 0, (Int64)0, tHandle.AddrOfPinnedObject());
                    tHandle.Free();

                    // The scale array is passed straight to the spectrum as its x values,
                    // alongside the float intensities.
                    return new ArbitrarySpacedRamanSpectrumDB(tDataIdentifier, tSampleName,tExcitationWavelength,tScaleData,tSpectrumData);
                }
                else
                {
                    throw new Exception("Unexpected Dataset type");
                }
            }
            finally
            {
                // cleanup
                if (ScaleSpaceId != 0)
                {
                    H5S.close(ScaleSpaceId);
                }
                if (Float64Type != 0)
                {
                    H5T.close(Float64Type);
                }

                if (SpectrumScalePId != 0)
                {
                    H5D.close(SpectrumScalePId);
                }
                if (DataSpaceId != 0)
                {
                    H5S.close(DataSpaceId);
                }
                if (Float32Type != 0)
                {
                    H5T.close(Float32Type);
                }
                if (SpectrumPId != 0)
                {
                    H5D.close(SpectrumPId);
                }
                if (SpectrumGroupPId != 0)
                {
                    H5G.close(SpectrumGroupPId);
                }
                if (SampleGroupPId != 0)
                {
                    H5G.close(SampleGroupPId);
                }
            }
        }

        /// <summary>
        /// Removes the data and scale datasets of one kind, deleting whichever of the pair exists;
        /// the group's excitation wavelength attribute is left in place.
        /// </summary>
        public void DeleteRamanData(DatabaseSpectrumKind aSpectrumKind)
        {
            if (this.ReadOnly)
            {
                throw new System.AccessViolationException("HDF5 file is opened read-only");
            }
            string tSpectrumPurpose = aSpectrumKind.ToString();
            // In case the kind and the description is misusused things will become messy...
            HDF5DatabaseFileDefinitions.ValidateDataObjectPurposeString(tSpectrumPurpose);

            string tDataObjectName = HDF5DatabaseFileDefinitions.GetDataObjectWithPurposeName(HDF5DatabaseFileDefinitions.SpectralDataObjectBaseName, tSpectrumPurpose);
            string tSpectrumScaleObjectName = HDF5DatabaseFileDefinitions.GetDataObject_ScaleObjectName(tDataObjectName);

            string tSpectrumGroupTargetName = HDF5DatabaseFileDefinitions.GetSpectrumGroupNameWithinSpectraGroup(this.SampleIdString, this.SpectrumIdString);

            // The group is opened outside the try block, and the finally block closes it only for
            // a positive id.
            Int64 SpectrumGroupPId = H5G.open(this.DBFileId, tSpectrumGroupTargetName);
            try
            {
                bool tDataExists = H5L.exists(SpectrumGroupPId, tDataObjectName) > 0;
                bool tScaleExists = H5L.exists(SpectrumGroupPId, tSpectrumScaleObjectName) > 0;

                // With nothing to delete, the method returns without calling either change hook.
                if (!tDataExists && !tScaleExists)
                {
                    return;
                }

                // The hooks bracket only the actual deletions; unlike WriteRamanData,
                // DoAfterDBChange is not in the finally block.
                this.DBChangeStrategy.DoBeforeDBChange();
                if (tDataExists)
                {
                    // H5L.delete removes the link from the group; its return code is not checked.
                    H5L.delete(SpectrumGroupPId, tDataObjectName);
                }
                if (tScaleExists)
                {
                    H5L.delete(SpectrumGroupPId, tSpectrumScaleObjectName);
                }
                this.DBChangeStrategy.DoAfterDBChange();
            }
            finally
            {
                if (SpectrumGroupPId > 0)
                {
                    H5G.close(SpectrumGroupPId);
                }
            }
        }

        #endregion
    }
}
