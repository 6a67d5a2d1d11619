using System;

namespace ElvoTra.Base.Persistence.WipFileReader
{
    /// <summary>
    /// One entry of WipDataLoader.Load: the loaded object, or null with the reason why its kind is
    /// not supported.
    /// </summary>
    public record LoadObject(ObjectBase ObjectBase, string ErrorMessage);

    /// <summary>
    /// The common TData part of every data item.
    /// </summary>
    public record TData(int ID, string Caption, MetaData MetaData);

    public record MetaData(string PortableCSString);

    /// <summary>
    /// Three markers and a session, stored as text by PortableCSToStringConverter.
    /// </summary>
    public record PortableCSParameters(RealPositionXYZ Marker1, RealPositionXYZ Marker2, RealPositionXYZ Marker3, Guid SessionID);

    /// <summary>
    /// A data item of a WIP project, identified by its ID.
    /// </summary>
    public abstract class ObjectBase
    {
        protected ObjectBase(int aID, string aCaption)
        {
            ID = aID;
            Caption = aCaption;
        }

        public int ID { get; }
        public string Caption { get; }

        /// <summary>
        /// A shallow copy, so links can be set on the copy without changing the original.
        /// </summary>
        public ObjectBase Clone() => (ObjectBase)MemberwiseClone();
    }

    /// <summary>
    /// An item with a pixel grid placed in space by the transformation SpaceTransID (0: none).
    /// </summary>
    public abstract class ImageBase : ObjectBase
    {
        protected ImageBase(int aID, string aCaption, ImageSizePixel aImageSize, int aSpaceTransID) : base(aID, aCaption)
        {
            ImageSize = aImageSize;
            SpaceTransID = aSpaceTransID;
        }

        public ImageSizePixel ImageSize { get; }
        public int SpaceTransID { get; }
        public TDSpaceTransformation SpaceTrans { get; set; }
    }

    public abstract class TDBitmap : ImageBase
    {
        protected TDBitmap(int aID, string aCaption, ImageSizePixel aImageSize, int aSpaceTransID) : base(aID, aCaption, aImageSize, aSpaceTransID)
        {
        }

        /// <summary>
        /// Three bytes per pixel, line by line.
        /// </summary>
        public abstract byte[] GetRGBDataOrLoad();
    }

    public class TDBitmapWithData : TDBitmap
    {
        private readonly byte[] data;

        public TDBitmapWithData(int aID, string aCaption, ImageSizePixel aImageSize, byte[] aData, int aSpaceTransID) : base(aID, aCaption, aImageSize, aSpaceTransID)
        {
            data = aData;
        }

        public override byte[] GetRGBDataOrLoad() => data;
    }

    /// <summary>
    /// Reads the pixels from the file on each call, so the file stream must still be open.
    /// </summary>
    public class TDBitmapWithoutData : TDBitmap
    {
        private readonly WIPBitmapDataLoader loader;

        public TDBitmapWithoutData(int aID, string aCaption, ImageSizePixel aImageSize, WIPBitmapDataLoader aLoader, int aSpaceTransID) : base(aID, aCaption, aImageSize, aSpaceTransID)
        {
            loader = aLoader;
        }

        public override byte[] GetRGBDataOrLoad() => loader.LoadRGB(0, checked(ImageSize.Width * ImageSize.Height));
    }

    public abstract class TDImage : ImageBase
    {
        protected TDImage(int aID, string aCaption, ImageSizePixel aImageSize, bool[] aLineValid, int aSpaceTransID, int aZInterpretationID) : base(aID, aCaption, aImageSize, aSpaceTransID)
        {
            LineValid = aLineValid;
            ZInterpretationID = aZInterpretationID;
        }

        public bool[] LineValid { get; }
        public int ZInterpretationID { get; }
        public TDZInterpretation ZInterpretation { get; set; }

        /// <summary>
        /// A topography holds heights: its Z unit is µm.
        /// </summary>
        public bool IsTopography => ZInterpretation?.UnitName == "µm";

        /// <summary>
        /// One value per pixel, line by line.
        /// </summary>
        public abstract float[] GetDataOrLoad();
    }

    public class TDImageWithData : TDImage
    {
        private readonly float[] data;

        public TDImageWithData(int aID, string aCaption, ImageSizePixel aImageSize, float[] aData, bool[] aLineValid, int aSpaceTransID, int aZInterpretationID)
            : base(aID, aCaption, aImageSize, aLineValid, aSpaceTransID, aZInterpretationID)
        {
            data = aData;
        }

        public override float[] GetDataOrLoad() => data;
    }

    public class TDImageWithoutData : TDImage
    {
        private readonly WIPFloatDataLoader loader;

        public TDImageWithoutData(int aID, string aCaption, ImageSizePixel aImageSize, WIPFloatDataLoader aLoader, bool[] aLineValid, int aSpaceTransID, int aZInterpretationID)
            : base(aID, aCaption, aImageSize, aLineValid, aSpaceTransID, aZInterpretationID)
        {
            loader = aLoader;
        }

        public override float[] GetDataOrLoad() => loader.Load(0L, checked(ImageSize.Width * ImageSize.Height));
    }

