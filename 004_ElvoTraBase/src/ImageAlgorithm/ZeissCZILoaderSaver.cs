/*
 * Reads and writes Zeiss CZI images through the Zeiss.Micro image library. It converts between the
 * library's stage coordinates and the application's by negating Y, and it carries pixel size,
 * stage position, rotation and optional three-marker shuttle-and-find calibration. Saving builds
 * an ImageDocument with one sub-block per bitmap, each on its own channel index, and then writes
 * the file. Loading opens a document, reads the calibration and scaling metadata, and takes the
 * stage position at the image center. It then turns each sub-block into an OpenCV Mat with a
 * caption. Both public methods call ImageLib.Init first and ImageLib.UnInit in a finally block.
 */
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using Zeiss.Micro;
using Zeiss.Micro.Document;
using Zeiss.Micro.Imaging;
using Zeiss.Micro.Imaging.View;
using Zeiss.Micro.Metadata;
using ElvotraPortableCSPars = ElvoTra.Base.Persistence.WipFileReader.PortableCSParameters;

namespace ElvoTra.Base.ImageAlgorithm
{
    public static class ZeissCZILoaderSaver
    {
        #region Saving
        public static void Save(ZeissCZIBitmapSaveInfo aBitmapInfo)
        {
            // Init runs before any document is created, and the finally block calls UnInit even
            // when building or saving the document throws.
            ImageLib.Init();
            try
            {
                using (var document = new ImageDocument())
                {
                    // Both axes are flipped here, which matches the StageOrientation of X = -1 and
                    // Y = -1 written into the shuttle-and-find calibration.
                    document.Metadata.Information.Image.Dimensions.X.AxisOrientation = -1;
                    document.Metadata.Information.Image.Dimensions.Y.AxisOrientation = -1;
                    // A missing PortableCSParams gives a null session id, so createSessionMetaData
                    // starts a new session.
                    var sessionMetaData = createSessionMetaData(aBitmapInfo.Trans.PortableCSParams?.SessionID);
                    document.Metadata.Information.Image.Session = sessionMetaData;
                    // The document takes the first bitmap's name, so an empty Bitmaps list makes
                    // First throw before anything is saved.
                    document.Name = aBitmapInfo.Bitmaps.First().Name;
                    addShuttleAndFindToDocument(aBitmapInfo.Trans.PortableCSParams, document);
                    addPixelSizeToDocument(aBitmapInfo.Trans.PixelSize, document);
                    // i is the channel index; the first bitmap goes on channel 0, the second on
                    // channel 1, and so on.
                    int i = 0;
                    foreach (var bitmapInfo in aBitmapInfo.Bitmaps)
                    {
                        var imageSubBlock = createImageSubBlock(aBitmapInfo.Trans, i, bitmapInfo.Bitmap);
                        document.SubBlocks.Add(imageSubBlock);
                        // Bounds are recalculated after every add, before the display setting at
                        // the same index i gets its name and a custom color mode.
                        document.RecalculateBounds();
                        document.Metadata.DisplaySetting.Channels[i].Name = bitmapInfo.Name;
                        document.Metadata.DisplaySetting.Channels[i].ColorMode = ChannelColorModes.Custom;
                        ++i;
                    }
                    document.SaveAs(aBitmapInfo.FileName);
                }
            }
            finally
            {
                ImageLib.UnInit();
            }
        }

        private static ImageSessionMetadata createSessionMetaData(Guid? aSessionID)
        {
            // The name is the prefix "Raman - " followed by the current local time in the format
            // yyyyMMdd_hhmmss.
            var name = "Raman - " + DateTime.Now.ToString("yyyyMMdd_hhmmss");
            var sessionCreation = SessionCreationMode.OpenedExisting;
            // With no id, a fresh Guid is made and the mode becomes Created; a supplied id keeps
            // the mode OpenedExisting.
            if (aSessionID == null)
            {
                aSessionID = Guid.NewGuid();
                sessionCreation = SessionCreationMode.Created;
            }
            return new ImageSessionMetadata()
                { SessionId = aSessionID, SessionName = name, SessionCreation = sessionCreation };
        }

