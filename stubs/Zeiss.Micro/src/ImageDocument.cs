// Stand-in for the Zeiss.Micro CZI image SDK (not served). A document keeps the sub-blocks and
// metadata that the caller puts in it and writes them with .NET serialization; the CZI format is
// not rebuilt, so only files this stand-in wrote can be opened again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Media.Media3D;
using Zeiss.Micro.Imaging;
using Zeiss.Micro.Metadata;

namespace Zeiss.Micro
{
    public static class ImageLib
    {
        private static int initCount;
        public static void Init() => initCount++;
        public static void UnInit() => initCount = Math.Max(0, initCount - 1);
    }
}

namespace Zeiss.Micro.Document
{
    /// <summary>Holds the namespace that the suite imports; the suite uses none of its types.</summary>
    public enum DocumentState { Closed, Open }
}

namespace Zeiss.Micro.Imaging
{
    public enum ImageDimension { X, Y, Z, C, T }

    [Serializable]
    public class ImageBounds
    {
        public int StartX { get; set; }
        public int StartY { get; set; }
        public int StartC { get; set; }
        public int SizeX { get; set; }
        public int SizeY { get; set; }
        public int SizeC { get; set; }
    }

    public class ImageSubBlockCollection : List<ImageSubBlock>
    {
    }

    [Serializable]
    public class ImageDocumentContent
    {
        public string Name;
        public ImageMetadata Metadata = new ImageMetadata();
        public List<ImageSubBlock> SubBlocks = new List<ImageSubBlock>();
        public ImageBounds Bounds = new ImageBounds();
    }

    public class ImageDocument : IDisposable
    {
        private const string fileTag = "ZeissMicroStandIn";
        private ImageDocumentContent content = new ImageDocumentContent();

        public string Name { get => content.Name; set => content.Name = value; }
        public ImageMetadata Metadata => content.Metadata;
        public ImageSubBlockCollection SubBlocks { get; } = new ImageSubBlockCollection();

        /// <summary>The bounds cover all sub-blocks; a display setting is added for each new channel.</summary>
        public void RecalculateBounds()
        {
            var b = content.Bounds;
            b.StartX = SubBlocks.Min(s => s.Bounds.StartX);
            b.StartY = SubBlocks.Min(s => s.Bounds.StartY);
            b.SizeX = SubBlocks.Max(s => s.Bounds.StartX + s.Bounds.SizeX) - b.StartX;
            b.SizeY = SubBlocks.Max(s => s.Bounds.StartY + s.Bounds.SizeY) - b.StartY;
            b.SizeC = SubBlocks.Max(s => s.Bounds.StartC) + 1;
            while (Metadata.DisplaySetting.Channels.Count < b.SizeC)
                Metadata.DisplaySetting.Channels.Add(new ChannelSetting());
        }

        public void SaveAs(string fileName)
        {
            content.SubBlocks = SubBlocks.ToList();
            using (var stream = File.Create(fileName))
            {
                var writer = new BinaryWriter(stream);
                writer.Write(fileTag);
                new BinaryFormatter().Serialize(stream, content);
            }
        }

        public void Open(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                try
                {
                    if (new BinaryReader(stream).ReadString() != fileTag)
                        throw new ArgumentException("unknown file type: " + fileName);
                }
                catch (EndOfStreamException)
                {
                    throw new ArgumentException("unknown file type: " + fileName);
                }
                content = (ImageDocumentContent)new BinaryFormatter().Deserialize(stream);
            }
            SubBlocks.Clear();
            SubBlocks.AddRange(content.SubBlocks);
        }

        public ImageAccessor CreateAccessor() => new ImageAccessor(content.Bounds, SubBlocks, Metadata);

        public void Dispose() { }
    }

    public class ImageAccessor : IDisposable
    {
        private readonly IList<ImageSubBlock> subBlocks;
        private readonly ImageMetadata metadata;

        internal ImageAccessor(ImageBounds bounds, IList<ImageSubBlock> someSubBlocks, ImageMetadata aMetadata)
        {
            Bounds = bounds;
            subBlocks = someSubBlocks;
            metadata = aMetadata;
        }

        public ImageBounds Bounds { get; }

        public ImageSubBlockCollection GetAllSubBlocks()
        {
            var all = new ImageSubBlockCollection();
            all.AddRange(subBlocks);
            return all;
        }

        /// <summary>
        /// The stage position of the first sub-block of channel 0 that holds the pixel, moved by the
        /// pixel's distance from that block's centre times the pixel size; NaN where no block holds it.
        /// </summary>
        public void GetStagePosition(out Point3D position, int x, int y, int z, int t)
        {
            var block = subBlocks.FirstOrDefault(s => s.Bounds.StartC == 0 && x >= s.Bounds.StartX && x < s.Bounds.StartX + s.Bounds.SizeX && y >= s.Bounds.StartY && y < s.Bounds.StartY + s.Bounds.SizeY);
            if (block == null)
            {
                position = new Point3D(double.NaN, double.NaN, double.NaN);
                return;
            }
            double scaleX = (metadata.Scaling[ImageDimension.X] as DistanceUnitItem)?.TotalMicrometers ?? 1.0;
            double scaleY = (metadata.Scaling[ImageDimension.Y] as DistanceUnitItem)?.TotalMicrometers ?? 1.0;
            double dx = x - (block.Bounds.StartX + block.Bounds.SizeX / 2.0);
            double dy = y - (block.Bounds.StartY + block.Bounds.SizeY / 2.0);
            position = new Point3D(block.Metadata.StageXPosition + dx * scaleX, block.Metadata.StageYPosition + dy * scaleY, block.Metadata.FocusPosition);
        }

        public void GetRoiRotation(out double rotation)
        {
            rotation = subBlocks.FirstOrDefault()?.Metadata.RoiRotation ?? 0.0;
        }

        public void Dispose() { }
    }
}

namespace Zeiss.Micro.Imaging.View
{
    public enum ChannelColorModes { None, Custom, Rgb }
}
