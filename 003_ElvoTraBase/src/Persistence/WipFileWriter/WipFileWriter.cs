/*
 * Writes a project as a nested tag stream: an identification string, an outer project list, a
 * version, a Data list of data items, an optional Viewer list, and a final next-ID value. The
 * constructor opens the project and Data lists, so every Add call writes its item straight into
 * the open Data list as it is made. AddViewer only buffers its argument; viewers are written when
 * CloseProject closes the Data list. Each data item gets a running zero-based list index and a
 * separate one-based ID, which the Add methods return. CloseProject has to run before Dispose for
 * the opened lists to be closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ElvoTra.Base.Persistence.WipFileReader;

namespace ElvoTra.Base.Persistence.WipFileWriter
{
    /// <summary>
    /// The stream is written strictly front to back, so calls must follow this order: construct,
    /// then any number of Add and AddViewer calls, then CloseProject, then Dispose.
    /// </summary>
    public class WipFileWriter : IDisposable
    {
        /// <summary>
        /// Set only when the stream has actually been disposed; once set, later flush and close
        /// calls do nothing.
        /// </summary>
        private bool disposed;

        private readonly Stream fileStream;
        /// <summary>
        /// Chosen by the caller. The file-name constructor passes true, so a stream it opened
        /// itself is disposed along with the writer.
        /// </summary>
        private readonly bool closeStreamOnDispose;
        /// <summary>
        /// Viewers are held here rather than written at once, because the Viewer list may only
        /// begin after the Data list is closed in CloseProject.
        /// </summary>
        private readonly List<ElvoTraViewerProperties> viewerList = new List<ElvoTraViewerProperties>();

        /// <summary>
        /// Opens the outermost project list in the constructor and closes it in CloseProject, so
        /// that list encloses everything else in the stream.
        /// </summary>
        private readonly TagControl projectTagControl;
        /// <summary>
        /// Writes the tags that sit directly in the project list: Version, the Data and Viewer
        /// lists, and NextDataID.
        /// </summary>
        private readonly TagControl projectInfoTagControl;

        private readonly int spatialCursorID;

        /// <summary>
        /// The ID the next TData tag will carry. It starts at 1 and is written as NextDataID at
        /// close, one past the last ID handed out.
        /// </summary>
        private int nextDataId;

        /// <summary>
        /// Counts the data items written so far and supplies their zero-based list index. It is
        /// written as NumberOfData, but only if it is above zero.
        /// </summary>
        private int numberOfData;
        /// <summary>
        /// Counts the viewers written so far. It is incremented in writeViewerListItem, so it only
        /// rises during CloseProject.
        /// </summary>
        private int numberOfViewers;

        /// <summary>
        /// Receives the ID of the most recent AddBitmap item and is cleared again in
        /// flushAndCloseFile.
        /// </summary>
        private int? bitmapID;

        /// <summary>
        /// FileMode.Create replaces any existing file, and FileShare.None keeps other handles off
        /// it until the writer disposes the stream.
        /// </summary>
        public WipFileWriter(string aFileName) : this(File.Open(aFileName, FileMode.Create, FileAccess.Write, FileShare.None), true)
        {
        }

        /// <summary>
        /// The whole header is written here, before any Add call, and the Data list is left open. A
        /// write failure therefore surfaces from the constructor.
        /// </summary>
        public WipFileWriter(Stream aStream, bool closeOnDispose)
        {
            fileStream = aStream;
            closeStreamOnDispose = closeOnDispose;

            nextDataId = 1;
            numberOfData = 0;

            // The identification string is written first, ahead of any tag list.
            TagContentSaver.SaveIdentificationToFile(fileStream, "WIT_PR06");

            // project
            projectTagControl = new TagControl();
            // The project list is opened here and stays open until CloseProject closes it.
            projectTagControl.WriteTag(fileStream, "ElvoTra Project", TagKind.TagList);

            // projectinfo
            projectInfoTagControl = new TagControl();
            // The project version is saved through the info control, inside the project list
            // opened just before it.
            projectInfoTagControl.SaveIntTag(fileStream, "Version", 7);

            // Opens the Data list, which must already be open before the first Add call writes
            // into it.
            startWriteData();
        }

        /// <summary>
        /// Implements <see cref="IDisposable"/>.
        /// </summary>
        public void Dispose()
        {
            // This only flushes and, if configured, disposes the stream. It closes no open tag
            // lists, so calling it without CloseProject leaves the structure unterminated.
            flushAndCloseFile(closeStreamOnDispose);
        }

        /// <summary>
        /// Nothing is written yet. The properties are queued and written during CloseProject, in
        /// the order they were added.
        /// </summary>
        public void AddViewer(ElvoTraViewerProperties viewerProperties)
        {
            viewerList.Add(viewerProperties);
        }

        /// <summary>
        /// Returns the new item's data ID and also stores it in bitmapID.
        /// </summary>
        public int AddBitmap(ElvoTraBitmapObject aBitmapObject)
        {
            // writeDataListItem writes the class-name tag and the numbered Data list around this
            // body, and the lambda's return value becomes the method's result.
            return writeDataListItem("TDBitmap", () =>
            {
                var dataId = writeTData(aBitmapObject.Caption);
                writeTDBitmapMat(aBitmapObject);

                bitmapID = dataId;
                return dataId;
            });
        }

        /// <summary>
        /// Metadata is passed on to the TData tag. A null or empty sequence writes no MetaData list
        /// at all.
        /// </summary>
        public int AddImage(ElvoTraImageObject aImageObject, IEnumerable<MetaDataBase> aMetaData = null)
        {
            return writeDataListItem("TDImage", () =>
            {
                int dataId = writeTData(aImageObject.Caption, 0, aMetaData);
                writeTDImage(aImageObject);

                return dataId;
            });
        }

        /// <summary>
        /// The image index depends on the shape. For example, 1×1 gives 2, and 512×1 gives 1. Any
        /// other shape, such as 10×10 or 1×5, keeps 0.
        /// </summary>
        public int AddGraph(ElvoTraGraphObject aGraphObject)
        {
            int imageIndex = 0;
            if (aGraphObject.SizeX == 1 && aGraphObject.SizeY == 1)
            {
                imageIndex = 2;
            }
            else if (aGraphObject.SizeX > 1 && aGraphObject.SizeY == 1)
            {
                imageIndex = 1;
            }

            return writeDataListItem("TDGraph", () =>
            {
                // The index chosen above goes into the TData ImageIndex tag. The graph payload
                // follows in its own TDGraph list.
                var dataId = writeTData(aGraphObject.Caption, imageIndex);
                writeTDGraph(aGraphObject);

                return dataId;
            });
        }

        /// <summary>
        /// The item's caption comes from aName rather than from the text object. A TDStream holding
        /// the RTF bytes is written before the TDText flags.
        /// </summary>
        public int AddText(ElvoTraTextObject aTextObject, string aName, bool aIsUserEditableText = false)
        {
            return writeDataListItem("TDText", () =>
            {
                int dataId = writeTData(aName);
                writeTDStream(aTextObject);
                writeTDText(aIsUserEditableText);

                return dataId;
            });
        }

        /// <summary>
        /// A single data item holds a TDTransformation with unit "µm" and space kind, followed by
        /// the viewport. Line info is optional, and when it is null the line tags are written as
        /// zeros.
        /// </summary>
        public int AddSpaceTransformation(string name, ElvoTraViewPort3D transformation, SpaceLineInfo aSpaceLineInfo = null, IEnumerable<MetaDataBase> metaDataOrNull = null)
        {
            return writeDataListItem("TDSpaceTransformation", () =>
            {
                int dataId = writeTData(name, 0, metaDataOrNull);
                writeTDTransformation("µm", TUnitKind.ukSpace);

                writeTDSpaceTransformation(transformation, aSpaceLineInfo);

                return dataId;
            });
        }

        /// <summary>
        /// The viewport is derived from the line, and the same line info is also stored.
        /// List&lt;MetaDataPortableCS&gt; is passed as IEnumerable&lt;MetaDataBase&gt; through
        /// interface covariance.
        /// </summary>
        public int AddSpaceLineTransformation(string name, SpaceLineInfo aSpaceLineInfo, List<MetaDataPortableCS> metaDataOrNull = null)
        {
            ElvoTraViewPort3D transformation = createViewPort3D(aSpaceLineInfo);

            return AddSpaceTransformation(name, transformation, aSpaceLineInfo, metaDataOrNull);
        }

        /// <summary>
        /// The model x axis is mapped onto the line. Its scale is the line length divided by the
        /// point count, rotation aligns it with start→stop, and the world origin is the start
        /// point.
        /// </summary>
        private static ElvoTraViewPort3D createViewPort3D(SpaceLineInfo aSpaceLineInfo)
        {
            double[] lineStart = aSpaceLineInfo.LineStart;
            double[] lineStop = aSpaceLineInfo.LineStop;

            // Euclidean distance. For example, start (0,0,0) and stop (3,4,0) give √(9+16+0) = 5.
            // Both arrays need at least three elements.
            double distanceStartToStop = 0.0;
            for (int i = 0; i < 3; i++)
                distanceStartToStop += (lineStop[i] - lineStart[i]) * (lineStop[i] - lineStart[i]);
            distanceStartToStop = Math.Pow(distanceStartToStop, 0.5);


            // Coincident or nearly coincident endpoints would leave no direction to rotate onto,
            // so they are rejected before any tag is written.
            if (distanceStartToStop < 1e-30)
                throw new ArgumentException("Could not create ViewPort3D from LineInfo: Difference between start and stop points is < 1E-30");

            // Only x is scaled. With length 5 and 100 points the x step is 0.05, and y and z stay
            // 1.
            var scaleMatrix = new ElvoTraMatrix3D(distanceStartToStop / aSpaceLineInfo.NumberOfLinesPoints, 0.0, 0.0,
                                                0.0, 1.0, 0.0,
                                                0.0, 0.0, 1.0);
            var rotationMatrix = ElvoTraViewPort3D.CreateRotationBy2Points(lineStart, lineStop);
            var modelOrigin = new ElvoTraVector3D(0, 0, 0);
            var worldOrigin = new ElvoTraVector3D(lineStart[0], lineStart[1], lineStart[2]);

            return new ElvoTraViewPort3D(scaleMatrix, rotationMatrix, modelOrigin, worldOrigin);
        }

        /// <summary>
        /// This writes a transformation with standard unit "P" and z-value kind, followed by a
        /// fixed identity mapping with no caller parameters.
        /// </summary>
        public int AddLinearTransformation(string aCaption)
        {
            return writeDataListItem("TDLinearTransformation", () =>
            {
                int dataId = writeTData(aCaption);
                writeTDTransformation("P", TUnitKind.ukZValue);

                writeTDLinearTransformation();

                return dataId;
            });
        }

        /// <summary>
        /// The polynomial and spectrum size only affect the free-polynomial tags. Every other
        /// spectral parameter is written as zero.
        /// </summary>
        public int AddSpectralTransformation(string aCaption, double[] aPolynom, int aSpectrumSize)
        {
            return writeDataListItem("TDSpectralTransformation", () =>
            {
                int dataId = writeTData(aCaption);
                writeTDTransformation("nm", TUnitKind.ukSpectral);

                writeTDSpectralTransformation(aPolynom, aSpectrumSize);

                return dataId;
            });
        }

        /// <summary>
        /// The literal 3 is written as the UnitIndex of the TDInterpretation part. The excitation
        /// wavelength goes into its own TDSpectralInterpretation list.
        /// </summary>
        public int AddSpectralInterpretation(string aCaption, double aExcitationWavelength)
        {
            return writeDataListItem("TDSpectralInterpretation", () =>
            {
                int dataId = writeTData(aCaption);
                int interpretationKind = 3;
                writeTDInterpretation(interpretationKind);

                writeTDSpectralInterpretation(aExcitationWavelength);

                return dataId;
            });
        }

        /// <summary>
        /// The interpretation part takes the default UnitIndex 0. The unit text is stored as given
        /// in the TDZInterpretation list.
        /// </summary>
        public int AddZInterpretation(string aCaption, string aUnitName)
        {
            return writeDataListItem("TDZInterpretation", () =>
            {
                int dataId = writeTData(aCaption);
                writeTDInterpretation();

                writeTDZInterpretation(aUnitName);

                return dataId;
            });
        }

        /// <summary>
        /// This matches AddZInterpretation with the unit fixed to "µm".
        /// </summary>
        public int AddZInterpretationMicrons(string name)
        {
            return writeDataListItem("TDZInterpretation", () =>
            {
                int dataId = writeTData(name);
                writeTDInterpretation();

                writeTDZInterpretation("µm");

                return dataId;
            });
        }

        /// <summary>
        /// The only payload is a TDInterpretation with UnitIndex 2. No further specific list
        /// follows.
        /// </summary>
        public int AddSpaceInterpretation(string name)
        {
            return writeDataListItem("TDSpaceInterpretation", () =>
            {
                int dataId = writeTData(name);
                int interpretationKind = 2;
                writeTDInterpretation(interpretationKind);

                return dataId;
            });
        }

        /// <summary>
        /// The order is fixed. The Data list closes first, then the viewers are written, then
        /// NextDataID, and last the project list. Calling this twice would close the lists again
        /// and repeat the viewer writing.
        /// </summary>
        public void CloseProject(bool closeStream = true)
        {
            stopWriteData();
            writeViewers();

            // After three items with IDs 1, 2 and 3 this writes 4.
            projectInfoTagControl.SaveIntTag(fileStream, "NextDataID", nextDataId);

            projectTagControl.CloseWriteTag(fileStream);

            // With closeStream false the stream is only flushed and stays usable. The disposed
            // flag then remains unset, so a later Dispose flushes again and closes according to
            // closeStreamOnDispose.
            flushAndCloseFile(closeStream);
        }

        private void startWriteData()
        {
            projectInfoTagControl.WriteTag(fileStream, "Data", TagKind.TagList);
        }

        /// <summary>
        /// NumberOfData is written inside the still-open Data list, after all the items, and only
        /// when there is at least one item. An empty project closes the list with no count.
        /// </summary>
        private void stopWriteData()
        {
            if (numberOfData > 0)
            {
                TagControl tagControl = new TagControl();
                tagControl.SaveIntTag(fileStream, "NumberOfData", numberOfData);
            }

            // This closes the Data list the constructor opened, and it needs the same control that
            // opened it.
            projectInfoTagControl.CloseWriteTag(fileStream);
        }

        private void writeViewers()
        {
            if (!viewerList.Any())
            {
                //If no viewers are to be written, Viewer must not be written at all
                return;
            }

            // The Viewer list is opened at the same level as the Data list, using the project info
            // control.
            projectInfoTagControl.WriteTag(fileStream, "Viewer", TagKind.TagList);

            viewerList.ForEach(
                (ElvoTraViewerProperties viewerProperties) => { writeViewer(viewerProperties); });

            // After the loop this equals the number of queued viewers, so it is above zero
            // whenever this point is reached.
            if (numberOfViewers > 0)
            {
                TagControl tagControl = new TagControl();

                tagControl.SaveIntTag(fileStream, "NumberOfViewer", numberOfViewers);
            }

            projectInfoTagControl.CloseWriteTag(fileStream);
        }

        /// <summary>
        /// Every dispose path comes through here. The flush runs even when the stream is kept open,
        /// and clearing bitmapID drops the last bitmap ID.
        /// </summary>
        private void flushAndCloseFile(bool disposeStream)
        {
            if (disposed)
                return;

            fileStream.Flush();

            if (disposeStream)
            {
                fileStream.Dispose();
                disposed = true;
            }

            bitmapID = null;
        }

        #region project tagging

        /// <summary>
        /// This wraps one data item. A class-name tag keyed by the running index comes first, then
        /// a "Data n" list holding whatever innerTag writes. For example, the first AddImage call
        /// writes "DataClassName 0" = "TDImage" and then a "Data 0" list whose TData ID is 1.
        /// </summary>
        private int writeDataListItem(string dataKind, Func<int> innerTag)
        {
            var tagControl = new TagControl();

            // The post-increment gives zero-based indices, while the IDs from writeTData start at
            // 1, so index n normally carries ID n+1.
            int dataListItemNumber = numberOfData++;
            
            tagControl.SaveAnsiStringTag(fileStream, "DataClassName " + dataListItemNumber, dataKind);

            tagControl.WriteTag(fileStream, "Data " + dataListItemNumber, TagKind.TagList);
            
            // If innerTag throws, the "Data n" list stays open and numberOfData has already been
            // advanced.
            int result = innerTag();
            
            tagControl.CloseWriteTag(fileStream);

            return result;
        }

        /// <summary>
        /// This mirrors writeDataListItem for viewers, with "ViewerClassName n" and a "Viewer n"
        /// list indexed from numberOfViewers.
        /// </summary>
        private void writeViewerListItem(string viewerKind, Action innerTag)
        {
            var tagControl = new TagControl();

            int viewerListItemNumber = numberOfViewers++;

            tagControl.SaveAnsiStringTag(fileStream, "ViewerClassName " + viewerListItemNumber, viewerKind);
            tagControl.WriteTag(fileStream, "Viewer " + viewerListItemNumber, TagKind.TagList);
            
            innerTag();

            tagControl.CloseWriteTag(fileStream);
        }

        /// <summary>
        /// Every viewer is written as a TVImageForm: first the window geometry in TVCustomForm,
        /// then the image form settings.
        /// </summary>
        private void writeViewer(ElvoTraViewerProperties viewerProperties)
        {
            writeViewerListItem("TVImageForm", () =>
            {
                writeTVCustomForm(viewerProperties.WidthInPixel, viewerProperties.HeightInPixel);
                writeTVImageForm(viewerProperties);
            });
        }

        /// <summary>
        /// This is the common transformation header. The first version block holds the unit string
        /// and kind, and the second adds InterpretationID, which is always written as 0 here.
        /// </summary>
        private void writeTDTransformation(string aStandardUnitString, TUnitKind aUnitKind)
        {
            var tagControl = new TagControl();
            tagControl.WriteTag(fileStream, "TDTransformation", TagKind.TagList);

            var transformationTagControl = new TagControl();

            // version 1
            transformationTagControl.SaveIntTag(fileStream, "Version", 0);

            transformationTagControl.SaveAnsiStringTag(fileStream, "StandardUnit", aStandardUnitString);
            transformationTagControl.SaveIntTag(fileStream, "UnitKind", (int)aUnitKind);

            // version 2
            transformationTagControl.SaveIntTag(fileStream, "Version", 1);
            
            transformationTagControl.SaveIntTag(fileStream, "InterpretationID", 0);

            tagControl.CloseWriteTag(fileStream);
        }

        /// <summary>
        /// unitIndex goes straight into the UnitIndex tag. Callers pass 0, 2 or 3.
        /// </summary>
        private void writeTDInterpretation(int unitIndex = 0)
        {
            var tagControl = new TagControl();
            tagControl.WriteTag(fileStream, "TDInterpretation", TagKind.TagList);

            var interpretationTagControl = new TagControl();

            interpretationTagControl.SaveIntTag(fileStream, "Version", 0);
            interpretationTagControl.SaveIntTag(fileStream, "UnitIndex", unitIndex);

            tagControl.CloseWriteTag(fileStream);
        }

        private void writeTDZInterpretation(string aUnitName)
        {
            var tagControl = new TagControl();
            tagControl.WriteTag(fileStream, "TDZInterpretation", TagKind.TagList);

            var zInterpretationTagControl = new TagControl();

            zInterpretationTagControl.SaveIntTag(fileStream, "Version", 0);
            zInterpretationTagControl.SaveAnsiStringTag(fileStream, "UnitName", aUnitName);

            tagControl.CloseWriteTag(fileStream);
        }

        /// <summary>
        /// The ViewPort3D list is nested inside TDSpaceTransformation. Each list is closed by the
        /// control that opened it, inner first, so the nesting stays balanced.
        /// </summary>
        private void writeTDSpaceTransformation(ElvoTraViewPort3D transformation, SpaceLineInfo aSpaceLineInfo = null)
        {
            var tagControl = new TagControl();
            tagControl.WriteTag(fileStream, "TDSpaceTransformation", TagKind.TagList);

            var spaceTransformationTagControl = new TagControl();

            // version 1
            spaceTransformationTagControl.SaveIntTag(fileStream, "Version", 0);

            spaceTransformationTagControl.WriteTag(fileStream, "ViewPort3D", TagKind.TagList);

            var viewPort3DTagControl = new TagControl();

            // The origins are written as three-element x, y, z arrays. Scale and rotation are the
            // matrices flattened by GetLineArray.
            double[] modelOrigin = new double[3] { transformation.ModelOrigin.X, transformation.ModelOrigin.Y, transformation.ModelOrigin.Z };
            double[] worldOrigin = new double[3] { transformation.WorldOrigin.X, transformation.WorldOrigin.Y, transformation.WorldOrigin.Z };
            double[] scale = transformation.Scale.GetLineArray();
            double[] rotation = transformation.Rotation.GetLineArray();

            viewPort3DTagControl.SaveDoubleTag(fileStream, "ModelOrigin", modelOrigin);
            viewPort3DTagControl.SaveDoubleTag(fileStream, "WorldOrigin", worldOrigin);
            viewPort3DTagControl.SaveDoubleTag(fileStream, "Scale", scale);
            viewPort3DTagControl.SaveDoubleTag(fileStream, "Rotation", rotation);

            // When no line info is given, the line tags are still written: the flag is false, both
            // points are all-zero three-element arrays, and the point count is 0.
            viewPort3DTagControl.SaveBoolTag(fileStream, "LineInformationValid", aSpaceLineInfo != null); 
            viewPort3DTagControl.SaveDoubleTag(fileStream, "LineStart_D", aSpaceLineInfo?.LineStart ?? new double[3]);
            viewPort3DTagControl.SaveDoubleTag(fileStream, "LineStop_D", aSpaceLineInfo?.LineStop ?? new double[3]);
            viewPort3DTagControl.SaveIntTag(fileStream, "NumberOfLinePoints", aSpaceLineInfo?.NumberOfLinesPoints ?? 0);  //parameter 0 doesnt matter. It is ignored when line info not valid

            spaceTransformationTagControl.CloseWriteTag(fileStream);

            tagControl.CloseWriteTag(fileStream);
        }

        /// <summary>
        /// This always writes an identity mapping with origins 0 and scale 1. WorldOrigin_D is
        /// written before ModelOrigin_D.
        /// </summary>
        private void writeTDLinearTransformation()
        {
            var tagControl = new TagControl();
            tagControl.WriteTag(fileStream, "TDLinearTransformation", TagKind.TagList);

            var linearTransformationTagControl = new TagControl();

            linearTransformationTagControl.SaveIntTag(fileStream, "Version", 0);

            var modelOriginD = 0.0;
            var worldOriginD = 0.0;
            var scaleD = 1.0;
            
            linearTransformationTagControl.SaveDoubleTag(fileStream, "WorldOrigin_D", worldOriginD);
            linearTransformationTagControl.SaveDoubleTag(fileStream, "ModelOrigin_D", modelOriginD);
            linearTransformationTagControl.SaveDoubleTag(fileStream, "Scale_D", scaleD);

            tagControl.CloseWriteTag(fileStream);
        }

        private void writeTDSpectralInterpretation(double aExcitationWavelength)
        {
            var tagControl = new TagControl();
            tagControl.WriteTag(fileStream, "TDSpectralInterpretation", TagKind.TagList);

            var spectralInterpretationTagControl = new TagControl();

            spectralInterpretationTagControl.SaveIntTag(fileStream, "Version", 0);
            spectralInterpretationTagControl.SaveDoubleTag(fileStream, "ExcitationWaveLength", aExcitationWavelength);

            tagControl.CloseWriteTag(fileStream);
        }

        /// <summary>
        /// Only the type, FreePolynomOrder, the bin range and FreePolynom carry caller data. The
        /// Polynom tag gets three zeros and the named parameters get 0.0.
        /// </summary>
        private void writeTDSpectralTransformation(double[] aPolynom, int aSpectrumSize)
        {
            var tagControl = new TagControl();
            tagControl.WriteTag(fileStream, "TDSpectralTransformation", TagKind.TagList);

            var spectralTransformationTagControl = new TagControl();

            // version 1
            spectralTransformationTagControl.SaveIntTag(fileStream, "Version", 0);

            int spectralTransformationType = 2;   // TGLFreePolynom
            spectralTransformationTagControl.SaveIntTag(fileStream, "SpectralTransformationType", spectralTransformationType);

            var Polynom = new double[3];
            spectralTransformationTagControl.SaveDoubleTag(fileStream, "Polynom", Polynom);
            spectralTransformationTagControl.SaveDoubleTag(fileStream, "nC", 0.0);
            spectralTransformationTagControl.SaveDoubleTag(fileStream, "LambdaC", 0.0);
            spectralTransformationTagControl.SaveDoubleTag(fileStream, "Gamma", 0.0);
            spectralTransformationTagControl.SaveDoubleTag(fileStream, "Delta", 0.0);
            spectralTransformationTagControl.SaveDoubleTag(fileStream, "m", 0.0);
            spectralTransformationTagControl.SaveDoubleTag(fileStream, "d", 0.0);
            spectralTransformationTagControl.SaveDoubleTag(fileStream, "x", 0.0);
            spectralTransformationTagControl.SaveDoubleTag(fileStream, "f", 0.0);

            // The order is the coefficient count minus one. For example, three coefficients write
            // order 2. An empty array writes -1, and a null array throws before the tag is
            // written.
            spectralTransformationTagControl.SaveIntTag(fileStream, "FreePolynomOrder", aPolynom.Length - 1);
            spectralTransformationTagControl.SaveDoubleTag(fileStream, "FreePolynomStartBin", 0.0);
            // The bin range runs from 0 to the spectrum size, which is stored as a double.
            spectralTransformationTagControl.SaveDoubleTag(fileStream, "FreePolynomStopBin", aSpectrumSize);
            spectralTransformationTagControl.SaveDoubleTag(fileStream, "FreePolynom", aPolynom);

            tagControl.CloseWriteTag(fileStream);
        }

        /// <summary>
        /// Every data item's first inner list. It takes the next ID, writes version, ID, image
        /// index and caption, and optionally a MetaData list. The new ID is returned so the Add
        /// methods can pass it back.
        /// </summary>
        private int writeTData(string aCaption, int aImageIndex = 0, IEnumerable<MetaDataBase> metaDataOrNull = null)
        {
            int dataId = nextDataId++;

            var innerTagControl = new TagControl();
            innerTagControl.WriteTag(fileStream, "TData", TagKind.TagList);

            var tDataTagControl = new TagControl();

            // version 1
            tDataTagControl.SaveIntTag(fileStream, "Version", 0);
            tDataTagControl.SaveIntTag(fileStream, "ID", dataId);
            tDataTagControl.SaveIntTag(fileStream, "ImageIndex", aImageIndex);
            tDataTagControl.SaveAnsiStringTag(fileStream, "Caption", aCaption);

            // An empty sequence writes no MetaData list. Any() and the later loop each enumerate
            // the sequence, so a lazy source runs twice.
            if (metaDataOrNull != null && metaDataOrNull.Any())
            {
                writeMetaDataList(metaDataOrNull);
            }
            
            innerTagControl.CloseWriteTag(fileStream);

            return dataId;
        }

        /// <summary>
        /// All entries share one MetaData list and are written in enumeration order.
        /// </summary>
        private void writeMetaDataList(IEnumerable<MetaDataBase> metaDataOrNull)
        {
            TagControl tagControl = new TagControl();
            tagControl.WriteTag(fileStream, "MetaData", TagKind.TagList);

            foreach (var m in metaDataOrNull)
            {
                writeMetaData(m);
            }

            tagControl.CloseWriteTag(fileStream);
        }
        /// <summary>
        /// There are two supported kinds. PortableCS writes its parameter string. A data category
        /// writes a DataCategories list that holds one empty list named by the enum value's text.
        /// </summary>
        private void writeMetaData(MetaDataBase aMeta)
        {
            // Any other subtype throws. By then the TData and MetaData lists and possibly earlier
            // entries are already written, so the item is left unterminated.
            if (aMeta is MetaDataPortableCS meta)
            {
                var innerTagControl = new TagControl();
                innerTagControl.WriteTag(fileStream, "PortableCS", TagKind.TagList);

                var portableCSTagControl = new TagControl();
                portableCSTagControl.SaveAnsiStringTag(fileStream, "Parameters", meta.PortableCSString);

                innerTagControl.CloseWriteTag(fileStream);
            }
            else if (aMeta is MetaDataImageDataCategory dataCategory)
            {
                var innerTagControl1 = new TagControl();
                innerTagControl1.WriteTag(fileStream, "DataCategories", TagKind.TagList);

                var innerTagControl2 = new TagControl();
                innerTagControl2.WriteTag(fileStream, dataCategory.Category.ToString(), TagKind.TagList);

                innerTagControl2.CloseWriteTag(fileStream);
                innerTagControl1.CloseWriteTag(fileStream);
            }
            else throw new Exception("Not Implemented");
        }

        /// <summary>
        /// The bitmap layout is version 1. A null position transformation ID is stored as 0, the
        /// secondary ID is always 0, and TDataField then writes the pixel data with the given size.
        /// </summary>
        private void writeTDBitmapMat(ElvoTraBitmapObject aBitmapObject)
        {
            var tagControl = new TagControl();
            tagControl.WriteTag(fileStream, "TDBitmap", TagKind.TagList);

            var bitmapTagControl = new TagControl();

            // version 1
            bitmapTagControl.SaveIntTag(fileStream, "Version", 1);

            bitmapTagControl.SaveIntTag(fileStream, "SpaceTransformationID", aBitmapObject.PositionTransformationID ?? 0);
            bitmapTagControl.SaveIntTag(fileStream, "SecondaryTransformationID", 0);

            // version 2
            bitmapTagControl.SaveIntTag(fileStream, "SizeX", aBitmapObject.SizeX);
            bitmapTagControl.SaveIntTag(fileStream, "SizeY", aBitmapObject.SizeY);

            int sizeX = aBitmapObject.SizeX;
            int sizeY = aBitmapObject.SizeY;

            TDataField.SaveBitmapDataFieldToTagFile(fileStream, sizeX, sizeY, aBitmapObject.Data);

            tagControl.CloseWriteTag(fileStream);
        }

        /// <summary>
        /// The image header is followed by per-row flags and then the pixel data. A null
        /// PositionTransformationID is written as 0.
        /// </summary>
        private void writeTDImage(ElvoTraImageObject aImageObject)
        {
            var tagControl = new TagControl();
            tagControl.WriteTag(fileStream, "TDImage", TagKind.TagList);

            var imageTagControl = new TagControl();

            int sizeX = aImageObject.SizeX;
            int sizeY = aImageObject.SizeY;

            imageTagControl.SaveIntTag(fileStream, "Version", 1);
            imageTagControl.SaveIntTag(fileStream, "SizeX", sizeX);
            imageTagControl.SaveIntTag(fileStream, "SizeY", sizeY);
            imageTagControl.SaveIntTag(fileStream, "PositionTransformationID", aImageObject.PositionTransformationID ?? 0);
            imageTagControl.SaveIntTag(fileStream, "SecondaryTransformationID", 0);
            imageTagControl.SaveIntTag(fileStream, "ZInterpretationID", aImageObject.ZInterpretationID);

            // There is one flag per row, sizeY in all. Every row is marked unchanged.
            var lineChagedAr = new bool[sizeY];

            for (int y = 0; y < sizeY; y++)
            {
                lineChagedAr[y] = false;
            }

            // Every row is marked valid, one entry per row.
            var lineValidAr = new bool[sizeY];

            for (int y = 0; y < sizeY; y++)
            {
                lineValidAr[y] = true;
            }

            imageTagControl.SaveBoolTag(fileStream, "LineChanged", lineChagedAr);
            imageTagControl.SaveBoolTag(fileStream, "LineValid", lineValidAr);
            // The inverted flag is always true and is written before the data field itself.
            imageTagControl.SaveBoolTag(fileStream, "ImageDataIsInverted", true);

            TDataField.SaveImageDataFieldToTagFile(fileStream, sizeX, sizeY, aImageObject.Data);

            tagControl.CloseWriteTag(fileStream);
        }

        /// <summary>
        /// The graph header carries three sizes and five transformation or interpretation IDs. Only
        /// SpaceTransformationID is nullable, with null stored as 0, and SecondaryTransformationID
        /// is fixed at 0.
        /// </summary>
        private void writeTDGraph(ElvoTraGraphObject aGraphObject)
        {
            var tagControl = new TagControl();
            tagControl.WriteTag(fileStream, "TDGraph", TagKind.TagList);

            var graphTagControl = new TagControl();

            graphTagControl.SaveIntTag(fileStream, "Version", 1);
            graphTagControl.SaveIntTag(fileStream, "SizeX", aGraphObject.SizeX);
            graphTagControl.SaveIntTag(fileStream, "SizeY", aGraphObject.SizeY);
            graphTagControl.SaveIntTag(fileStream, "SizeGraph", aGraphObject.SizeGraph);
            graphTagControl.SaveIntTag(fileStream, "SpaceTransformationID", aGraphObject.SpaceTransformationID ?? 0);
            graphTagControl.SaveIntTag(fileStream, "SecondaryTransformationID", 0);
            graphTagControl.SaveIntTag(fileStream, "XTransformationID", aGraphObject.XTransformationID);
            graphTagControl.SaveIntTag(fileStream, "XInterpretationID", aGraphObject.XInterpretationID);
            graphTagControl.SaveIntTag(fileStream, "ZInterpretationID", aGraphObject.ZInterpretationID);

            // There is one flag per row (SizeY). Every row is marked unchanged, as for images.
            var lineChagedAr = new bool[aGraphObject.SizeY];

            for (int y = 0; y < aGraphObject.SizeY; y++)
            {
                lineChagedAr[y] = false;
            }

            var lineValidAr = new bool[aGraphObject.SizeY];

            for (int y = 0; y < aGraphObject.SizeY; y++)
            {
                lineValidAr[y] = true;
            }

            // Unlike the image layout, the inverted flag comes here before the row flags.
            graphTagControl.SaveBoolTag(fileStream, "DataFieldInverted", true);
            graphTagControl.SaveBoolTag(fileStream, "LineChanged", lineChagedAr);
            graphTagControl.SaveBoolTag(fileStream, "LineValid", lineValidAr);

            TDataField.SaveGraphDataFieldToTagFile(fileStream, aGraphObject.SizeX, aGraphObject.SizeY, aGraphObject.SizeGraph, aGraphObject.Data);

            tagControl.CloseWriteTag(fileStream);
        }

        /// <summary>
        /// The text object is stored as RTF bytes, with StreamSize equal to the byte count.
        /// Encoding.ASCII replaces any character outside ASCII with '?'.
        /// </summary>
        private void writeTDStream(ElvoTraTextObject textObject)
        {
            var tagControl = new TagControl();
            tagControl.WriteTag(fileStream, "TDStream", TagKind.TagList);

            var streamTagControl = new TagControl();

            string rtf = textObject.ToRtf();
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(rtf);
                       
            streamTagControl.SaveIntTag(fileStream, "Version", 0);
            streamTagControl.SaveIntTag(fileStream, "StreamSize", bytes.Length);
            streamTagControl.SaveByteTag(fileStream, "StreamData", bytes);

            tagControl.CloseWriteTag(fileStream);
        }

        /// <summary>
        /// Only the version and whether the text is user editable are stored here. The content
        /// lives in the preceding TDStream.
        /// </summary>
        private void writeTDText(bool aIsUserEditableText)
        {
            var tagControl = new TagControl();
            tagControl.WriteTag(fileStream, "TDText", TagKind.TagList);

            var textTagControl = new TagControl();

            textTagControl.SaveIntTag(fileStream, "Version", 1);
            textTagControl.SaveBoolTag(fileStream, "IsUserText", aIsUserEditableText);

            tagControl.CloseWriteTag(fileStream);
        }
        #endregion

        #region viewer tagging


        /// <summary>
        /// The window rectangle spans from (0,0) to the given width and height. The other position
        /// tags get fixed values.
        /// </summary>
        private void writeTVCustomForm(int width, int height)
        {
            var tagControl = new TagControl();
            tagControl.WriteTag(fileStream, "TVCustomForm", TagKind.TagList);

            var customFormTagControl = new TagControl();

            // version 1
            customFormTagControl.SaveIntTag(fileStream, "Version", 0);
            customFormTagControl.SaveIntTag(fileStream, "ShowCommand", 1);
            customFormTagControl.SaveIntTag(fileStream, "MinimumPositionX", -1);
            customFormTagControl.SaveIntTag(fileStream, "MinimumPositionY", -1);
            customFormTagControl.SaveIntTag(fileStream, "MaximumPositionX", -1);
            customFormTagControl.SaveIntTag(fileStream, "MaximumPositionY", -1);
            customFormTagControl.SaveIntTag(fileStream, "WindowLeft", 0);
            customFormTagControl.SaveIntTag(fileStream, "WindowTop", 0);
            customFormTagControl.SaveIntTag(fileStream, "WindowRight", width);
            customFormTagControl.SaveIntTag(fileStream, "WindowBottom", height);
            tagControl.CloseWriteTag(fileStream);
        }

        /// <summary>
        /// Version 2 of the image form. The color, Z and space interpretation IDs, the Z range and
        /// the camera settings come from the properties. The brightness fields, the color scale 0
        /// to 255 and the display switches are fixed.
        /// </summary>
        private void writeTVImageForm(ElvoTraViewerProperties viewerProperties)
        {
            var tagControl = new TagControl();
            tagControl.WriteTag(fileStream, "TVImageForm", TagKind.TagList);

            var imageFormTagControl = new TagControl();

            imageFormTagControl.SaveIntTag(fileStream, "Version", 2);

            imageFormTagControl.SaveIntTag(fileStream, "ImageColorID", viewerProperties.ImageColorID);
            imageFormTagControl.SaveIntTag(fileStream, "ImageZID", viewerProperties.ImageZID);
             
            imageFormTagControl.SaveIntTag(fileStream, "ImageBrightnessID", 0);
            // spatialCursorID is a readonly field that no code here assigns, so it carries its
            // default value.
            imageFormTagControl.SaveIntTag(fileStream, "SpaceCursorID", spatialCursorID);

            imageFormTagControl.SaveIntTag(fileStream, "ColorProfileID", 0);
            imageFormTagControl.SaveIntTag(fileStream, "SpaceInterpretationID", viewerProperties.SpaceInterpretationID);

            imageFormTagControl.SaveBoolTag(fileStream, "UseZImage", viewerProperties.UseZImage);
            imageFormTagControl.SaveBoolTag(fileStream, "UseBrightnessImage", false);

            imageFormTagControl.SaveDoubleTag(fileStream, "ScaleMinimum", 0);
            imageFormTagControl.SaveDoubleTag(fileStream, "ScaleMaximum", 255);

            imageFormTagControl.SaveDoubleTag(fileStream, "ZScaleMinimum", viewerProperties.ZScaleMinimum);
            imageFormTagControl.SaveDoubleTag(fileStream, "ZScaleMaximum", viewerProperties.ZScaleMaximum);

            imageFormTagControl.SaveDoubleTag(fileStream, "BrightnessScaleMinimum", 0);  
            imageFormTagControl.SaveDoubleTag(fileStream, "BrightnessScaleMaximum", 1);

            imageFormTagControl.SaveDoubleTag(fileStream, "LastTotalAverage", 0);
            imageFormTagControl.SaveDoubleTag(fileStream, "LastTotalAverageZ", 0);

            imageFormTagControl.SaveIntTag(fileStream, "StartX", 0);
            imageFormTagControl.SaveIntTag(fileStream, "StartY", 0);
            // The displayed region spans the full viewer size, from (0,0) to the pixel width and
            // height.
            imageFormTagControl.SaveIntTag(fileStream, "StopX", viewerProperties.WidthInPixel);
            imageFormTagControl.SaveIntTag(fileStream, "StopY", viewerProperties.HeightInPixel);
            imageFormTagControl.SaveIntTag(fileStream, "LineCorrection", 0);
            imageFormTagControl.SaveIntTag(fileStream, "LineCorrection3D", 0);

            imageFormTagControl.SaveBoolTag(fileStream, "ShowCoordinateSystem", false);
            imageFormTagControl.SaveBoolTag(fileStream, "ShowZAxis", false);
            imageFormTagControl.SaveBoolTag(fileStream, "ShowAxisBounds", false);
            imageFormTagControl.SaveBoolTag(fileStream, "ShowAxisLabels", true);
            imageFormTagControl.SaveBoolTag(fileStream, "DrawFieldExists", false);

            // The camera angles and distance are narrowed from double to float, so they lose
            // precision past float range.
            imageFormTagControl.SaveFloatTag(fileStream, "CameraPhi", (float)viewerProperties.CameraPhi);
            imageFormTagControl.SaveFloatTag(fileStream, "CameraTheta", (float)viewerProperties.CameraTheata);

            imageFormTagControl.SaveIntTag(fileStream, "CameraProjection", viewerProperties.CameraProjection);

            imageFormTagControl.SaveBoolTag(fileStream, "FreeCameraDistanceActive", viewerProperties.FreeCameraDistanceActive);
            imageFormTagControl.SaveFloatTag(fileStream, "FreeCameraDistance", (float)viewerProperties.FreeCameraDistance);

            imageFormTagControl.SaveBoolTag(fileStream, "FreeAspectRatio", false);
            imageFormTagControl.SaveBoolTag(fileStream, "AutomaticColorScaleOnImageChange", false);
            imageFormTagControl.SaveBoolTag(fileStream, "NiceMeshBorders", false);

            imageFormTagControl.SaveFloatTag(fileStream, "OGLLabelZPosition", 70);

            // All four lists are written empty.
            writeTVImageFormTransfromationList("TransformationIDList");
            writeTVImageFormTransfromationList("TransformationColorList");
            writeTVImageFormTransfromationList("TransformationLineWidthList");
            writeTVImageFormTransfromationList("TransformationAlphaList");

            tagControl.CloseWriteTag(fileStream);
        }

        /// <summary>
        /// Each list is written with Count 0 and an empty int array for Data.
        /// </summary>
        private void writeTVImageFormTransfromationList(string name)
        {
            var tagControl = new TagControl();
            tagControl.WriteTag(fileStream, name, TagKind.TagList);

            var transfromationTagControl = new TagControl();

            transfromationTagControl.SaveIntTag(fileStream, "Count", 0);
            transfromationTagControl.SaveIntTag(fileStream, "Data", new int[0]);

            tagControl.CloseWriteTag(fileStream);
        }
        #endregion
    }
}
