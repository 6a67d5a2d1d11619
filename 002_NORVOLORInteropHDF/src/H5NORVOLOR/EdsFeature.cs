using NORVOLOR.Interop.HDF.HDF5;
using System;
using System.Linq;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
    /// <summary>
    /// This class represents a phase feature
    /// </summary>
    public class EdsFeature
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EdsFeature()
        {
        }


        /// <summary>
        /// Common. PhaseIndex is an 0-based id that can be linked to an norvolor:phase along with the tsl:Column and tsl:Row
        /// </summary>
        public Int32? PhaseIndex { get; set; }



        // ------------------------------------------------------------------------------------------
        // NORVOLOR EDS Phase class datasets
        // ------------------------------------------------------------------------------------------


        /// <summary>
        /// Common
        /// </summary>
        public String Class { get; set; }


        /// <summary>
        /// Common
        /// </summary>
        public String[] Subclasses { get; set; }


        /// <summary>
        /// Common
        /// </summary>
        public float? Area { get; set; }


        /// <summary>
        /// Common
        /// </summary>
        public float? AspectRatio { get; set; }


        /// <summary>
        /// Common
        /// </summary>
        public float? Breadth { get; set; }


        /// <summary>
        /// Common
        /// </summary>
        public float? Direction { get; set; }


        /// <summary>
        /// Common
        /// </summary>
        public float? EquivalentCircularDiameter { get; set; }


        /// <summary>
        /// Common
        /// </summary>
        public float? Length { get; set; }


        /// <summary>
        /// Common
        /// </summary>
        public float? Perimeter { get; set; }


        /// <summary>
        /// Common
        /// </summary>
        public float? Shape { get; set; }


        /// <summary>
        /// Common
        /// </summary>
        public float? GrayLevelMean { get; set; }



        /// <summary>
        /// Organize the datasets under the Feature group
        /// </summary>
        /// <param name="parentGroup">the group belonging to the individual feature</param>
        /// <param name="allDatasets">Because all of the optional datasets are null for the AZtecHKL phase features,
        /// just the PhaseIndex, Class and Subclasses will be populated. To populate all of the datasets for the 
        /// AZtecCrystal2.1 phase features, allDatasets needs to be true</param>
        /// <returns></returns>
        internal HDF5Group PopulateHDF5Group(ref HDF5Group parentGroup, Boolean allDatasets)
        {
            // Every feature is written under a "/Feature" subgroup of the given parent; Read looks
            // for the same name.
            HDF5Group featureGroup = parentGroup.AddGroup("/Feature");
            if (this.PhaseIndex.HasValue)
            {
                featureGroup.AddDataset("/Phase Index", new Int32[] { this.PhaseIndex.Value });
            }
            // A null or empty Class writes no dataset, and Read likewise treats an empty stored
            // string as absent.
            if (!String.IsNullOrEmpty(this.Class))
            {
                featureGroup.AddDataset("/Class", new String[] { this.Class });
            }
            // An empty Subclasses array is skipped, so on reading it comes back as null, not as an
            // empty array.
            if (this.Subclasses != null && this.Subclasses.Length > 0)
            {
                featureGroup.AddDataset("/Subclasses", this.Subclasses);
            }
            // In this mode only Phase Index, Class and Subclasses are written, even when the
            // measurement values are set.
            if (!allDatasets)
            {
                return featureGroup;
            }

            // create the optional datasets, done separately from above to address the case where Class may be null
            if (this.Area.HasValue)
            {
                var area = featureGroup.AddDataset("/Area", new float[] { this.Area.Value });
                // Unit attributes are part of the stored format: um2 for area, um for lengths, and
                // rad for direction. Aspect Ratio, Shape and Gray Level Mean carry no unit.
                area.AddAttribute("Unit", "um2");
            }
            if (this.AspectRatio.HasValue)
            {
                var aspectRatio = featureGroup.AddDataset("/Aspect Ratio", new float[] { this.AspectRatio.Value });
            }
            if (this.Breadth.HasValue)
            {
                var breadth = featureGroup.AddDataset("/Breadth", new float[] { this.Breadth.Value });
                breadth.AddAttribute("Unit", "um");
            }
            if (this.Direction.HasValue)
            {
                var direction = featureGroup.AddDataset("/Direction", new float[] { this.Direction.Value });
                direction.AddAttribute("Unit", "rad");
            }
            if (this.EquivalentCircularDiameter.HasValue)
            {
                var equivalentCircularDiameter = featureGroup.AddDataset("/Equivalent Circular Diameter", new float[] { this.EquivalentCircularDiameter.Value });
                equivalentCircularDiameter.AddAttribute("Unit", "um");
            }
            if (this.Length.HasValue)
            {
                var length = featureGroup.AddDataset("/Length", new float[] { this.Length.Value });
                length.AddAttribute("Unit", "um");
            }
            if (this.Perimeter.HasValue)
            {
                var perimeter = featureGroup.AddDataset("/Perimeter", new float[] { this.Perimeter.Value });
                perimeter.AddAttribute("Unit", "um");
            }
            if (this.Shape.HasValue)
            {
                var shape = featureGroup.AddDataset("/Shape", new float[] { this.Shape.Value });
            }
            if (this.GrayLevelMean.HasValue)
            {
                var grayLevelMean = featureGroup.AddDataset("/Gray Level Mean", new float[] { this.GrayLevelMean.Value });
            }

            return featureGroup;
        }



        /// <summary>
        /// Returns a single feature from the given HDF5 dataset. This simple class is not heavy enough to need lazy evaluation
        /// </summary>
        /// <param name="hdf5FileId">HDF5 File handle</param>
        /// <param name="parentGroupName">the name of the parent group that contains the Feature group</param>
        /// <param name="allDatasets">Because all of the optional datasets are null for the AZtecHKL phase features,
        /// just the PhaseIndex, Class and Subclasses will be populated. To populate all of the datasets for the 
        /// AZtecCrystal2.1 phase features, allDatasets needs to be true</param>
        /// <returns></returns>
        internal static EdsFeature Read(long hdf5FileId, String parentGroupName, Boolean allDatasets)
        {
            var featureGroupName = parentGroupName + "/Feature";

            // A missing Feature group yields null, not an empty feature.
            if (!HDF5Group.Exists(hdf5FileId, featureGroupName))
            {
                return null;
            }

            EdsFeature feature = new EdsFeature();
            // Each optional dataset that is absent or fails to read leaves its property null, so
            // the feature round-trips what PopulateHDF5Group wrote.
            Int32[] iValues = new Int32[1];
            var phaseIndexDataset = new HDF5Dataset("/Phase Index", iValues);
            if (phaseIndexDataset.Read(hdf5FileId, featureGroupName))
            {
                feature.PhaseIndex = iValues[0];
            }

            String[] sValues = new String[1];
            var classDataset = new HDF5Dataset("/Class", sValues);
            if (classDataset.Read(hdf5FileId, featureGroupName) && !String.IsNullOrEmpty(sValues[0]))
            {
                feature.Class = sValues[0];
            }

            // get the dimensions of the subclasses dataset
            UInt64 subclassCount;
            UInt64 dimensionTwoCount;
            // The subclass count is taken from the first dimension of the dataset; a missing or
            // empty dataset leaves Subclasses null.
            if (HDF5Dataset.GetDataDimensions(hdf5FileId, featureGroupName + "/Subclasses", out subclassCount, out dimensionTwoCount) > 0
                && subclassCount > 0)
            {
                sValues = new String[subclassCount];
                var subclassesDataset = new HDF5Dataset("/Subclasses", sValues);
                if (subclassesDataset.Read(hdf5FileId, featureGroupName))
                {
                    feature.Subclasses = new String[subclassCount];
                    Array.Copy(sValues, feature.Subclasses, sValues.Length);
                }
            }

            // done if we don't want all of the datasets
            if (!allDatasets)
            {
                return feature;
            }

            // A single one-element buffer is reused for every float dataset. This works only
            // because each value is copied out right after its read succeeds.
            Single[] fValues = new Single[1];
            var areaDataset = new HDF5Dataset("/Area", fValues);
            if (areaDataset.Read(hdf5FileId, featureGroupName))
            {
                feature.Area = fValues[0];
            }

            var aspectRatioDataset = new HDF5Dataset("/Aspect Ratio", fValues);
            if (aspectRatioDataset.Read(hdf5FileId, featureGroupName))
            {
                feature.AspectRatio = fValues[0];
            }

            var breadthDataset = new HDF5Dataset("/Breadth", fValues);
            if (breadthDataset.Read(hdf5FileId, featureGroupName))
            {
                feature.Breadth = fValues[0];
            }

            var directionDataset = new HDF5Dataset("/Direction", fValues);
            if (directionDataset.Read(hdf5FileId, featureGroupName))
            {
                feature.Direction = fValues[0];
            }

            var equivalentCircularDiameterDataset = new HDF5Dataset("/Equivalent Circular Diameter", fValues);
            if (equivalentCircularDiameterDataset.Read(hdf5FileId, featureGroupName))
            {
                feature.EquivalentCircularDiameter = fValues[0];
            }

            var lengthDataset = new HDF5Dataset("/Length", fValues);
            if (lengthDataset.Read(hdf5FileId, featureGroupName))
            {
                feature.Length = fValues[0];
            }

            var perimeterDataset = new HDF5Dataset("/Perimeter", fValues);
            if (perimeterDataset.Read(hdf5FileId, featureGroupName))
            {
                feature.Perimeter = fValues[0];
            }

            var shapeDataset = new HDF5Dataset("/Shape", fValues);
            if (shapeDataset.Read(hdf5FileId, featureGroupName))
            {
                feature.Shape = fValues[0];
            }

            var grayLevelMeanDataset = new HDF5Dataset("/Gray Level Mean", fValues);
            if (grayLevelMeanDataset.Read(hdf5FileId, featureGroupName))
            {
                feature.GrayLevelMean = fValues[0];
            }

            return feature;
        }
    }
}