        /// <summary>
        /// Y is negated for the stage: a center of (10, 20, 5) is stored as stage X 10, stage Y -20
        /// and focus 5. Only the gamma rotation is kept, as the ROI rotation.
        /// </summary>
        private static ImageSubBlock createImageSubBlock(ImageTransAndPortableCS aTrans, int aChannelNr, BitmapSource aBitmapSource)
        {
            var imageSubBlock = new ImageSubBlock();
            imageSubBlock.InitializeFromBitmapSource(aBitmapSource);
            imageSubBlock.Bounds.StartC = aChannelNr;
            imageSubBlock.Metadata.StageXPosition = aTrans.Center.X;
            imageSubBlock.Metadata.StageYPosition = -aTrans.Center.Y;
            imageSubBlock.Metadata.FocusPosition = aTrans.Center.Z;
            imageSubBlock.Metadata.RoiRotation = aTrans.Rotation.GammaDegrees;
            return imageSubBlock;
        }

        /// <summary>
        /// The same micrometer sizes are written both as the X and Y scaling and as the camera
        /// pixel distance; Load reads back only the scaling entries.
        /// </summary>
        private static void addPixelSizeToDocument(PixelSizeMicrons aSize, ImageDocument aDoc)
        {
            aDoc.Metadata.Scaling[ImageDimension.X] = (UnitItem)DistanceUnitItem.FromMicrometers(aSize.SizeX);
            aDoc.Metadata.Scaling[ImageDimension.Y] = (UnitItem)DistanceUnitItem.FromMicrometers(aSize.SizeY);
            aDoc.Metadata.Scaling.CameraPixelDistance = new System.Windows.Size(aSize.SizeX, aSize.SizeY);
        }

        private static void addShuttleAndFindToDocument(ElvotraPortableCSPars aSFInfo, ImageDocument aDoc)
        {
            // Without portable calibration parameters, no ShuttleAndFind appliance is written, and
            // Load then returns a null sfInfo.
            if (aSFInfo != null)
            {
                // Load searches for this same appliance id.
                var appliance = aDoc.Metadata.Appliances.Open("ShuttleAndFind:1");
                var sfMetaData = createSFMetaData(aSFInfo);
                appliance.Data.ShuttleAndFindData = sfMetaData;
            }
        }

        /// <summary>
        /// Markers are added in the order 1, 2, 3. Load needs exactly three markers and reads them
        /// by index in that same order.
        /// </summary>
        private static AppliancesShuttleAndFindMetadata createSFMetaData(ElvotraPortableCSPars aPortableCSParams)
        {
            var shdrMetadata = new AppliancesShuttleAndFindMetadata();
            var calib = new ShuttleAndFindCalibrationMetadata();
            shdrMetadata.Calibration = calib;

            calib.MicroscopeType = "LM";
            calib.StageOrientation = new CalibrationStageOrientationMetadata() { X = -1, Y = -1 };
            calib.CorrelativeSession = new CorrelativeSessionMetadata() { CorrelativeSessionId = aPortableCSParams.SessionID };
            var cziMarker1 = realPosToCZIMarker(aPortableCSParams.Marker1, "Marker:1");
            var cziMarker2 = realPosToCZIMarker(aPortableCSParams.Marker2, "Marker:2");
            var cziMarker3 = realPosToCZIMarker(aPortableCSParams.Marker3, "Marker:3");
            calib.Markers.Add(cziMarker1);
            calib.Markers.Add(cziMarker2);
            calib.Markers.Add(cziMarker3);
            return shdrMetadata;
        }

        private static CalibrationMarkerMetadata realPosToCZIMarker(RealPositionXYZ aMarker, string aID)
        {
            // Y is negated in the same way as the sub-block stage position, so cziMarkerToRealPos
            // can undo it.
            return new CalibrationMarkerMetadata()
            {
                Id = aID, StageXPosition = aMarker.X, StageYPosition = -aMarker.Y, FocusPosition = aMarker.Z
            };
        }

