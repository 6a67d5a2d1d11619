/*
 * Reads a tagged WIP/WID data file into an array of LoadObject entries, from either a stream or a
 * file name. The file header is checked first, then each numbered data entry is dispatched by its
 * stored class name to a loader that builds a bitmap, float image, graph, transformation or
 * interpretation object. A second pass, bindLinks, resolves the integer IDs held by bitmaps,
 * images and graphs into references to the loaded transformation and interpretation objects, and
 * returns only the linked data objects plus any error entries. With aDelayLoad set, pixel and
 * graph data is left in loaders instead of being read into memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.Persistence.WipFileWriter;

namespace ElvoTra.Base.Persistence.WipFileReader
{
    public static class WipDataLoader
    {
        /// <summary>
        /// The reader is declared with using, so it is disposed when this method returns, after
        /// every object has been built and linked.
        /// </summary>
        public static LoadObject[] Load(System.IO.Stream aStream, bool aDelayLoad = false)
        {
            using var reader = new TagFileReader(aStream);
            return read(reader, aDelayLoad);
        }

        public static LoadObject[] Load(string aFileName, bool aDelayLoad = false)
        {
            using var reader = new TagFileReader(aFileName, true);
            return read(reader, aDelayLoad);
        }

        /// <summary>
        /// The entry count comes from "NumberOfData" under the "Data" tag, and indices 0 to count-1
        /// are loaded in order; entries for which loadDataObject returns null go through NotNull
        /// before linking, so the result can be shorter than count.
        /// </summary>
        private static LoadObject[] read(TagFileReader aReader, bool aDelayLoad)
        {
            throwIfWrongWIPFileContent(aReader);

            var dataRootTag = aReader.RootTag["Data"];
            int count = dataRootTag.ReadValue<int>("NumberOfData");

            return bindLinks(Enumerable.Range(0, count).Select(i =>
                loadDataObject(i, dataRootTag, aDelayLoad)).NotNull().ToArray());
        }

        /// <summary>
        /// Three checks run in order, and the first failure throws TagFileReadException:
        /// identification, root tag name, then format version. An identification of "WIT_PRCT" gets
        /// a message asking the user to re-save rather than the generic one.
        /// </summary>
        private static void throwIfWrongWIPFileContent(TagFileReader r)
        {
            if (r.Identification != "WIT_PR06" && r.Identification != "WIT_DA06")
            {
                string message = "Wrong Identification - Make sure this is a correct WIP/WID File";

                if (r.Identification == "WIT_PRCT")
                {
                    message = "WIP File Version is too old (< 6). Please save with current software first.";
                }

                throw new TagFileReadException(message);
            }

            if (r.RootTag.FullTagName != "ElvoTra Project" && r.RootTag.FullTagName != "ElvoTra Data")
            {
                throw new TagFileReadException("Wrong Root Tag Name");
            }

            // Version 7 or higher is accepted; a file whose "Version" reads 6 passes the
            // identification check above but is rejected here.
            var lowestSupportedVersion = 7;
            if (r.RootTag.ReadValue<int>("Version") < lowestSupportedVersion)
            {
                throw new TagFileReadException("WIP File Version is too old (< 7). Please save with current software first.");
            }
        }

        /// <summary>
        /// Only bitmaps, images, graphs and error entries (null ObjectBase) are copied to the
        /// result; transformation and interpretation objects are used as lookup targets through
        /// loadedObjects and then left out of the returned array.
        /// </summary>
        private static LoadObject[] bindLinks(LoadObject[] aObjects)
        {
            var objects = new List<LoadObject>();
            // Error entries carry no object, so they are excluded from the lookup array that the
            // createLinked methods search by type and ID.
            var loadedObjects = aObjects.Select(x => x.ObjectBase).NotNull().ToArray();

            foreach (var loadObject in aObjects)
            {
                if (loadObject.ObjectBase is TDImage image)
                {
                    var linkedImage = createLinkedImage(loadedObjects, image);
                    // The with expression builds a new LoadObject that keeps the other members of
                    // the entry and replaces only the object with its linked clone.
                    objects.Add(loadObject with { ObjectBase = linkedImage });
                }
                else if (loadObject.ObjectBase is TDBitmap bitmap)
                {
                    var linkedBitmap = createLinkedBitmap(loadedObjects, bitmap);
                    objects.Add(loadObject with { ObjectBase = linkedBitmap });
                }
                else if (loadObject.ObjectBase is TDGraph graph)
                {
                    var linkedGraph = createLinkedGraph(loadedObjects, graph);
                    objects.Add(loadObject with { ObjectBase = linkedGraph });
                }
                else if (loadObject.ObjectBase == null)
                {
                    objects.Add(loadObject);
                }
            }

            return objects.ToArray();
        }

        /// <summary>
        /// An ID of 0 means no link, so the lookup is skipped and SpaceTrans is set to null; the
        /// link is written onto a clone, leaving the object held in aObjects unchanged.
        /// </summary>
        private static TDBitmap createLinkedBitmap(ObjectBase[] aObjects, TDBitmap aBitmap)
        {
            TDSpaceTransformation? linkedSpaceTransformation = null;

            if (aBitmap.SpaceTransID != 0)
            {
                linkedSpaceTransformation = aObjects
                    .OfType<TDSpaceTransformation>()
                    .FirstOrNull(x => x.ID == aBitmap.SpaceTransID);
            }

            var linkedBitmap = (TDBitmap)aBitmap.Clone();
            linkedBitmap.SpaceTrans = linkedSpaceTransformation;

            return linkedBitmap;
        }
        /// <summary>
        /// Same scheme as createLinkedBitmap, with a second independent lookup for the Z
        /// interpretation; each ID of 0 leaves its property null.
        /// </summary>
        private static TDImage createLinkedImage(ObjectBase[] aObjects, TDImage aImage)
        {
            TDSpaceTransformation? linkedSpaceTransformation = null;
            TDZInterpretation? linkedZInterpretation = null;

            if (aImage.SpaceTransID != 0)
            {
                linkedSpaceTransformation = aObjects
                    .OfType<TDSpaceTransformation>()
                    .FirstOrNull(x => x.ID == aImage.SpaceTransID);
            }

            if (aImage.ZInterpretationID != 0)
            {
                linkedZInterpretation = aObjects
                                    .OfType<TDZInterpretation>()
                    .FirstOrNull(x => x.ID == aImage.ZInterpretationID);
            }

            var linkedImage = (TDImage)aImage.Clone();
            linkedImage.ZInterpretation = linkedZInterpretation;
            linkedImage.SpaceTrans = linkedSpaceTransformation;

            return linkedImage;
        }

        /// <summary>
        /// Five links are resolved, each by the type expected for its property and skipped when its
        /// ID is 0.
        /// </summary>
        private static TDGraph createLinkedGraph(ObjectBase[] aObjects, TDGraph aGraph)
        {
            TDSpaceTransformation? linkedSpaceTransformation = null;
            TDZInterpretation? linkedZInterpretation = null;
            TDSpectralInterpretation? linkedSpectralInterpretation = null;

            TDSpectralTransformation? linkedSpectralTransformation = null;
            TDSpaceTransformation? linkedSpaceXTransformation = null;

            if (aGraph.SpaceTransID != 0)
            {
                linkedSpaceTransformation = aObjects
                    .OfType<TDSpaceTransformation>()
                    .FirstOrNull(x => x.ID == aGraph.SpaceTransID);
            }

            // XTransID is looked up twice, once among spectral transformations and once among
            // space transformations, and both results are stored, so the graph's X axis can be
            // bound to either kind of object with that ID.
            if (aGraph.XTransID != 0)
            {
                linkedSpectralTransformation = aObjects
                    .OfType<TDSpectralTransformation>()
                    .FirstOrNull(x => x.ID == aGraph.XTransID);

                linkedSpaceXTransformation = aObjects
                    .OfType<TDSpaceTransformation>()
                    .FirstOrNull(x => x.ID == aGraph.XTransID);
            }

            if (aGraph.XInterpretationID != 0)
            {
                linkedSpectralInterpretation = aObjects
                                    .OfType<TDSpectralInterpretation>()
                    .FirstOrNull(x => x.ID == aGraph.XInterpretationID);
            }

            if (aGraph.ZInterpretationID != 0)
            {
                linkedZInterpretation = aObjects
                    .OfType<TDZInterpretation>()
                    .FirstOrNull(x => x.ID == aGraph.ZInterpretationID);
            }

            var linkedGraph = (TDGraph)aGraph.Clone();
            linkedGraph.ZInterpretation = linkedZInterpretation;
            linkedGraph.SpaceTrans = linkedSpaceTransformation;
            linkedGraph.SpectralXInt = linkedSpectralInterpretation;
            linkedGraph.SpectralXTrans = linkedSpectralTransformation;
            linkedGraph.SpaceXTrans = linkedSpaceXTransformation;

            return linkedGraph;
        }

        /// <summary>
        /// Each entry lives under two sibling tags keyed by index, e.g. index 3 reads its class
        /// name from "DataClassName 3" and its content from "Data 3".
        /// </summary>
        private static LoadObject? loadDataObject(int aIndex, TagInfo aAllDataRootTag, bool aDelayLoad)
        {
            var tagDataClassName = "DataClassName " + aIndex.ToString();
            var dataClassName = aAllDataRootTag.ReadString(tagDataClassName, null);

            var tagData = "Data " + aIndex.ToString();
            var dataRootTag = aAllDataRootTag[tagData];

            // Only ElvoTraTagObjectNotSupportedException is turned into an entry; it yields a
            // LoadObject with no object and a message such as "Caption: text", so one unsupported
            // object does not stop the whole file. Any other exception propagates out of Load.
            try
            {
                var aObject = loadObject(aDelayLoad, dataClassName, dataRootTag);

                // A null here comes from an unknown class name or from loadSpaceTransformation
                // declining the entry, and the entry is then dropped from the result.
                if (aObject == null)
                {
                    return null;
                }

                return new LoadObject(aObject, null);
            }
            catch (ElvoTraTagObjectNotSupportedException ex)
            {
                var tData = loadTData(dataRootTag);
                return new LoadObject(null, $"{tData.Caption}: {ex.Message}");
            }
        }

        /// <summary>
        /// The class name string selects the loader; names not listed fall to the default arm and
        /// give null, so unknown kinds are skipped silently.
        /// </summary>
        private static ObjectBase? loadObject(bool aDelayLoad, string aDataClassName, TagInfo aDataRootTag) => aDataClassName switch
        {
            "TDBitmap" => loadBitmap(aDataRootTag, aDelayLoad),
            "TDImage" => loadFloatImage(aDataRootTag, aDelayLoad),
            "TDGraph" => loadGraph(aDataRootTag, aDelayLoad),
            "TDSpaceTransformation" => loadSpaceTransformation(aDataRootTag),
            "TDSpectralTransformation" => loadSpectralTransformation(aDataRootTag),
            "TDSpectralInterpretation" => loadSpectralInterpretation(aDataRootTag),
            "TDZInterpretation" => loadZInterpretation(aDataRootTag),
            _ => null
        };

        /// <summary>
        /// Bitmaps are stored as 4 bytes per pixel, so a 640 x 480 bitmap must have a "Data" block
        /// of 640 * 480 * 4 = 1,228,800 bytes, otherwise loading throws.
        /// </summary>
        private static TDBitmap loadBitmap(TagInfo aTag, bool aDelayLoad)
        {
            var tdata = loadTData(aTag);
            var bitmapTag = aTag["TDBitmap"];
            var sizeX = bitmapTag.ReadValue<int>("SizeX");
            var sizeY = bitmapTag.ReadValue<int>("SizeY");
            var spatialTransformationId = bitmapTag.ReadValue<int>("SpaceTransformationID");

            var dataTag = bitmapTag["BitmapData"];

            var imageSizePixel = new ImageSizePixel(sizeX, sizeY);
            var dataInfo = dataTag.GetStreamAndRangeOfTag<byte>("Data");

            var sizeInBytes = dataFieldSize(sizeX, sizeY, 4);

            if (dataInfo.Length != sizeInBytes)
            {
                throw new TagFileReadException("Wrong Data Field Size: " + dataInfo.Length + ", expecting " + sizeInBytes);
            }

            var bitmapLoader = new WIPBitmapDataLoader(dataInfo);

            if (aDelayLoad)
            {
                // In delayed mode the loader, which holds the stream range of the pixel data, is
                // kept instead of the pixels, which are then read later from it.
                return new TDBitmapWithoutData(
                    tdata.ID, tdata.Caption, imageSizePixel,
                    bitmapLoader, spatialTransformationId);
            }

            // The count passed is in pixels, not bytes; checked makes an int overflow of sizeX *
            // sizeY throw OverflowException instead of wrapping.
            var data = bitmapLoader.LoadRGB(0, checked(sizeX * sizeY));

            return new TDBitmapWithData(
                tdata.ID, tdata.Caption, imageSizePixel,
                data, spatialTransformationId);
        }

        /// <summary>
        /// The "ImageDataIsInverted" flag must be true or the image is rejected with its ID and
        /// caption in the message.
        /// </summary>
        private static TDImage loadFloatImage(TagInfo aTag, bool aDelayLoad)
        {
            var tdata = loadTData(aTag);
            var imageTag = aTag["TDImage"];

            if (!imageTag.ReadValue<bool>("ImageDataIsInverted"))
            {
                throw new TagFileReadException("Image DataField not inverted, ID = " + tdata.ID + ", Caption = " + tdata.Caption);
            }

            var sizeX = imageTag.ReadValue<int>("SizeX");
            var sizeY = imageTag.ReadValue<int>("SizeY");
            var positionTransformationID = imageTag.ReadValue<int>("PositionTransformationID");
            var zInterpretationID = imageTag.ReadValue<int>("ZInterpretationID");
            var lineValid = imageTag.ReadValueArray<bool>("LineValid");

            var dataTag = imageTag["ImageData"];
            // The stored integer is cast to TDataFieldKind, and the bytes per element derived from
            // it set the expected block size, e.g. a 100 x 50 image with 4-byte elements needs
            // 20,000 bytes.
            var dataKind = (TDataFieldKind)dataTag.ReadValue<int>("DataType");
            var imageSize = new ImageSizePixel(sizeX, sizeY);
            var dataInfo = dataTag.GetStreamAndRangeOfTag<byte>("Data");
            var sizeInBytes = TDataField.DataFieldKindToSize(dataKind);
            var sizeTotal = dataFieldSize(sizeX, sizeY, sizeInBytes);

            if (dataInfo.Length != sizeTotal)
            {
                throw new TagFileReadException("Wrong Data Field Size: " + dataInfo.Length + ", expecting " + sizeTotal);
            }

            var dataLoader = new WIPFloatDataLoader(dataInfo, dataKind);

            if (aDelayLoad)
            {
                return new TDImageWithoutData(
                    tdata.ID, tdata.Caption, imageSize,
                    dataLoader, lineValid, positionTransformationID, zInterpretationID);
            }

            var data = dataLoader.Load(0L, checked(sizeX * sizeY));

            return new TDImageWithData(
                tdata.ID, tdata.Caption, imageSize,
                data, lineValid, positionTransformationID, zInterpretationID);
        }

        /// <summary>
        /// Works like loadFloatImage, with a third dimension: each of the sizeX * sizeY positions
        /// holds sizeGraph values, so 100 x 50 x 1024 values of 4 bytes need 20,480,000 bytes.
        /// </summary>
        private static ObjectBase loadGraph(TagInfo aTag, bool aDelayLoad)
        {
            var tdata = loadTData(aTag);
            var graphTag = aTag["TDGraph"];

            // The flag name differs from the image tag ("DataFieldInverted"), but the rule is the
            // same: graphs whose data field is not inverted are rejected.
            if (!graphTag.ReadValue<bool>("DataFieldInverted"))
            {
                throw new TagFileReadException("Graph DataField not inverted, ID = " + tdata.ID + ", Caption = " + tdata.Caption);
            }

            var sizeX = graphTag.ReadValue<int>("SizeX");
            var sizeY = graphTag.ReadValue<int>("SizeY");
            var sizeGraph = graphTag.ReadValue<int>("SizeGraph");
            var positionTransformationID = graphTag.ReadValue<int>("SpaceTransformationID");
            var xTransformationID = graphTag.ReadValue<int>("XTransformationID");
            var zInterpretationID = graphTag.ReadValue<int>("ZInterpretationID");
            var xInterpretationID = graphTag.ReadValue<int>("XInterpretationID");
            var lineValid = graphTag.ReadValueArray<bool>("LineValid");

            var dataTag = graphTag["GraphData"];
            var dataKind = (TDataFieldKind)dataTag.ReadValue<int>("DataType");
            var imageSize = new ImageSizePixel(sizeX, sizeY);
            var dataInfo = dataTag.GetStreamAndRangeOfTag<byte>("Data");
            var sizeInBytes = TDataField.DataFieldKindToSize(dataKind);
            var sizeTotal = dataFieldSize(sizeX, sizeY, sizeGraph, sizeInBytes);

            if (dataInfo.Length != sizeTotal)
            {
                throw new TagFileReadException("Wrong Data Field Size: " + dataInfo.Length + ", expecting " + sizeTotal);
            }

            var dataLoader = new WIPFloatDataLoader(dataInfo, dataKind);

            if (aDelayLoad)
            {
                return new TDGraphWithoutData(
                    tdata.ID, tdata.Caption, imageSize, sizeGraph,
                    dataLoader, lineValid, positionTransformationID, xTransformationID, zInterpretationID, xInterpretationID);
            }

            // The element count is sizeX * sizeY * sizeGraph computed in int under checked,
            // separate from the long byte total checked above.
            var data = dataLoader.Load(0L, checked(sizeX * sizeY * sizeGraph));

            return new TDGraphWithData(
                tdata.ID, tdata.Caption, imageSize, sizeGraph,
                data, lineValid, positionTransformationID, xTransformationID, zInterpretationID, xInterpretationID);
        }

        /// <summary>
        /// Multiplies all factors into a long, starting from 1; any negative factor throws, and a
        /// zero factor gives 0. Overflow of the long product is caught and rethrown as
        /// TagFileReadException so callers see one exception type for bad sizes.
        /// </summary>
        private static long dataFieldSize(params int[] aFactors)
        {
            long total = 1;
            foreach (var factor in aFactors)
            {
                if (factor < 0)
                {
                    throw new TagFileReadException("Wrong Data Field Dimension: " + factor);
                }

                try
                {
                    total = checked(total * factor);
                }
                catch (OverflowException)
                {
                    throw new TagFileReadException("Data Field Size too large");
                }
            }

            return total;
        }

        /// <summary>
        /// The unit string decides the kind: exactly "µm" gives Microns, and any other value,
        /// including null, gives FourierInvertedMicrons.
        /// </summary>
        private static TDSpaceTransformation? loadSpaceTransformation(TagInfo aTag)
        {
            var tdata = loadTData(aTag);

            var standardUnit = aTag["TDTransformation"].ReadString("StandardUnit", null);
            TDSpaceTransformationKind spaceKind;
            if (standardUnit == "µm")
            {
                spaceKind = TDSpaceTransformationKind.Microns;
            }
            else
            {
                spaceKind = TDSpaceTransformationKind.FourierInvertedMicrons;
            }

            var spaceTag = aTag["TDSpaceTransformation"];

            // When "LineInformationValid" is true no object is built and null is returned, which
            // makes loadDataObject drop this entry, so any ID referring to it resolves to no link.
            if (spaceTag["ViewPort3D"].ReadValue<bool>("LineInformationValid"))
            {
                return null;
            }

            var viewPort3D = spaceTag["ViewPort3D"];
            var modelOrigin = viewPort3D.ReadValueArray<double>("ModelOrigin");
            var worldOrigin = viewPort3D.ReadValueArray<double>("WorldOrigin");
            var scaleFactor = viewPort3D.ReadValueArray<double>("Scale");
            var rotation = viewPort3D.ReadValueArray<double>("Rotation");

            // Metadata is optional; when loadTData found none, the parameter string passed is
            // null.
            return new TDSpaceTransformation(tdata.ID, tdata.Caption, tdata.MetaData?.PortableCSString, spaceKind, modelOrigin, worldOrigin, scaleFactor, rotation);
        }

        /// <summary>
        /// The transformation type is read as an int and cast to the private enum, so the stored
        /// numbers must match its declaration order.
        /// </summary>
        private static TDSpectralTransformation loadSpectralTransformation(TagInfo aTag)
        {
            var tdata = loadTData(aTag);
            var spectralTransformationTag = aTag["TDSpectralTransformation"];

            var spectralTransformationType = (TSpectralTransformationType)spectralTransformationTag.ReadValue<int>("SpectralTransformationType");

            // sttActon throws the not-supported exception, which loadDataObject turns into an
            // error entry carrying the caption.
            if (spectralTransformationType == TSpectralTransformationType.sttActon)
            {
                throw new ElvoTraTagObjectNotSupportedException("Spectral Transformation sttActon not supported");
            }

            double? freePolynomStartBin = null;
            double? freePolynomStopBin = null;
            var polynomTagMane = "Polynom";
            // Free polynomials keep their coefficients under "FreePolynom" and add start and stop
            // bins; every other type reads "Polynom" and passes null bins.
            if (spectralTransformationType == TSpectralTransformationType.sttFreePolynom)
            {
                polynomTagMane = "FreePolynom";
                freePolynomStartBin = spectralTransformationTag.ReadValue<double>("FreePolynomStartBin");
                freePolynomStopBin = spectralTransformationTag.ReadValue<double>("FreePolynomStopBin");
            }
            var polynom = spectralTransformationTag.ReadValueArray<double>(polynomTagMane);

            return new TDSpectralTransformation(tdata.ID, tdata.Caption, polynom,
                freePolynomStartBin, freePolynomStopBin);
        }

        private static TDZInterpretation loadZInterpretation(TagInfo aTag)
        {
            var tdata = loadTData(aTag);
            var zInterpretationName = aTag["TDZInterpretation"].ReadString("UnitName", null);

            return new TDZInterpretation(tdata.ID, tdata.Caption, zInterpretationName);
        }

        private static TDSpectralInterpretation loadSpectralInterpretation(TagInfo aTag)
        {
            var tdata = loadTData(aTag);

            var excitationWaveLength = aTag["TDSpectralInterpretation"].ReadValue<double>("ExcitationWaveLength");

            return new TDSpectralInterpretation(tdata.ID, tdata.Caption, excitationWaveLength);
        }

        /// <summary>
        /// Every object kind shares this "TData" subtag for ID, caption and optional metadata; the
        /// ID is what the linking pass matches against.
        /// </summary>
        private static TData loadTData(TagInfo aDataRootTag)
        {
            var tdataTag = aDataRootTag["TData"];
            var id = tdataTag.ReadValue<int>("ID");
            var caption = tdataTag.ReadString("Caption", null);
            var metaData = loadMetaData(tdataTag);

            return new TData(id, caption, metaData);
        }

        /// <summary>
        /// Returns null unless both the "MetaData" subtag and its "PortableCS" subtag exist; only
        /// the "Parameters" string is kept.
        /// </summary>
        private static MetaData? loadMetaData(TagInfo aTDataTag)
        {
            MetaData? metaData = null;
            var metaDataTag = aTDataTag.TryGetSubtag("MetaData");

            if (metaDataTag != null)
            {
                var portableCsTag = metaDataTag.TryGetSubtag("PortableCS");

                if (portableCsTag != null)
                {
                    metaData = new MetaData(portableCsTag.ReadString("Parameters", null));
                }
            }

            return metaData;
        }

        /// <summary>
        /// Member order fixes the values 0, 1 and 2 that are compared against the integer read from
        /// the file, so reordering members would change which type a file maps to.
        /// </summary>
        private enum TSpectralTransformationType
        {
            sttPolynom,
            sttActon,
            sttFreePolynom
        }
    }

    /// <summary>
    /// Thrown while reading an entry whose content cannot be represented; loadDataObject catches it
    /// and records a per-entry message instead of failing the load.
    /// </summary>
    internal class ElvoTraTagObjectNotSupportedException : Exception
    {
        public ElvoTraTagObjectNotSupportedException(string message) : base(message)
        {
        }
    }
}
