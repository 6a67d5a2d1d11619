/*
 * Reads and writes the EXIF orientation. From a file it goes through MetadataExtractor's IFD0
 * directory; on a System.Drawing.Image it goes through the property item with id 0x112.
 * GetRotationFromExifValue turns a value into a WPF Rotation.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;
using System.Runtime;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace ElvoTra.Base
{
    public static class ExifHelper
    {
        /// <summary>
        /// Any exception while reading, such as an unreadable or unsupported file, gives null, the
        /// same as a missing IFD0 directory or tag.
        /// </summary>
        public static EXIFOrientation? GetExifRotation(string aFileName)
        {
            try
            {
                var directories = ImageMetadataReader.ReadMetadata(aFileName);
                ExifIfd0Directory directory = directories.OfType<ExifIfd0Directory>().FirstOrNull();
                if (directory != null && directory.TryGetInt64(ExifDirectoryBase.TagOrientation, out long exifOrientation))
                {
                    // Any stored number is cast, including values that match no named enum member.
                    return (EXIFOrientation)exifOrientation;
                }
            }
            catch
            {
            }
            return null;
        }

        public static Rotation GetRotationFromExifValue(EXIFOrientation aOrientation)
        {
            // Only the four pure rotations are mapped, with Rotate90CW becoming Rotate90. Every
            // other value falls back to Rotate0.
            switch (aOrientation)
            {
                case EXIFOrientation.Horizontal:
                    return Rotation.Rotate0;
                case EXIFOrientation.Rotate180:
                    return Rotation.Rotate180;
                case EXIFOrientation.Rotate90CW:
                    return Rotation.Rotate90;
                case EXIFOrientation.Rotate270CW:
                    return Rotation.Rotate270;
                default:
                    return Rotation.Rotate0;
            }
        }

        /// <summary>
        /// Only an existing property is changed; an image without it stays unchanged. The value is
        /// written as two bytes in machine byte order, and SetPropertyItem puts the item back onto
        /// the image.
        /// </summary>
        public static void SetEXIFOrientation(System.Drawing.Image aImg, EXIFOrientation aOrientation)
        {
            foreach (PropertyItem prop in aImg.PropertyItems)
            {
                if (prop.Id == 0x112 && prop.Value != null)
                {
                    prop.Value = BitConverter.GetBytes((UInt16)aOrientation);
                    aImg.SetPropertyItem(prop);
                    break;
                }
            }
        }

        public static EXIFOrientation? GetEXIFOrientation(System.Drawing.Image aImg)
        {
            foreach (PropertyItem prop in aImg.PropertyItems)
            {
                //see https://exiv2.org/tags.html for the specification
                if (prop.Id == 0x112 && prop.Value != null)
                {
                    // Reads only the first two bytes of the value.
                    return (EXIFOrientation)BitConverter.ToUInt16(prop.Value, 0);
                }
            }
            return null;
        }
    }
}