        #endregion

        #region Loading

        private static RealPositionXYZ cziMarkerToRealPos(CalibrationMarkerMetadata aMarker)
        {
            // Undoes the save-side negation: a stored stage Y of -20 becomes 20.
            return new RealPositionXYZ(aMarker.StageXPosition, -aMarker.StageYPosition, aMarker.FocusPosition);
        }

        /// <summary>
        /// Returns the loaded Mats with the transform from the file's metadata. aShowProgress only
        /// decides whether the loading runs under a progress dialog.
        /// </summary>
        public static ZeissCZIMatLoadInfo Load(string aFileName, bool aShowProgress = true)
        {
            try
            {
                ImageLib.Init();
                using (ImageDocument aDoc = new ImageDocument())
                {
                    try
                    {
                        // An ArgumentException about an unknown file type is rethrown as an
                        // IOException. Any other ArgumentException passes through unchanged.
                        aDoc.Open(aFileName);
                    }
                    catch (ArgumentException ex) when (ex.Message.ContainsIgnoreCase("unknown file type"))
                    {
                        throw new IOException(ex.Message, ex);
                    }

                    // If any link in the chain is missing, metaSF is null and no calibration is
                    // returned.
                    var metaSF = aDoc.Metadata.Appliances.Find("ShuttleAndFind:1")?.Data
                        ?.ShuttleAndFindData?.Calibration;
                    ElvoTra.Base.Persistence.WipFileReader.PortableCSParameters sfInfo = null;
                    // Calibration is used only with exactly three markers. A missing correlative
                    // session id is replaced by a new Guid.
                    if (metaSF != null && metaSF.Markers.Count == 3)
                    {
                        var marker1 = cziMarkerToRealPos(metaSF.Markers[0]);
                        var marker2 = cziMarkerToRealPos(metaSF.Markers[1]);
                        var marker3 = cziMarkerToRealPos(metaSF.Markers[2]);
                        sfInfo = new ElvoTra.Base.Persistence.WipFileReader.PortableCSParameters(marker1, marker2, marker3,
                            metaSF.CorrelativeSession?.CorrelativeSessionId ?? Guid.NewGuid());
                    }

                    // The as cast gives null when a scaling entry is not a distance, and this
                    // leads to the 1.0 fallback below.
                    var scaleX = aDoc.Metadata.Scaling[ImageDimension.X] as DistanceUnitItem;
                    var scaleY = aDoc.Metadata.Scaling[ImageDimension.Y] as DistanceUnitItem;
                    var pixelSizeX = scaleX?.TotalMicrometers;
                    var pixelSizeY = scaleY?.TotalMicrometers;
                    using (ImageAccessor aAccessor = aDoc.CreateAccessor())
                    {
                        // The stage position is taken at the center of the accessor bounds; for
                        // example, StartX 100 with SizeX 200 gives 200.
                        var posX = aAccessor.Bounds.StartX + (aAccessor.Bounds.SizeX / 2);
                        var posY = aAccessor.Bounds.StartY + (aAccessor.Bounds.SizeY / 2);
                        var posZ = 0;
                        var aSubBlockZ = 0;
                        Point3D pos;
                        // Both Z indices are zero, so the multiplication by -1 leaves them at 0.
                        aAccessor.GetStagePosition(out pos, posX, posY, aSubBlockZ*-1, posZ *-1);
                        double rot;
                        aAccessor.GetRoiRotation(out rot);
                        // The warning does not stop loading; a missing axis falls back to 1.0 µm.
                        if (pixelSizeX == null || pixelSizeY == null)
                        {
                            DialogHelper.ShowWarning("No Pixel Size in µm found, using 1.0", "ElvoTra Warning");
                        }

                        var pxSizeInMyConvestion = new PixelSizeMicrons(pixelSizeX ?? 1.0, pixelSizeY ?? 1.0);
                        // Only the ROI rotation is read; the first two angles are always zero.
                        var rotInMyConvestion = RotationAngles.FromDegrees(0, 0, rot);
                        var posZWIldcard = pos.Z;
                        if (Double.IsNaN(posZWIldcard))
                        {
                            // Note: Zeiss CZI sometimes saves Nan for Z position. Dont know why
                            posZWIldcard = 0;
                        }
                        // Y is negated back into the application's convention, mirroring
                        // createImageSubBlock.
                        var posInMyConvestion = new RealPositionXYZ(pos.X, -pos.Y, posZWIldcard);
                        var transInMyConvestion = new ImageTransAndPortableCS(pxSizeInMyConvestion, rotInMyConvestion, posInMyConvestion, sfInfo);
                        MatAndCaption[] mats;
                        if (aShowProgress)
                        {
                            mats = ProgressHelper.ShowRunTask("Loading Image(s)", () => loadImages(aFileName, aDoc, aAccessor));
                        }
                        else
                        {
                            mats = loadImages(aFileName, aDoc, aAccessor);
                        }
                        // The returned Mats belong to the caller; nothing here disposes them after
                        // a successful load.
                        return new ZeissCZIMatLoadInfo(mats, transInMyConvestion);
                    }
                }
            }
            finally
            {
                ImageLib.UnInit();
            }
        }