    /// <summary>
    /// ImageSize spectra of SizeGraph points each. XTransID names a spectral or a space
    /// transformation of the X axis.
    /// </summary>
    public abstract class TDGraph : ImageBase
    {
        protected TDGraph(int aID, string aCaption, ImageSizePixel aImageSize, int aSizeGraph, bool[] aLineValid,
            int aSpaceTransID, int aXTransID, int aZInterpretationID, int aXInterpretationID) : base(aID, aCaption, aImageSize, aSpaceTransID)
        {
            SizeGraph = aSizeGraph;
            LineValid = aLineValid;
            XTransID = aXTransID;
            ZInterpretationID = aZInterpretationID;
            XInterpretationID = aXInterpretationID;
        }

        public int SizeGraph { get; }
        public bool[] LineValid { get; }
        public int XTransID { get; }
        public int ZInterpretationID { get; }
        public int XInterpretationID { get; }

        public TDZInterpretation ZInterpretation { get; set; }
        public TDSpectralInterpretation SpectralXInt { get; set; }
        public TDSpectralTransformation SpectralXTrans { get; set; }
        public TDSpaceTransformation SpaceXTrans { get; set; }

        /// <summary>
        /// All spectra back to back, SizeGraph values each.
        /// </summary>
        public abstract float[] GetDataOrLoad();
    }

    public class TDGraphWithData : TDGraph
    {
        private readonly float[] data;

        public TDGraphWithData(int aID, string aCaption, ImageSizePixel aImageSize, int aSizeGraph, float[] aData, bool[] aLineValid,
            int aSpaceTransID, int aXTransID, int aZInterpretationID, int aXInterpretationID)
            : base(aID, aCaption, aImageSize, aSizeGraph, aLineValid, aSpaceTransID, aXTransID, aZInterpretationID, aXInterpretationID)
        {
            data = aData;
        }

        public override float[] GetDataOrLoad() => data;
    }

    public class TDGraphWithoutData : TDGraph
    {
        private readonly WIPFloatDataLoader loader;

        public TDGraphWithoutData(int aID, string aCaption, ImageSizePixel aImageSize, int aSizeGraph, WIPFloatDataLoader aLoader, bool[] aLineValid,
            int aSpaceTransID, int aXTransID, int aZInterpretationID, int aXInterpretationID)
            : base(aID, aCaption, aImageSize, aSizeGraph, aLineValid, aSpaceTransID, aXTransID, aZInterpretationID, aXInterpretationID)
        {
            loader = aLoader;
        }

        public override float[] GetDataOrLoad() => loader.Load(0L, checked(ImageSize.Width * ImageSize.Height * SizeGraph));
    }

    /// <summary>
    /// A viewport: ModelOrigin and WorldOrigin (3 values each), Scale and Rotation (3x3, line by
    /// line), see ElvoTraViewPort3D.
    /// </summary>
    public class TDSpaceTransformation : ObjectBase
    {
        public enum WYKind
        {
            RectilinearTransformation
        }

        public TDSpaceTransformation(int aID, string aCaption, string aPortableCSString, TDSpaceTransformationKind aSpaceKind,
            double[] aModelOrigin, double[] aWorldOrigin, double[] aScaleMatrix, double[] aRotationMatrix) : base(aID, aCaption)
        {
            PortableCSString = aPortableCSString;
            SpaceKind = aSpaceKind;
            ModelOrigin = aModelOrigin;
            WorldOrigin = aWorldOrigin;
            ScaleMatrix = aScaleMatrix;
            RotationMatrix = aRotationMatrix;
        }

        /// <summary>
        /// Line transformations are not loaded, so every loaded one is rectilinear.
        /// </summary>
        public WYKind Kind => WYKind.RectilinearTransformation;

        public string PortableCSString { get; }
        public TDSpaceTransformationKind SpaceKind { get; }
        public double[] ModelOrigin { get; }
        public double[] WorldOrigin { get; }
        public double[] ScaleMatrix { get; }
        public double[] RotationMatrix { get; }
    }

    /// <summary>
    /// The X axis in nm as a polynomial of the bin; the bins are set for free polynomials only.
    /// </summary>
    public class TDSpectralTransformation : ObjectBase
    {
        public TDSpectralTransformation(int aID, string aCaption, double[] aPolynom, double? aPolynomStartBin, double? aPolynomStopBin) : base(aID, aCaption)
        {
            Polynom = aPolynom;
            PolynomStartBin = aPolynomStartBin;
            PolynomStopBin = aPolynomStopBin;
        }

        public double[] Polynom { get; }
        public double? PolynomStartBin { get; }
        public double? PolynomStopBin { get; }
    }

    public class TDSpectralInterpretation : ObjectBase
    {
        public TDSpectralInterpretation(int aID, string aCaption, double aExcitationWavelength) : base(aID, aCaption)
        {
            ExcitationWavelength = aExcitationWavelength;
        }

        public double ExcitationWavelength { get; }
    }

    public class TDZInterpretation : ObjectBase
    {
        public TDZInterpretation(int aID, string aCaption, string aUnitName) : base(aID, aCaption)
        {
            UnitName = aUnitName;
        }

        public string UnitName { get; }
    }
}
