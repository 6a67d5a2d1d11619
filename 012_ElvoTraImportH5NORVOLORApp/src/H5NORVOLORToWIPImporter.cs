/*
 * Reads every acquisition of an H5 file and writes its EDS maps, electron images and layered
 * images into an open WIP writer. Import opens the file read-only and selects each acquisition
 * index in turn on the shared file object. For each acquisition it calls the three loaders, and
 * each loader returns early when its group or header is absent. A loader that writes data first
 * registers a space transformation, built by createSpaceTrans from the header's cell counts and
 * step sizes, and tags its images or bitmaps with the returned id. Float images carry the caller's
 * Z interpretation id. Bitmaps pack three color bytes into an int, with the first component in the
 * lowest byte.
 */
using System;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence.WipFileWriter;
using NORVOLOR.Interop.HDF.H5NORVOLOR;

namespace ElvoTra.ImportH5NORVOLORApp
{
    public static class H5NORVOLORToWIPImporter
    {
        /// <summary>
        /// The caller owns aWIP and keeps it open; aZIntID is passed unchanged to every float image
        /// that this file produces.
        /// </summary>
        public static void Import(WipFileWriter aWIP, string aH5File, int aZIntID)
        {
            using (var file = new H5NORVOLORFile(aH5File, FileOperationType.ReadOnly))
            {
                foreach (var acqIndex in file.AcquisitionIndices)
                {
                    // The loaders read through the file object, so the index must be set before
                    // they run; every acquisition gets its own space transformations in the WIP.
                    file.CurrentAcquisitionIndex = acqIndex;

                    //Maps
                    loadEDSMaps(aWIP, aZIntID, file);

                    //Electron Images
                    loadElectronImages(aWIP, aZIntID, file);

                    //Layered Images
                    loadLayeredImages(aWIP, file);
                }
            }
        }

        private static void loadEDSMaps(WipFileWriter aWIP, int aZIntID, H5NORVOLORFile aFile)
        {
            if (!aFile.IsEdsGroupPresent())
                return;

            // A present group can still yield a null header, which skips all EDS maps for this
            // acquisition.
            var edsHeader = aFile.ReadEdsHeader();
            if (edsHeader == null)
                return;

            int sizeX = edsHeader.XCells;
            int sizeY = edsHeader.YCells;
            float stepX = edsHeader.XStep;
            float stepY = edsHeader.YStep;
            // All maps of this group share this grid; with 200 x 150 cells, each map is read and
            // converted as 30000 pixels.
            var numPixels = sizeX * sizeY;

            // Asks the file for maps of every EdsDataType value and keeps only the types that
            // returned a non-null collection, which may still be empty.
            var types = (from x in ((EdsDataType[])Enum.GetValues(typeof(EdsDataType)))
                         select new { Type = x, Maps = aFile.ReadEdsMap(x, numPixels) })
                        .Where(x => x.Maps != null).ToArray();
            // Stays 0 when no type yielded any map; the loops below then add nothing, so no unused
            // transformation is written.
            int spaceTransId = 0;
            if (types.SelectMany(x => x.Maps).Any())
            {
                var psa = createSpaceTrans(sizeX, sizeY, stepX, stepY);
                spaceTransId = aWIP.AddSpaceTransformation("Space Transformation", psa);
            }

            foreach (var typeMaps in types)
            {
                foreach (var map in typeMaps.Maps)
                {
                    // The type is part of the name, so maps with the same element name under
                    // different types get different names.
                    var name = "EDS " + typeMaps.Type.ToString() + " " + map.Name.Replace("Î±", "alpha"); //I know it's UTF8
                    // Each map is written twice: here as the raw float values with the Z
                    // interpretation, and below as a colored bitmap under the same name and
                    // transformation.
                    var image = new ElvoTraImageObject(name, map.Data, sizeX, sizeY, spaceTransId, aZIntID);
                    aWIP.AddImage(image);

                    var bitmapData = new int[numPixels];
                    // map.Data must hold at least numPixels values, or this loop throws
                    // IndexOutOfRangeException.
                    for (int i = 0; i < numPixels; i++)
                        bitmapData[i] = convertColorEdsMap(map.Data[i], map);
                    var bitmap = new ElvoTraBitmapObject(name, bitmapData, sizeX, sizeY, spaceTransId);
                    aWIP.AddBitmap(bitmap);
                }
            }
        }