        private static MatAndCaption[] loadImages(string aFileName, ImageDocument aDoc, ImageAccessor aAccessor)
        {
            ImageSubBlockCollection subBlocks = aAccessor.GetAllSubBlocks();
            List<MatAndCaption> mats = new List<MatAndCaption>();
            int i = 0;
            // The default caption is the file name without its extension; for example, sample.czi
            // gives sample (2) for the second sub-block when no channel name exists.
            string defaultCaption = Path.GetFileNameWithoutExtension(aFileName);
            try
            {
                foreach (ImageSubBlock imageSubBlock in subBlocks)
                {
                    // A collection is forced before each sub-block is converted, because each
                    // conversion allocates a full Mat.
                    GC.Collect();
                    // Captions are matched to sub-blocks by position, so sub-block i is named
                    // after display channel i.
                    string chName = getChannelCaptionOrDefault(aDoc, i, defaultCaption);
                    var mat = loadImage(imageSubBlock);
                    mats.Add(new MatAndCaption(mat, chName));
                    ++i;
                }
            }
            catch (OutOfMemoryException)
            {
                // On an out-of-memory failure, every Mat created so far is disposed before the
                // exception is rethrown, so no partial result remains.
                mats.ForEach(x => x.Mat.Dispose());
                throw;
            }
            return mats.ToArray();
        }

        private static Mat loadImage(ImageSubBlock aSub)
        {
            // OpenCV's no-memory error and an OutOfMemoryException wrapped in an
            // AggregateException both become a plain OutOfMemoryException, which the catch in
            // loadImages handles.
            try
            {
                BitmapSource bitmapSource = aSub.GetBitmapSource();
                return bitmapSource.ToMat();
            }
            catch (OpenCVException ex) when (ex.Status == ErrorCode.StsNoMem)
            {
                throw new OutOfMemoryException(ex.Message, ex);
            }
            catch (AggregateException ex) when (ex.InnerException is OutOfMemoryException)
            {
                throw ex.InnerException;
            }
        }

        private static string getChannelCaptionOrDefault(ImageDocument aDoc, int aChannelIndex, string aDefaultCaption)
        {
            string chName = null;
            ChannelSettingCollection channels = aDoc.Metadata.DisplaySetting.Channels;
            // An index past the channel count, a null entry or a null name all lead to the
            // numbered default caption, which counts from 1.
            if (aChannelIndex < channels.Count)
            {
                chName = channels[aChannelIndex]?.Name;
            }
            return chName ?? (aDefaultCaption + " (" + (aChannelIndex + 1) + ")");
        }
        #endregion
    }
}
