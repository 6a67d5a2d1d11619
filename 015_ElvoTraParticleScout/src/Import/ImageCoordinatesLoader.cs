using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Import
{

    public static class ImageCoordinatesLoader
    {
        public static ImageCoordinates LoadImageCoordinatesFromFile(string transformationFileName)
        {
            try
            {
                return ConvertStringListToImageCoordinates(loadImageCoordinateLinesFromFile(transformationFileName));
            }
            catch (Exception ex)
            {
                // Parse exceptions from ConvertStringListToImageCoordinates land here too, so they
                // come back nested inside the load exception.
                throw new ImageCoordinatesLoadException("\"" + transformationFileName + "\"\n\n" + ex.Message, ex);
            }
        }

        private static List<string> loadImageCoordinateLinesFromFile(string transformationFile)
        {
            return File.ReadAllLines(transformationFile).ToList();
        }

        public static ImageCoordinates ConvertStringListToImageCoordinates(List<string> lines)
        {
            // This check runs before any indexing, so a short file gives a clear message instead
            // of an index error.
            if (lines.Count < 6)
                throw new ImageCoordinatesParseException("Image Coordinates text must have >= 6 lines");


            try
            {
                // For example, the line "X 12.5" yields 12.5. A line without a space throws
                // IndexOutOfRange, and a comma decimal throws FormatException; both are wrapped
                // below.
                var transformedUpperLeft = new RealPositionMicrons(
                    Convert.ToDouble(lines[2].Split(' ')[1], CultureInfo.InvariantCulture),
                    Convert.ToDouble(lines[3].Split(' ')[1], CultureInfo.InvariantCulture),
                    Convert.ToDouble(lines[4].Split(' ')[1], CultureInfo.InvariantCulture));


                return new ImageCoordinates(
                    Convert.ToDouble(lines[0].Split(' ')[1], CultureInfo.InvariantCulture),
                    Convert.ToDouble(lines[1].Split(' ')[1], CultureInfo.InvariantCulture),
                transformedUpperLeft,
                Convert.ToDouble(lines[5].Split(' ')[1], CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                throw new ImageCoordinatesParseException("Error parsing Image Coordinates text: " + ex.Message, ex);
            }
        }
    }
}