        /// <summary>
        /// Linearly maps aValue from the map's value range onto its color range, channel by
        /// channel. Example: LowerValue 0, UpperValue 100 and value 25 give fraction 0.25; with
        /// lower red 0 and upper red 200, the red byte is 0 + 0.25 * 200 = 50. The bytes are packed
        /// as red | green &lt;&lt; 8 | blue &lt;&lt; 16, so red 50 alone gives 50 and blue 50 alone
        /// gives 3276800.
        /// </summary>
        private static int convertColorEdsMap(float aValue, EdsMapElement aMap)
        {
            var intervall = aMap.UpperValue - aMap.LowerValue;
            var fraction = (aValue - aMap.LowerValue) / intervall;

            var lowerColorRed = aMap.LowerColor[0];
            var lowerColorGreen = aMap.LowerColor[1];
            var lowerColorBlue = aMap.LowerColor[2];
            var upperColorRed = aMap.UpperColor[0];
            var upperColorGreen = aMap.UpperColor[1];
            var upperColorBlue = aMap.UpperColor[2];

            var pixelRed = (byte)(lowerColorRed + fraction * (upperColorRed - lowerColorRed));
            var pixelGreen = (byte)(lowerColorGreen + fraction * (upperColorGreen - lowerColorGreen));
            var pixelBlue = (byte)(lowerColorBlue + fraction * (upperColorBlue - lowerColorBlue));

            return pixelRed | pixelGreen << 8 | pixelBlue << 16;
        }

        /// <summary>
        /// Builds the viewport shared by one group's images. The steps become the X and Y scale,
        /// with the Y step negated to flip the Y direction. Pixel (aSizeX / 2, aSizeY / 2) is
        /// paired with real position (0, 0, 0). Integer division rounds odd sizes down, so 101
        /// cells give pixel 50.
        /// </summary>
        private static ElvoTraViewPort3D createSpaceTrans(int aSizeX, int aSizeY, double aStepX, double aStepY)
        {
            return new ElvoTraViewPort3D(new Scale3D(aStepX, -aStepY, 1), RotationAngles.FromDegrees(0, 0, 0), new PixelPositionXYZ(aSizeX / 2, aSizeY / 2, 0), new RealPositionXYZ(0, 0, 0));
        }

        /// <summary>
        /// Follows the same steps as loadEDSMaps for the electron image group. The difference is
        /// that source arrays can be of any numeric type, so they are converted to float first, and
        /// no bitmap is written.
        /// </summary>
        private static void loadElectronImages(WipFileWriter aWIP, int aZIntID, H5NORVOLORFile aFile)
        {
            if (!aFile.IsElectronImageGroupPresent())
                return;

            var electronImageHeader = aFile.ReadElectronImageHeader();
            if (electronImageHeader == null)
                return;

            int sizeX = electronImageHeader.XCells;
            int sizeY = electronImageHeader.YCells;
            float stepX = electronImageHeader.XStep;
            float stepY = electronImageHeader.YStep;
            var numPixels = sizeX * sizeY;

            var types = (from x in ((ElectronImageType[])Enum.GetValues(typeof(ElectronImageType)))
                         select new { Type = x, Maps = aFile.ReadElectronImages(x, (int)numPixels) })
                        .Where(x => x.Maps != null).ToArray();
            int spaceTransId = 0;
            if (types.SelectMany(x => x.Maps).Any())
            {
                var psa = createSpaceTrans(sizeX, sizeY, stepX, stepY);
                spaceTransId = aWIP.AddSpaceTransformation("Space Transformation", psa);
            }

            foreach (var typeMaps in types)
            {
                foreach (var map in typeMaps.Maps)
                {
                    var name = typeMaps.Type.ToString() + " " + map.Name.Replace("Î±", "alpha"); //I know it's UTF8
                    var floatImage = convertArrayToFloat((int)numPixels, map.Data);
                    var image = new ElvoTraImageObject(name, floatImage, sizeX, sizeY, spaceTransId, aZIntID);
                    // The Overlay category metadata is attached only to electron images, not to
                    // EDS maps.
                    aWIP.AddImage(image, new MetaDataBase[] { new MetaDataImageDataCategory(ImageDataCategory.Overlay) });
                }
            }
        }

