using System.Collections.Generic;
using System.Linq;
using ElvoTra.ParticleScout.Data;
using OpenCvSharp;

namespace ElvoTra.ParticleScout.Microplate
{
    /// <summary>
    /// Builds the wells of a plate: well A1 is centered on the top-left position, columns go to larger X,
    /// rows to smaller Y (the stage Y axis points up). Each well becomes a square particle named like "B7".
    /// </summary>
    static class MicroplateHelper
    {
        /// <summary>
        /// Pixels of the preview image per distance between well centers.
        /// </summary>
        private const int pixelsPerWell = 20;

        public static List<Well> CreateWells(MicroplateParams aParams)
        {
            return (from y in Enumerable.Range(0, aParams.Plate.SizeY)
                    from x in Enumerable.Range(0, aParams.Plate.SizeX)
                    select new Well(new RealPositionMicrons(aParams.TopLeft.X + x * aParams.DistanceMu, aParams.TopLeft.Y - y * aParams.DistanceMu, 0),
                        x, y, (x + 1).ToString(), rowName(y))).ToList();
        }

        public static Particle CreateParticle(Well aWell, double aDimMu)
        {
            var center = aWell.Position;
            var half = aDimMu / 2;
            var particle = new Particle(aWell.YName + aWell.XName)
            {
                VisualCenterPoint = center,
                BoundingBox = new RealBoundingBox(new RealPositionMicrons(center.X - half, center.Y + half, 0), new RealPositionMicrons(center.X + half, center.Y - half, 0)),
                Contour = new Contour(new List<RealPositionMicrons>
                {
                    new(center.X - half, center.Y + half, 0), new(center.X + half, center.Y + half, 0),
                    new(center.X + half, center.Y - half, 0), new(center.X - half, center.Y - half, 0),
                }),
            };
            particle.Properties.Add(DefinedPropertyDescriptions.Length, aDimMu);
            particle.Properties.Add(DefinedPropertyDescriptions.Width, aDimMu);
            particle.Properties.Add(DefinedPropertyDescriptions.Area, aDimMu * aDimMu);
            return particle;
        }

        /// <summary>
        /// A white image of the whole plate with each well drawn as a gray square.
        /// </summary>
        public static RgbImageWithCoordinates CreateImage(MicroplateParams aParams)
        {
            var mat = new Mat(aParams.Plate.SizeY * pixelsPerWell, aParams.Plate.SizeX * pixelsPerWell, MatType.CV_8UC3, Scalar.White);
            int wellPixels = (int)(pixelsPerWell * aParams.DimMu / aParams.DistanceMu);
            int border = (pixelsPerWell - wellPixels) / 2;
            foreach (var well in CreateWells(aParams))
            {
                Cv2.Rectangle(mat, new Rect(well.XIndex * pixelsPerWell + border, well.YIndex * pixelsPerWell + border, wellPixels, wellPixels), Scalar.All(160), -1);
            }

            var topLeft = new RealPositionMicrons(aParams.TopLeft.X - aParams.DistanceMu / 2, aParams.TopLeft.Y + aParams.DistanceMu / 2, 0);
            return new RgbImageWithCoordinates(mat, new ImageCoordinates(aParams.Plate.SizeX * aParams.DistanceMu, aParams.Plate.SizeY * aParams.DistanceMu, topLeft, 0));
        }

        /// <summary>
        /// Rows are lettered A..Z, then AA, AB and so on (1536-well plates have 32 rows).
        /// </summary>
        private static string rowName(int aIndex)
        {
            return aIndex < 26 ? ((char)('A' + aIndex)).ToString() : rowName(aIndex / 26 - 1) + (char)('A' + aIndex % 26);
        }
    }
}
