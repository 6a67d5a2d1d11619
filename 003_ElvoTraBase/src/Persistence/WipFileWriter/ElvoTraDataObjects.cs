namespace ElvoTra.Base.Persistence.WipFileWriter
{
    /// <summary>
    /// An RGB bitmap for WipFileWriter.AddBitmap: one Int32 per pixel (0xBBGGRR), line by line.
    /// A transformation ID of null or 0 means no space transformation.
    /// </summary>
    public class ElvoTraBitmapObject
    {
        public ElvoTraBitmapObject(string aCaption, int[] aData, int aSizeX, int aSizeY, int? aPositionTransformationID = null)
        {
            Caption = aCaption;
            Data = aData;
            SizeX = aSizeX;
            SizeY = aSizeY;
            PositionTransformationID = aPositionTransformationID;
        }

        public string Caption { get; }
        public int[] Data { get; }
        public int SizeX { get; }
        public int SizeY { get; }
        public int? PositionTransformationID { get; }
    }

    /// <summary>
    /// A float image for WipFileWriter.AddImage, line by line; its values are interpreted by the Z
    /// interpretation with the given ID.
    /// </summary>
    public class ElvoTraImageObject
    {
        public ElvoTraImageObject(string aCaption, float[] aData, int aSizeX, int aSizeY, int? aPositionTransformationID, int aZInterpretationID)
        {
            Caption = aCaption;
            Data = aData;
            SizeX = aSizeX;
            SizeY = aSizeY;
            PositionTransformationID = aPositionTransformationID;
            ZInterpretationID = aZInterpretationID;
        }

        public string Caption { get; }
        public float[] Data { get; }
        public int SizeX { get; }
        public int SizeY { get; }
        public int? PositionTransformationID { get; }
        public int ZInterpretationID { get; }
    }

    /// <summary>
    /// SizeX x SizeY spectra of SizeGraph points each, for WipFileWriter.AddGraph. The spectra lie
    /// back to back in Data. The X axis comes from the spectral transformation and interpretation
    /// with the given IDs.
    /// </summary>
    public class ElvoTraGraphObject
    {
        public ElvoTraGraphObject(string aCaption, float[] aData, int aSizeX, int aSizeY, int aSizeGraph,
            int? aSpaceTransformationID, int aXTransformationID, int aXInterpretationID, int aZInterpretationID)
        {
            Caption = aCaption;
            Data = aData;
            SizeX = aSizeX;
            SizeY = aSizeY;
            SizeGraph = aSizeGraph;
            SpaceTransformationID = aSpaceTransformationID;
            XTransformationID = aXTransformationID;
            XInterpretationID = aXInterpretationID;
            ZInterpretationID = aZInterpretationID;
        }

        public string Caption { get; }
        public float[] Data { get; }
        public int SizeX { get; }
        public int SizeY { get; }
        public int SizeGraph { get; }
        public int? SpaceTransformationID { get; }
        public int XTransformationID { get; }
        public int XInterpretationID { get; }
        public int ZInterpretationID { get; }
    }

    /// <summary>
    /// A measured line from LineStart to LineStop (x, y, z each) with NumberOfLinesPoints points.
    /// </summary>
    public class SpaceLineInfo
    {
        public SpaceLineInfo(double[] aLineStart, double[] aLineStop, int aNumberOfLinesPoints)
        {
            LineStart = aLineStart;
            LineStop = aLineStop;
            NumberOfLinesPoints = aNumberOfLinesPoints;
        }

        public double[] LineStart { get; }
        public double[] LineStop { get; }
        public int NumberOfLinesPoints { get; }
    }

    /// <summary>
    /// Metadata that WipFileWriter writes into the TData list of an item.
    /// </summary>
    public abstract class MetaDataBase
    {
    }

    /// <summary>
    /// Portable coordinate-system parameters, as made by PortableCSToStringConverter.
    /// </summary>
    public class MetaDataPortableCS : MetaDataBase
    {
        public MetaDataPortableCS(string aPortableCSString)
        {
            PortableCSString = aPortableCSString;
        }

        public string PortableCSString { get; }
    }

    public class MetaDataImageDataCategory : MetaDataBase
    {
        public MetaDataImageDataCategory(ImageDataCategory aCategory)
        {
            Category = aCategory;
        }

        public ImageDataCategory Category { get; }
    }
}