        /// <summary>
        /// Converts any supported numeric element type to float. Only the first aNumPixels values
        /// are read, so the source must hold at least that many. 64-bit integers may lose
        /// precision, and doubles go through SafeDoubleToFloat. Any other type throws. The runtime
        /// lets an unsigned array pass as the signed one of its size, so the signed types are
        /// matched exactly.
        /// </summary>
        private static float[] convertArrayToFloat(int aNumPixels, Array aArray)
        {
            float[] floatImage = new float[aNumPixels];
            if (aArray is byte[] byteArray)
            {
                for (int i = 0; i < aNumPixels; i++)
                    floatImage[i] = byteArray[i];
            }
            else if (aArray is short[] shortArray && aArray.GetType() == typeof(short[]))
            {
                for (int i = 0; i < aNumPixels; i++)
                    floatImage[i] = shortArray[i];
            }
            else if (aArray is ushort[] ushortArray)
            {
                for (int i = 0; i < aNumPixels; i++)
                    floatImage[i] = ushortArray[i];
            }
            else if (aArray is int[] intArray && aArray.GetType() == typeof(int[]))
            {
                for (int i = 0; i < aNumPixels; i++)
                    floatImage[i] = intArray[i];
            }
            else if (aArray is uint[] uintArray)
            {
                for (int i = 0; i < aNumPixels; i++)
                    floatImage[i] = uintArray[i];
            }
            else if (aArray is long[] longArray && aArray.GetType() == typeof(long[]))
            {
                for (int i = 0; i < aNumPixels; i++)
                    floatImage[i] = longArray[i];
            }
            else if (aArray is ulong[] ulongArray)
            {
                for (int i = 0; i < aNumPixels; i++)
                    floatImage[i] = ulongArray[i];
            }
            else if (aArray is float[] floatArray)
            {
                for (int i = 0; i < aNumPixels; i++)
                    floatImage[i] = floatArray[i];
            }
            else if (aArray is double[] doubleArray)
            {
                for (int i = 0; i < aNumPixels; i++)
                    floatImage[i] = MathBasics.SafeDoubleToFloat(doubleArray[i]);
            }
            else
                throw new Exception("Unknown array type: " + aArray.GetType());

            return floatImage;
        }

        /// <summary>
        /// Layered images are looked up by name, and each one is loaded separately with its own
        /// header and space transformation.
        /// </summary>
        private static void loadLayeredImages(WipFileWriter aWIP, H5NORVOLORFile aFile)
        {
            if (!aFile.IsLayeredImageGroupPresent())
                return;

            var names = aFile.GetLayeredImagesNames();
            foreach (var name in names)
                loadLayeredImage(aWIP, aFile, name);
        }

        private static void loadLayeredImage(WipFileWriter aWIP, H5NORVOLORFile aFile, string aImageName)
        {
            // Header and data come from one read; if either is null, only this image is skipped
            // and the other names still load.
            aFile.ReadLayeredImage(aImageName, out var header, out var data);
            if (header == null || data == null)
                return;


            int sizeX = header.XCells;
            int sizeY = header.YCells;
            float stepX = header.XStep;
            float stepY = header.YStep;
            var numPixels = sizeX * sizeY;

            var rgbData = data.GetRGBData();

            // Unlike the other loaders, this adds a transformation for every image read here, one
            // per name.
            var psa = createSpaceTrans(sizeX, sizeY, stepX, stepY);
            var spaceTransId = aWIP.AddSpaceTransformation("Space Transformation", psa);

            var bitmapData = new int[numPixels];
            for (int i = 0; i < numPixels; i++)
                bitmapData[i] = (rgbData[i, 2] << 16) | (rgbData[i, 1] << 8) | rgbData[i, 0];
            var bitmap = new ElvoTraBitmapObject(aImageName, bitmapData, sizeX, sizeY, spaceTransId);
            aWIP.AddBitmap(bitmap);
        }
    }
}
