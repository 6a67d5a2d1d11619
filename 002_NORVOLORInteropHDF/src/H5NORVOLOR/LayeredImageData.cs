/*
 * Holds an n-by-3 byte RGB image together with parallel lists of layer names and weights, and
 * loads one from an HDF5 layered-image group. Read finds the Color dataset under the group's Data
 * subgroup, sizes its buffers from the dataset and attribute dimensions, fills them, and passes
 * them to the constructor. The constructor applies the same validation to file data as to
 * instances built by callers, and every failure surfaces as H5NORVOLORException.
 */
using NORVOLOR.Interop.HDF.HDF5;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
    // Contains the RGB 8-bit image, or byte[n x 3] array
    // Also contains a read-only collection of layer names/weights
    public class LayeredImageData
    {
        internal const int ExpectedNumberOfChannels = 3; // RGB image, do not change!
        readonly byte[,] rgbData;

        public LayeredImageData(byte[,] rgbData, ReadOnlyCollection<string> layerNames, ReadOnlyCollection<float> layerWeights)
        {
            ValidateLayeredImageData(rgbData, layerNames, layerWeights);

            this.rgbData = rgbData;
            LayerNames = layerNames;
            LayerWeights = layerWeights;
        }

        public ReadOnlyCollection<string> LayerNames { get; }
        public ReadOnlyCollection<float> LayerWeights { get; }

        /// <summary>
        /// Returns the instance's own array rather than a copy, so any change the caller makes
        /// alters this object's pixel data.
        /// </summary>
        public byte[,] GetRGBData()
        {
            return rgbData;
        }

        // Dataset validation on read
        internal static LayeredImageData Read(long h5LocId, string layeredImagePath)
        {
            // RGB Color
            string dataGroupPath = layeredImagePath + "/Data";
            string colorPath = dataGroupPath + "/Color";

            // Get sizes for RGB color
            if (HDF5Dataset.GetDataDimensions(h5LocId, colorPath, out var colorSize, out var numChannels) < 0)
                throw new H5NORVOLORException("Error reading layered image data", new ArgumentException("Failed to find " + colorPath));
            // The second dimension must be exactly 3; a dataset with, say, 4 channels is rejected
            // here, before any pixel data is read.
            if (numChannels != ExpectedNumberOfChannels)
                throw new H5NORVOLORException("Invalid layered image data for " + colorPath, new ArgumentException("RGB data is invalid"));

            // The buffer shape comes from the file, so a colorSize of 1024 gives byte[1024, 3], or
            // 3072 bytes.
            byte[,] rgbData = new byte[colorSize, numChannels];
            HDF5Group dataGroup = new HDF5Group("/Data", 0, 0, 0);
            dataGroup.Read(h5LocId, layeredImagePath);
            HDF5Dataset rgbColorDataset = new HDF5Dataset("/Color", rgbData);
            rgbColorDataset.Read(h5LocId, dataGroupPath);

            // Get attribute dimensions of Layer names
            if (HDF5Attribute.GetDataDimensions(h5LocId, colorPath, "Layers", out var layerNameLength, out var _) < 0)
                throw new H5NORVOLORException("Error reading layered image data", new ArgumentException("Failed to find layer attributes"));

            // Layer names come from the Layers attribute on the Color dataset, whose length sizes
            // the string array.
            string[] layers = new string[layerNameLength];
            HDF5Attribute layerAttribute = new HDF5Attribute("Layers", layers);
            layerAttribute.Read(h5LocId, colorPath);

            // Get attribute dimensions of Weights
            if (HDF5Attribute.GetDataDimensions(h5LocId, colorPath, "Weights", out var weightLength, out var _) < 0)
                throw new H5NORVOLORException("Error reading layered image data", new ArgumentException("Failed to find layer attributes"));
            float[] weights = new float[weightLength];
            HDF5Attribute weightAttribute = new HDF5Attribute("Weights", weights);
            weightAttribute.Read(h5LocId, colorPath);

            // Because the data goes through the constructor, the names-versus-weights count check
            // also applies to file data, so a file with 5 layers and 4 weights throws.
            return new LayeredImageData(rgbData, new ReadOnlyCollection<string>(layers), new ReadOnlyCollection<float>(weights));
        }

        static void ValidateLayeredImageData(byte[,] rgbData, ReadOnlyCollection<string> layerNames, ReadOnlyCollection<float> layerWeights)
        {
            if (rgbData == null)
                throw new H5NORVOLORException("Invalid RGB data", new ArgumentNullException("RGB data is null"));
            // Only the channel dimension is checked; the pixel count is not restricted and is not
            // tied to the number of layers.
            if (rgbData.GetLength(1) != ExpectedNumberOfChannels)
                throw new H5NORVOLORException("Invalid RGB data", new ArgumentException("Data has an incorrect number of channels"));
            if (layerNames == null)
                throw new H5NORVOLORException("Invalid layer names", new ArgumentNullException("Layer names is null"));
            if (layerWeights == null)
                throw new H5NORVOLORException("Invalid layer weights", new ArgumentNullException("Layer weights is null"));
            // Empty name and weight lists pass this check, since 0 equals 0.
            if (layerNames.Count != layerWeights.Count)
                throw new H5NORVOLORException("The number of layer names and weights do not match", new ArgumentException(string.Format("The number of layer names {0} and weights {1} must match", layerNames.Count, layerWeights.Count)));
        }
    }
}
